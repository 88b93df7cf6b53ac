/*
 * Owns the list of crowd members, spawns them as its children, and drives them as a group by
 * setting each member's state, search target and speed. StartCrowd needs a ground handler assigned
 * first; it starts the CrowdUpdater coroutine, which runs every refreshTick seconds to handle
 * lost/found flags, recompute speeds from the ground and TiltValue, and move crowdCenter. Group
 * commands such as gather, follow, lock, idle, walk, blast and confuse change member states and
 * play one crowd sound when any member was affected. Kill and rescue count members, remove them
 * through DestroyMember, and report the new count to GameController.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CrowdController : MonoBehaviour {
	
	/// <summary>
	/// Starts and stops the gather timeout by name, so that StopCoroutine can cancel it.
	/// </summary>
	private const string StopGatherCoroutineName = "DelayedStopGatherMembers";
	/// <summary>
	/// Delay between deactivating a removed member and destroying its object.
	/// </summary>
	private const float memberDestroyDelay = .666f;
	
	public CrowdMember defaultMember;
	public GameObject gatherPointPrefab;
	
	public float baseSpeed   = 9f;
	public float minTiltForWalk  = .015f;
	public float walkAnimSpeedFactor = 1f;
	public float searchSpeedFactor = .8f;
	public float confusionSpeedFactor = .75f;
	public float stumbleSpeedFactor = .75f;
	public float stumbleFactor = 500f;
	public float maxSpeedVariance = .3f;
	public float gatherRecoverTime = 5f;
	public float maxMemberLostTime = 4f;
	public int memberLostHints = 3;
	public bool  loseOffscreen = true;
	public float refreshTick = .5f;
	
	public AudioSource _crowdAudio;
	public AudioClip soundCrowdWalk;
	public AudioClip soundCrowdLock;
	public AudioClip soundCrowdBlast;
	public AudioClip soundCrowdGather;
	public AudioClip soundCrowdStopGather;

	/// <summary>
	/// Center of the crowd in this object's local space, moved by CrowdUpdater and
	/// RecalcCrowdCenter.
	/// </summary>
	internal Vector3 crowdCenter;
	private Bounds	 crowdBounds;

	private GameObject audioMover;
	private GameObject gatherObject;

	private List<CrowdMember> crowd = new List<CrowdMember>();
	private int _rescued = 0;
	private int _killed = 0;
	
	private GroundHandler _ground;
	private GameController gameMaster;
	
	private bool _running = true;
	private bool gathering = false;
	
	/// <summary>
	/// Scratch fields shared by several methods; each method resets tmpBool before using it as an
	/// "any member affected" flag.
	/// </summary>
	private Vector3 tmpVec3;
	private float tmpFloat;
	private bool tmpBool;
	
	void Start () {
		
		// Kill and rescue report through this reference, so both need Start to have run.
		gameMaster = GameController.instance;
		
		crowdBounds = new Bounds(Vector3.zero, Vector3.zero);
		
		if (audio == null) {
			throw new System.Exception("CrowdHandler: no audiosource attached !!!");
		}
		
		if (gatherPointPrefab == null) {
			throw new System.Exception("GameController: gatherPoint Prefab not set !!!");
		}
		
	}
	
	public bool StartCrowd() {
		bool retval = false;
		// CrowdUpdater asks the ground for every member's speed, so ground must be assigned before
		// starting; otherwise this throws and nothing starts.
		if (ground != null) {
			_running = true;
			foreach (CrowdMember member in crowd) {
				member.gameObject.SetActiveRecursively(true);
				member.crowdControlled = true;
			}
			// Started by name so that StopCrowd and ResetCrowd can stop it by name.
			StartCoroutine("CrowdUpdater");
			retval = true;
		} else {
			throw new System.Exception("CrowdController: invalid GroundHandler !!!");
		}
		// Every member begins idle, and any followers are released.
		IdleAll();
		return retval;
	}
	
	public void StopCrowd() {
		// Members are deactivated at once and destroyed after the default delay.
		DestroyAll();
		StopCoroutine("CrowdUpdater");
		_running = false;
	}
	
	public void ResetCrowd(bool destroymembers) {
		ResetAll();
		StopCoroutine("CrowdUpdater");
		_running = false;
		// DestroyMember removes each member from crowd, so the loop ends when the list is empty; a
		// delay of zero destroys the objects at the end of the frame.
		if (destroymembers) {
			while (crowd.Count > 0) {
				CrowdMember member = crowd[0];
				DestroyMember(member, 0f);
			}
		}
		crowd.Clear();
		crowdCenter = this.transform.position;
		crowdBounds.center = this.transform.position;
		_killed = _rescued = 0;
	}
	
	public void SetCrowdPhysicsSleep(bool sleep) {
		if (sleep) {
			foreach (CrowdMember member in crowd) {
				member.rigidbody.Sleep();
			}
		} else {
			foreach (CrowdMember member in crowd) {
				// Velocity is zeroed before waking, so members do not resume their old motion.
				member.rigidbody.velocity = Vector3.zero;
				member.rigidbody.WakeUp();
			}
		}
	}

	// just set velocity to zero
	public void SettleCrowdPhysics() {
		foreach (CrowdMember member in crowd) {
			member.rigidbody.velocity = Vector3.zero;
		}
	}
	
	private IEnumerator CrowdUpdater() {
		
		Vector3 minBound = Vector3.zero;
		Vector3 maxBound = Vector3.zero;
				
		while(_running) {
			// Bounds start from the previous center on each tick. With center x at 0 and members
			// at 2 and 6, the center becomes 3, then 4 on the next tick, and settles at the
			// members' midpoint.
			maxBound = minBound = crowdCenter;

			foreach (CrowdMember member in crowd) {
				// Lost and found flags are consumed here once per tick; when losing offscreen is
				// off or the member is not crowd-controlled, they are simply cleared.
				if (loseOffscreen && member.crowdControlled) {
					if (member.gotLost) {
						member.gotLost = false;
						member.state = stateTag.OffScreen;
						member.signalLostCount = memberLostHints;
						member.offscreenIcon.active = true;
						member.isOffScreenHACK = true;
					}
					if (member.gotFound) {
						member.gotFound = false;
						member.offscreenIcon.active = false;
						member.isOffScreenHACK = false;
					}
				} else {
					member.gotLost = member.gotFound = false;
				}
				
				member.groundSpeedFactor = ground.GroundSpeedFactorAt(member.transform.position);
				// For example, 9 × ground 1 × variance 1.1 × tilt 0.5 = 4.95.
				member.speed = baseSpeed * member.groundSpeedFactor * member.baseSpeedVariance * TouchMouse.TiltValue;
				
				// The walk animation speed is relative to baseSpeed, so 4.95 / 9 gives 0.55 with a
				// factor of 1.
				if (member.state == stateTag.Walking) member.walkAnimState.speed = member.speed / baseSpeed * walkAnimSpeedFactor;
				
				// Offscreen members are left out of the center.
				if (!member.isOffScreenHACK) {
					tmpVec3 = member.transform.localPosition;
					
					if (tmpVec3.x < minBound.x) {
						minBound.x = member.transform.localPosition.x;
					} else if (member.transform.localPosition.x > maxBound.x) {
						maxBound.x = member.transform.localPosition.x;
					}
					
					if (member.transform.localPosition.z < minBound.z) {
						minBound.z = member.transform.localPosition.z;
					} else if (member.transform.localPosition.z > maxBound.z) {
						maxBound.z = member.transform.localPosition.z;
					}
				}
			}

			crowdCenter = (minBound + maxBound)/2f;
			
			yield return new WaitForSeconds(refreshTick);
		}
	}
	
	public float member0GroundSpeed {
		get {
			// Ground factor of the first listed member, or 0 when the crowd is empty.
			if (crowd.Count > 0) {
				return crowd[0].groundSpeedFactor;
			} else {
				return (0f);
			}
		}
	}
	
	public GroundHandler ground {
		set {
			_ground = value;
		}
		get {
			return(_ground);
		}
	}
	
	public Vector3 RecalcCrowdCenter() {
		// Mean of all local positions, offscreen members included; with no members it returns this
		// object's world position and leaves crowdCenter unchanged.
		if (crowd.Count > 0) {
			Vector3 tmpVec = Vector3.zero;
			foreach (CrowdMember member in crowd) {
				tmpVec += member.transform.localPosition;
			}
			
			crowdCenter = tmpVec / crowd.Count;
			return(crowdCenter);
		} else {
			return(this.transform.position);
		}
	}
		
	public int alive {
		get {
			// Killed and rescued members are removed from the list, so this counts only those
			// still present.
			return (crowd.Count);
		}
	}
	
	public int rescued {
		get {
			return (_rescued);
		}
	}
	
	public int killed {
		get {
			return (_killed);
		}
	}
		 
	public void BlastMembers(TriggerHandler trg, CrowdMember whodoneit) {
		
		 tmpBool = false;
		 foreach (CrowdMember member in crowd) {
			if (member.crowdControlled) {
				tmpFloat = Vector3.Distance(trg.transform.position, member.transform.position);
				if (tmpFloat <= trg.effectRadius) {
					
					// Turns the member to face the trigger before it is pushed away.
					member.transform.LookAt(trg.transform);
					
					// Horizontal push from the trigger outward, scaled by cos(distance/radius) ×
					// strength; at the center the scale is cos 0 = 1, and at the edge it is cos 1
					// ≈ 0.54.
					member.blastVector = Vector3.Normalize(member.transform.position - trg.transform.position) 
											* Mathf.Cos(tmpFloat/trg.effectRadius) * trg.effectStrength;
					member.blastVector.y = 0f;
					member.stateDuration = trg.runLength; // HACK use the trigger for the state timing
					member.state = stateTag.BlownBack; 
					tmpBool = true;
				}
			}
		 } // end foreach
		 if (tmpBool) audio.PlayOneShot(soundCrowdBlast);
	}
	
	
	public void ConfuseMembers(TriggerHandler trg, CrowdMember whodoneit) {
		 foreach (CrowdMember member in crowd) {
			 if (member.crowdControlled && member != whodoneit) { // not the one initiating...
			    tmpFloat = Vector3.Distance(trg.transform.position, member.transform.position);
				if (tmpFloat <= trg.effectRadius) {
					// indvidual stateduration according to distance to trigger
					member.stateDuration = trg.effectStrength * trg.runLength * tmpFloat/trg.effectRadius ; 
					member.state = stateTag.Confused; 
				}
			 } // end if
		 } // end foreach
	}
	
	public void GatherMembersAt(Vector3 pos) {
		
		tmpBool = false;
		
		// Works as a toggle: the first call places a gather point and sends walking or offscreen
		// members to it, and a call made while gathering cancels the timeout and releases them.
		if (!gathering) {
			gathering = true;
			if (gatherObject == null) gatherObject = Instantiate(gatherPointPrefab, pos, Quaternion.identity) as GameObject;
			
			foreach (CrowdMember member in crowd) {
				if (member.state == stateTag.Walking || member.state == stateTag.OffScreen) {
					member.searchTarget = gatherObject.transform;
					member.state = stateTag.Searching;
					member.offscreenIcon.active = false; // might do harm...
					tmpBool = true;
				}
			}
			// The timeout starts only if some member responded; otherwise the point stays until
			// the next call toggles it off.
			if (tmpBool) {
				audio.PlayOneShot(soundCrowdGather);
				StartCoroutine(StopGatherCoroutineName, gatherRecoverTime);
			}
				
		} else {
			StopCoroutine(StopGatherCoroutineName);
			// The stop sound plays only if some member was still heading to the point.
			if (StopFollow(gatherObject.transform)) audio.PlayOneShot(soundCrowdStopGather);
			Destroy(gatherObject);
			gatherObject = null;
			gathering = false;
		}
		
	}
	
	/// <summary>
	/// Ends a gather after the given delay, with the same cleanup as the toggle-off branch.
	/// </summary>
	public IEnumerator DelayedStopGatherMembers(float delay) {
		yield return new WaitForSeconds(delay);
		StopFollow(gatherObject.transform);
		Destroy(gatherObject);
		gatherObject = null;
		gathering = false;
	}
	
	public bool StartFollow(Transform tofollow) {
		
		 tmpBool = false;
		 foreach (CrowdMember member in crowd) {
			// Skips the followed object itself; only walking members join, and the return value
			// tells whether any did.
			if (member.gameObject != tofollow.gameObject 
				&& member.state == stateTag.Walking) {
				member.searchTarget = tofollow.transform;
				member.state = stateTag.Searching;
				tmpBool = true;
			}
		 } // end foreach
		 return (tmpBool);
	}
	
	public bool StopFollowAny() {	
		
		 tmpBool = false;
		 foreach (CrowdMember member in crowd) {
			// Releases every searching member, whatever its target.
			if (member.state == stateTag.Searching) {
				member.searchTarget = null;
				member.state = stateTag.Walking;
				tmpBool = true;
			}
		 } // end foreach
		 return (tmpBool);
	}
	
	public bool StopFollow(Transform searched) {
		
		 tmpBool = false;
		 foreach (CrowdMember member in crowd) {
			// Only members searching for this exact transform are released, so members following
			// other targets keep going.
			if (member.state == stateTag.Searching && member.searchTarget == searched) {
				member.noChatter = true; // shut up
				member.searchTarget = null;
				member.state = stateTag.Walking;
				tmpBool = true;
			}
		 } // end foreach
		 return (tmpBool);
	}

	
	public void TapMember(CrowdMember member) {
		if (member != null && crowd.Contains(member)) {
			// Walking members lock; locked, idle and searching members walk again; trapped members
			// also go silent and release anyone following them; any other state ignores the tap.
			switch (member.state) {
				case stateTag.Searching :
					member.state = stateTag.Walking;
					break;
				case stateTag.Walking :
					member.state = stateTag.Locked;
					break;
				case stateTag.Trapped :
					member.audio.Stop();
					StopFollow(member.transform);
					member.state = stateTag.Walking;
					break;
				case stateTag.Idle :
					member.state = stateTag.Walking;
					break;
				case stateTag.Locked :
					member.state = stateTag.Walking;
					break;
				default :
					break;
			}
		}
	}
	
	public void DestroyMember(CrowdMember member) {
		DestroyMember(member, memberDestroyDelay);
	}
	
	private void DestroyMember(CrowdMember member, float delay) {
		// Followers are released first, so no member keeps a target that is about to be destroyed.
		StopFollow(member.transform); // big deal here...
		crowd.Remove(member);
		// Deactivated at once, so the member stops acting during the destroy delay.
		member.gameObject.active=false;
		
		if (member.offscreenIcon != null) {
			member.offscreenIcon.active = false;
			Destroy(member.offscreenIcon);
			member.offscreenIcon = null;
		}
		 
		Destroy(member.gameObject, delay);
	}
	
	private void DestroyAll() {
		StopFollowAny();
		IdleAll();
		while (crowd.Count > 0) {
			DestroyMember(crowd[0]);
		}
		crowd.Clear();
	}
	
	public void KillMember(CrowdMember member) {
		// Members already removed are ignored, so the same member is never counted twice.
		if (crowd.Contains(member)) {
			StopFollow(member.transform);
			_killed++;
			DestroyMember(member);
			// Reports the count after removal.
			gameMaster.OnPenguinCountChanged(crowd.Count); // HACKHERE, hate to level ascks
		}
	}
	
	public void RescueMember(CrowdMember member) {
		if (crowd.Contains(member)) {
			StopFollow(member.transform);
			_rescued++;
			DestroyMember(member);
			
			gameMaster.OnPenguinCountChanged(crowd.Count); // HACKHERE, hate to level ascks
		}
		
	}
	
	public void KillAll() {
		StopFollowAny();
		IdleAll();
		while (crowd.Count > 0) {
			// KillMember removes each member, which ends the loop, and every removal reports a new
			// count.
			KillMember(crowd[0]);
		}
		crowd.Clear();	
	}


	public void RescueAll() {
		StopFollowAny();
		IdleAll();
		while (crowd.Count > 0) {
			RescueMember(crowd[0]);
		}
		crowd.Clear();	
	}
	
	public void ResetAll() {
		StopFollowAny();
		foreach (CrowdMember member in crowd) {
			// Puts every member back in its initial state.
			member.state = stateTag.Initialized;
		}
	}
	
	public void IdleAll() {
		StopFollowAny();
		foreach (CrowdMember member in crowd) {
			member.state = stateTag.Idle;
		}	
	}
	
	public bool IdleAllWalker(bool quiet) {
		 tmpBool = false;
		 // Followers are turned back to walking first, so the check below idles them as walkers.
		 StopFollowAny();
		 foreach (CrowdMember member in crowd) {
			if (member.state == stateTag.Walking || member.state == stateTag.Searching) {
				member.noChatter = true; // shut up
				member.state = stateTag.Idle;
				tmpBool = true;
			}
		 } // end foreach
		 if (!quiet && tmpBool) audio.PlayOneShot(soundCrowdLock);
		 return tmpBool;
	}
	
	public void WalkAll() {
		StopFollowAny();
		foreach (CrowdMember member in crowd) {
			member.state = stateTag.Walking;
		}
	}	
	
	public bool LockAllWalker() {
		return(LockAllWalker(false));
	}
	
	public bool LockAllWalker(bool quiet) {
		 tmpBool = false;
		 foreach (CrowdMember member in crowd) {
			// Unlike IdleAllWalker, this does not release followers first, so searching members
			// lock and keep their searchTarget.
			if (member.state == stateTag.Walking || member.state == stateTag.Searching) {
				member.noChatter = true; // shut up
				member.state = stateTag.Locked;
				tmpBool = true;
			}
		 } // end foreach
		 if (tmpBool && !quiet) audio.PlayOneShot(soundCrowdLock);
		 return (tmpBool);
	}
	
	public void WalkAllLockedAndIdle() {
		bool start_walk = false;
		foreach (CrowdMember member in crowd) {
			// The walk sound plays once, and only if some member actually started walking.
			if (member.state == stateTag.Locked || member.state == stateTag.Idle) {
				member.noChatter = true; // shut up
				member.state = stateTag.Walking;
				start_walk = true;
			}
		} // end foreach
		if (start_walk) audio.PlayOneShot(soundCrowdWalk);
	}	
	
	public CrowdMember Spawn() {
		// Spawns the default member at the world point the main camera maps from the screen
		// center.
		return (SpawnAt(Camera.main.ScreenToWorldPoint(Globals.ScreenCenter)));
	}
	
	public CrowdMember SpawnAt(Vector3 spawnpoint) {
		return (SpawnAt(defaultMember, spawnpoint, Vector3.zero, true));
	}
	
	public CrowdMember SpawnAt(CrowdMember prefab, Vector3 spawnpoint) {
		return (SpawnAt(prefab, spawnpoint, Vector3.zero, true));
	}
	
	public CrowdMember SpawnAt(CrowdMember prefab, Vector3 spawnpoint, Vector3 orientation, bool activate) {
		// Refuses a point that lies inside any member's collider bounds and returns null.
		if (CanSpawnAt(spawnpoint)) {
			CrowdMember newMem = Instantiate(prefab, spawnpoint, Quaternion.identity) as CrowdMember;
			// The member is parented and placed below while inactive when activate is false.
			if (!activate) newMem.gameObject.SetActiveRecursively(false);
			if (newMem != null) {
				newMem.transform.parent = this.transform;
				newMem.transform.position = spawnpoint;
				newMem.transform.eulerAngles = orientation;
				
				newMem.controller = this;
				// Variance falls between 1 − maxSpeedVariance and 1 + maxSpeedVariance, which is
				// 0.7 to 1.3 with the default.
				newMem.baseSpeedVariance = 1f + Random.Range(-maxSpeedVariance, maxSpeedVariance) ;
				newMem.speed = baseSpeed * newMem.baseSpeedVariance * newMem.groundSpeedFactor;
				crowd.Add(newMem);
				// The first member seeds crowdCenter, so the updater's bounds start from it.
				if (crowd.Count == 1) crowdCenter = newMem.transform.localPosition;
				return (newMem);
				
			}
		}
		return(null);
	}
	
	public bool CanSpawnAt(Vector3 newLoc) {
		bool retval = true;
		// Only members that have a collider are checked, and the test uses world-space bounds.
		foreach (CrowdMember _member in crowd) {
			if (_member.gameObject.collider != null) {
				if (_member.collider.bounds.Contains(newLoc)) { // bounds based on collider requires _manual_ setup to prefab
					retval = false;
					break;
				}
			}
		}
		return(retval);
	}
}
