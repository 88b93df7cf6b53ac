using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sits on a trigger collider of a level. The penguin entering it reads its type and
/// effect values, and sets it off: the TriggerListeners registered with it are told.
/// </summary>
public class TriggerHandler : MonoBehaviour {

	public enum typeTag {
		DoNothingTrigger,
		StopTrigger,
		TrapTrigger,
		ExplodeTrigger,
		ConfuseTrigger,
		StumbleTrigger,
		FinishTrigger
	}

	public typeTag type = typeTag.DoNothingTrigger;
	public float runLength = 1f;
	public float effectRadius = 5f;
	public float effectStrength = 1f;
	public bool transformCauser = false;
	public bool transformBack = false;

	private List<TriggerListener> listeners = new List<TriggerListener>();

	public void AddListener(TriggerListener listener) {
		if (!listeners.Contains(listener)) listeners.Add(listener);
	}

	public void SetOffTrigger(GameObject causer) {
		foreach (TriggerListener listener in listeners) {
			listener.OnTriggerSetOff(this, causer);
		}
	}
}
