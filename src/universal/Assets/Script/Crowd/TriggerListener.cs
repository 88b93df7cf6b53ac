using UnityEngine;

/// <summary>
/// Sits on a door: once initialized it listens to its triggers (switches), and each time
/// one of them is set off the door toggles: opens if closed, closes if open.
/// </summary>
public class TriggerListener : MonoBehaviour {

	public TriggerHandler[] triggers;

	public void Initialize() {
		foreach (TriggerHandler trigger in triggers) {
			if (trigger != null) trigger.AddListener(this);
		}
	}

	public void OnTriggerSetOff(TriggerHandler trigger, GameObject causer) {
		gameObject.active = !gameObject.active;
	}
}
