/*
 * Turns a set of UIButtons on or off, either all at once through the disabled property (which
 * Awake sets from defaultDisabled) or one at a time by index, and can also deactivate their game
 * objects.
 */
using UnityEngine;

public class ButtonDisabler : MonoBehaviour {

	public UIButton[] buttons;
	public bool defaultDisabled;
	public bool hideWhenDisabled;
	
	private bool _disabled;
	public bool disabled {
		get {
			return (_disabled);
		}
		set {
			_disabled = value;
			foreach (UIButton button in buttons) {
				button.controlIsEnabled = !_disabled;
				if (hideWhenDisabled) button.gameObject.SetActiveRecursively(!_disabled);
			}
		}
	}

	public void Awake() {
		disabled = defaultDisabled;
	}
	
	public void Disable(int index) {
		Disable(index, false);
	}

	public void Disable(int index, bool hide) {
		// Indexes at or past the array length are ignored. These per-index calls leave _disabled
		// unchanged.
		if (index < buttons.Length) {		
			buttons[index].controlIsEnabled = false;
			if (hide || hideWhenDisabled) buttons[index].gameObject.SetActiveRecursively(false);
		}
	}
	
	public void Enable(int index) {
		if (index < buttons.Length) {
			// Reactivates the object before re-enabling the control, which undoes a hide done by
			// Disable.
			buttons[index].gameObject.SetActiveRecursively(true);
			buttons[index].controlIsEnabled = true;
		}
	}

}
