/*
 * Abstract base for crowd members, holding the fields CrowdController reads and writes: speed
 * inputs, blast push, state timing, lost/found flags and follow target. Subclasses define how
 * state is stored and acted on. Offscreen mirrors the icon's active flag and reads false when
 * there is no icon.
 */
using UnityEngine;

public abstract class CrowdMember : MonoBehaviour  {
		
	internal CrowdController   controller;
	internal GameObject		offscreenIcon;
	
	internal AnimationState 		walkAnimState;
	internal AnimationState 		idleAnimState;
	
	internal float 		speed;
	internal float		turnSpeed = 5f;
	internal float		groundSpeedFactor = 1f;
	internal Vector3	blastVector;
	internal float		blownBackPush;
	internal float		stateDuration;
	internal float		lostSince;
	internal bool		gotLost;
	internal bool		gotFound;
	internal bool		isOffScreenHACK;
	internal int		signalLostCount;
	internal bool		crowdControlled;
	
	internal float		baseSpeedVariance = 1f;
	
	protected stateTag  _state;
	protected TriggerHandler trigger;

	internal abstract stateTag state { get; set; }
	
	public Transform  searchTarget;
	public bool		noChatter = false;
	
	public bool Offscreen {
		get {
			if (offscreenIcon != null) {
				return (offscreenIcon.active);
			} else {
				return (false);
			}
		}
		set {
			if (offscreenIcon != null) offscreenIcon.active = value;
		}
	}
}
