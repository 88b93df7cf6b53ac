// Stand-in of the EZ GUI plug-in as the game calls it: panels shown and hidden (with their transition
// delegate), panel managers, buttons, toggle buttons, scroll lists with their items, sprite texts and
// a text field. Plain state: a click by the host invokes the method by name, as EZ GUI does.
using System.Collections.Generic;
using UnityEngine;
using UnityEngineInternal;

public class EZTransition { }

public class UIPanelBase : MonoBehaviour
{
	public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);
	TransitionCompleteDelegate tempDelegate;
	public bool shown = true;	// the panel's tree is on screen (what the game switches off in it stays off)

	public void SetTempTransitionDelegate(TransitionCompleteDelegate del) { tempDelegate = del; }
	public void Reveal() { Show(true); }
	public void Hide() { Show(false); }

	void Show(bool show)
	{
		shown = show;
		TransitionCompleteDelegate del = tempDelegate;
		tempDelegate = null;
		if (del != null) del(this, new EZTransition());
	}
}

public class UIPanel : UIPanelBase { }

public class UIInteractivePanel : UIPanelBase
{
	public bool controlIsEnabled = true;
}

public class UIBistateInteractivePanel : UIInteractivePanel { }

public class UIPanelManager : MonoBehaviour
{
	public UIPanelBase initialPanel;
	UIPanelBase current;

	// the manager's panels: its children's, in child order
	List<UIPanelBase> Panels()
	{
		List<UIPanelBase> panels = new List<UIPanelBase>();
		foreach (Transform child in transform)
		{
			UIPanelBase panel = child.GetComponent<UIPanelBase>();
			if (panel != null) panels.Add(panel);
		}
		return panels;
	}

	// shows the panel and hides the manager's other panels
	public void BringIn(UIPanelBase panel)
	{
		foreach (UIPanelBase other in Panels()) if (other != panel) other.Hide();
		panel.Reveal();
		current = panel;
	}

	// the next / previous of the manager's panels; nothing past the last / first
	public void MoveForward() { Move(1); }
	public void MoveBack() { Move(-1); }

	void Move(int step)
	{
		List<UIPanelBase> panels = Panels();
		int i = panels.IndexOf(current ?? initialPanel) + step;
		if (i >= 0 && i < panels.Count) BringIn(panels[i]);
	}
}

public class UIManager : MonoBehaviour
{
	public enum POINTER_TYPE { MOUSE, TOUCHPAD }
	public POINTER_TYPE pointerType;
	public bool blockInput;
	public object FocusObject;
	public static UIManager instance { get { return FindObjectOfType(typeof(UIManager)) as UIManager; } }
}

public class SpriteText : MonoBehaviour
{
	public string Text = "";
	public bool hideAtStart;
}

public class SimpleSprite : MonoBehaviour
{
	public Vector2 pixelDimensions;
}

public class UITextField : MonoBehaviour
{
	public int maxLength;
	string text = "";
	public string Text
	{
		get { return text; }
		set { text = maxLength > 0 && value.Length > maxLength ? value.Substring(0, maxLength) : value; }
	}
}

public class UIButton : MonoBehaviour
{
	public string methodToInvoke = "";
	public MonoBehaviour scriptWithMethodToInvoke;
	public bool controlIsEnabled = true;
	public bool hideAtStart;

	// a click: invokes the method by name when active, shown, enabled and input is not blocked
	public bool Click()
	{
		UIManager manager = UIManager.instance;
		if (!gameObject.active || hideAtStart || !controlIsEnabled || (manager != null && manager.blockInput)) return false;
		Clicked();
		if (scriptWithMethodToInvoke != null && methodToInvoke != "") Engine.Call(scriptWithMethodToInvoke, methodToInvoke, null, true);
		return true;
	}
	protected virtual void Clicked() { }
	public void Delete() { Destroy(gameObject); }
}

public class UIStateToggleBtn : UIButton
{
	int state;
	public int StateNum { get { return state; } }
	public void SetToggleState(int s) { state = s; }
	protected override void Clicked() { state = (state + 1) % 2; }
}

public interface IUIListObject
{
	object Data { get; set; }
	string Text { get; set; }
}

public class UIListItem : UIButton, IUIListObject
{
	public object data;
	public string text = "";
	internal UIScrollList list;
	public int Index;
	public object Data { get { return data; } set { data = value; } }
	public string Text { get { return text; } set { text = value; } }
	protected override void Clicked() { list.Select(this); }
}

public class UIScrollList : MonoBehaviour
{
	public bool controlIsEnabled = true;
	public Vector2 viewableArea;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public float ScrollPosition;
	List<UIListItem> items = new List<UIListItem>();
	UIListItem selected;

	public int Count { get { return items.Count; } }
	public IUIListObject SelectedItem { get { return selected; } }
	public IUIListObject GetItem(int index) { return items[index]; }
	public void SetSelectedItem(int index) { if (index >= 0 && index < items.Count) selected = items[index]; }
	public void ScrollListTo(float pos) { ScrollPosition = Mathf.Clamp01(pos); }

	// copies the item prefab under the list, with its text and index
	public IUIListObject CreateItem(GameObject prefab, string text)
	{
		GameObject go = (GameObject)Instantiate(prefab);
		go.transform.parent = transform;
		UIListItem item = go.GetComponent<UIListItem>();
		item.list = this;
		item.Index = items.Count;
		item.Text = text;
		items.Add(item);
		return item;
	}

	public void ClearList(bool destroy)
	{
		foreach (UIListItem item in items)
		{
			item.gameObject.SetActiveRecursively(false);
			item.transform.parent = null;	// out of the list at once: showing the list does not bring it back
			if (destroy) Destroy(item.gameObject);
		}
		items.Clear();
		selected = null;
	}

	// a click on an item selects it and invokes the method the scene set on the list
	internal void Select(UIListItem item)
	{
		if (!controlIsEnabled) return;
		selected = item;
		if (scriptWithMethodToInvoke != null) Engine.Call(scriptWithMethodToInvoke, methodToInvoke, null, true);
	}
}
