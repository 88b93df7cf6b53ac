using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// This class handles all the state shifts of a single Penguin 
/// Due to tilting we need to fix some axes, thus avoiding unnecessary
/// physics calculations I do these directly
/// Due to the sites and blow-forcces it also was sensible to not handle
/// all that inside the crowd-manager-class but give it to the 
/// individuals themselves
/// </summary>
public class PenguHandler : CrowdMember {

	//Animation-states 
	//Animation/Clip-names defined in Editor, organized in an indexed array here
	private string[] clipNames = new string[] {
		"walking", "idle", "locked", "trapped", "intrap",
		"confused", "stumbling", "exploding", "blownback", 
		"blownslide", "blowntilt" //shoud be "blownspin" but Unity threw out a 31 char clip warning for only the spin in this case as there's one already with one sign less
	};
	//possible overridable walk-animation clip-override
	public animTag groundWalkAnim = animTag.Walking;
		
	private AnimationState[] animState = null;
	/// <summary>
	/// clipNames must hold at least this many entries, or the loop in Awake indexes past its end.
	/// </summary>
	private int animStatesCount = Enum.GetValues(typeof(animTag)).Length;
	
	//some SFX, and a chatter-helper variable to control sound events more finely
	public AudioClip soundStartWalk = null;
	public AudioClip soundStopWalk = null;
	public AudioClip soundRescued = null;
	public AudioClip soundTrapped = null;
	public AudioClip soundFreed = null;
	public AudioClip soundExploding = null;
	public AudioClip soundDie = null;
	public AudioClip soundConfused = null;
	public AudioClip soundStumbling = null;
	public AudioClip soundOffScreen = null;
	private AudioClip currentChatter = null;
	
	public float randomOrientationFactor = 15.0f; 


	//internal variables used between frames or as instance-level temp-storage
	private Vector3 tmpVec3;
	bool transformBack = false;
	private Vector3 preTriggerPosition;
	private float tmpFloat;
	stateTag previousState;
	
    //constant coroutine-names
   	private static string WalkStateCoroutine = "ToWalkState";
   	private static string CheckOffscreenCoroutine = "KillOffScreen";

	// Use this for initialization
	//called once-ish
    private void Awake() {
		//we need direct access to single states to play related clips	
		animState = new AnimationState[animStatesCount];
		for (int i = 0; i < animStatesCount; i++) {
         	animState[i] = animation[clipNames[i]];
		}
		
		//do shorthands
		walkAnimState = animState[(int)groundWalkAnim];
		idleAnimState = animState[(int)animTag.Idleing];
    	
   		this.rigidbody.freezeRotation = true;
   		
   		//register with controller
   		if (GameController.hudController != null) {
      		offscreenIcon = GameController.hudController.RegisterOffscreenIcon(transform);
    	}
    	
    	//done init, vehicle is on start line...
    	state = stateTag.Initialized;
    }

	//called once per frame, all the gung holds here
    private void Update () {
     		
   		//state-machines high level pseudo-code 
      	switch (_state) {
      		case stateTag.Initialized: 
      		case stateTag.Idle: 
      		case stateTag.Locked:
      		case stateTag.Trapped:
      		case stateTag.OffScreen:
      			// Standing states clear velocity every frame so physics contacts cannot push them.
      			rigidbody.velocity = Vector3.zero;
				break;
      		
      		case stateTag.Exploding:
				transform.Translate(Vector3.up * Time.deltaTime * controller.baseSpeed * 2.2f);
      			transform.Rotate(Vector3.right * Time.deltaTime * 50.0f , Space.Self);
      			transform.Rotate(Vector3.up    * Time.deltaTime * controller.stumbleFactor, Space.Self);
      			// An exploding penguin rises until it is above the camera, then dies without a
      			// sound.
      			if (transform.position.y > Camera.main.transform.position.y) {
      				noChatter = true;
      				state = stateTag.Dead;
      			}
      			break;
      		
      		case stateTag.Searching:
      			if (searchTarget != null) {
	      			transform.rotation = Quaternion.FromToRotation(Vector3.forward, searchTarget.position - transform.position);
					transform.Translate(Vector3.forward * Time.deltaTime * controller.baseSpeed * controller.searchSpeedFactor);
      			}
	     		break;
      		
      		case stateTag.Walking:
      			transform.rotation = Quaternion.FromToRotation(Vector3.forward, TouchMouse.TiltVector);
				transform.Translate(Vector3.forward * Time.deltaTime * TouchMouse.TiltValue * speed);
				rigidbody.velocity = Vector3.zero;
      			break;
      		
      		case stateTag.Confused:
      			// Confused penguins move against the tilt.
      			transform.rotation = Quaternion.FromToRotation(Vector3.forward, -TouchMouse.TiltVector);
				transform.Translate(Vector3.forward * Time.deltaTime * TouchMouse.TiltValue * speed * controller.confusionSpeedFactor);
			break;
	     		
      		case stateTag.Stumbling:
      			transform.Rotate(Vector3.up, controller.stumbleFactor * Time.deltaTime);
      			transform.Translate(Vector3.forward * Time.deltaTime * controller.baseSpeed * controller.stumbleSpeedFactor);
	     		break;
	     		
	     	default:
	     		break;
     	}
     	
     	//always correct the axes (thus there's no code to do this in 
     	//single-state-cases above) 
		if (crowdControlled) { 
	     	//custom position correction
	        tmpVec3 = transform.position;
	        tmpVec3.y = 0;
	        transform.position = tmpVec3;
	      
	        //has to be fixed as well, else the gradually falls into 45Â° angle between frames
	        tmpVec3 = transform.localEulerAngles; 
	        tmpVec3.z = 0;
	        transform.localEulerAngles = tmpVec3;
        }
	}
	
	/// <summary>
	/// Property getter and setter, this shift all the behavioral "states" of the Penguin
	/// </summary>
	/// <value>
	/// <c>stateTag</c> Property getter and setter
	/// </value>
	internal override stateTag state { 
		get { 
			return _state; 
		}
		set {
			// Setting the current state again does nothing: no sound, no animation restart.
			if(value != _state) {

				//set state-specific stuff
				previousState = _state;
				currentChatter = null; //reset for specific states to create
				switch (value) {
					case stateTag.Initialized:
						StopAllCoroutines();
						animation.Stop();
      	     			audio.Stop();
						break;
					case stateTag.Idle:
						StopCoroutine(WalkStateCoroutine);
                    	animation.CrossFade(clipNames[(int)animTag.Idleing], 0.3f);
						if (stateDuration > 0.0f) {
							CallDelayed(WalkStateCoroutine, stateDuration);
							stateDuration = 0.0f;
						}
						break;
					case stateTag.Locked:
						StopCoroutine(WalkStateCoroutine);
						currentChatter = soundStopWalk;
						offscreenIcon.active = false;
						animation.Play(clipNames[(int)animTag.Locked]);
						transform.Rotate(Vector3.up, UnityEngine.Random.Range(-randomOrientationFactor, randomOrientationFactor), Space.Self);
						break;
					case stateTag.Searching:
						StopCoroutine(WalkStateCoroutine);
						walkAnimState.speed = controller.searchSpeedFactor * controller.walkAnimSpeedFactor;
                     	animation.CrossFade(clipNames[(int)groundWalkAnim], 0.1f);
                     	// Returning here keeps the final _state = value from overwriting the
                     	// Walking state set by the nested call.
                     	if (searchTarget == null) {
                     		state = stateTag.Walking;
                     		return; // the nested set has shifted to Walking
                     	}
						break;
					case stateTag.Trapped:
						StopCoroutine(WalkStateCoroutine);
						currentChatter = soundTrapped;
						animation.CrossFade(clipNames[(int)animTag.Trapped], 0.3f);
						animation.PlayQueued(clipNames[(int)animTag.Intrap]);
						controller.StartFollow(transform);
						break;
					case stateTag.Exploding:
						crowdControlled = false;
						StopAllCoroutines();
						MeshRenderer thisMesh = gameObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
						if (thisMesh) {
							thisMesh.enabled = false;
						}
						animation.CrossFade(clipNames[(int)animTag.Exploding], 0.3f);
						currentChatter = soundExploding; 
						break;
					case stateTag.BlownBack:
						rigidbody.AddForce(blastVector, ForceMode.VelocityChange);
						animation.Play(clipNames[(int)animTag.BlownBack]);
						animation.PlayQueued(clipNames[(int)animTag.BlownSlide]);
						// The return to Walking waits for the blast duration plus both clips. For
						// example, 1.0 + 0.5 + 0.8 gives 2.3 s.
						CallDelayed(WalkStateCoroutine, stateDuration + animState[(int)animTag.BlownBack].length + animState[(int)animTag.BlownSlide].length); 
						break;
					case stateTag.Walking:
						StopCoroutine(WalkStateCoroutine);
						animation.CrossFade(clipNames[(int)groundWalkAnim], 0.1f);
						currentChatter = soundStartWalk;
						break;
					case stateTag.Confused:
						currentChatter = soundConfused;
                    	animation.CrossFade(clipNames[(int)animTag.Confused], 0.25f);
                    	CallDelayed(WalkStateCoroutine, stateDuration); 
                        break;
					case stateTag.Stumbling:
						currentChatter = soundStumbling;
                     	animation.CrossFade(clipNames[(int)animTag.Stumbling], 0.25f);
                    	transform.Rotate(Vector3.up, UnityEngine.Random.Range(-randomOrientationFactor, randomOrientationFactor), Space.Self);
                    	CallDelayed(WalkStateCoroutine, stateDuration); 
                      	break;
					case stateTag.OffScreen:
						CallDelayed(CheckOffscreenCoroutine, controller.maxMemberLostTime);
						// OffScreen never becomes _state. value goes back to previousState, which
						// equals _state, so this only starts the check coroutine.
						value=previousState; //reset to previous state
						break;
					case stateTag.Rescued:
						controller.RescueMember(this);
						currentChatter = soundRescued;
						break;
                    case stateTag.Dead:
						StopCoroutine(WalkStateCoroutine);
                     	currentChatter = soundDie;
                     	controller.KillMember(this);
                     	break;
					default:
						break;
				}
				
				// noChatter mutes only the next state change and is then cleared.
				if (noChatter) {
					noChatter = false;
					currentChatter = null;
				}
				
				if (currentChatter != null) {
					audio.PlayOneShot(currentChatter);
				}
				
				_state = value;
			}
		}
	}

    //Coroutine helper methods
   	public void CallDelayed(string coroutine, float delay) {
		// Stopping first keeps a single running instance per name. StopCoroutine(string) affects
		// only coroutines started by name.
		StopCoroutine(coroutine);
		StartCoroutine(coroutine, delay);
   	}

    //Loop/wait-Coroutines
   	IEnumerator KillOffScreen(float waitTime) {
   		while(true) {
   			if (renderer.isVisible == false) { //never ever change that order!!!
   				// While signalLostCount is above zero, an offscreen tick only plays a sound. The
   				// count drops every tick, visible or not.
   				if (signalLostCount > 0) {
   					audio.PlayOneShot(soundOffScreen);
   				} else { 
   					if (isOffScreenHACK) {
      					state = stateTag.Dead;
   					}
   				}
   			}
   			signalLostCount--;
   			yield return new WaitForSeconds(waitTime);
   		}
   	}

   	IEnumerator ToWalkState(float waitTime) {
   		yield return new WaitForSeconds(waitTime); 
   		// Returns the penguin to where it stood before a transforming trigger moved it.
   		if (transformBack) {
        	transform.position = preTriggerPosition;
        	transformBack = false;
        }
        //zero out vommieting....
        rigidbody.velocity = Vector3.zero;
        // Keeps the automatic return to Walking from playing the start-walk sound.
        noChatter = true;
		state = stateTag.Walking;
   	}
   	
   	//contextual isVisible wrappers to properly get the setter set
	void OnBecameInvisible() {
		// Only crowd-controlled penguins update the lost and found flags.
		if (crowdControlled) {	
   			gotLost = true;
   		}
	}
	
	void OnBecameVisible() {
		if (crowdControlled) {	
   			gotLost = false;
   			gotFound = true;
   		}
	}
   
	//reset internal penguin state to walking or blown back 
    public void OnCollisionEnter(Collision cols) {
	 	// Another penguin touching a trapped one frees it.
	 	if (cols.gameObject.tag == Globals.PenguLayerTag && _state == stateTag.Trapped) {
     		audio.Stop();
	 		controller.StopFollow(transform);
	 		state = stateTag.Walking;
	 	}
	 	
	 	if(_state == stateTag.BlownBack) {
     		animation.Play(clipNames[(int)animTag.BlownTilt]);
	 	}

 		// Every collision clears velocity, so contacts leave no drift.
 		rigidbody.velocity = Vector3.zero;
    }

    
    public void OnTriggerEnter(Collider col) {
    	trigger = col.gameObject.GetComponent(typeof(TriggerHandler)) as TriggerHandler;
    	if (trigger != null) {
    		trigger.SetOffTrigger(gameObject); //pass the causing penguin back to the trigger
    		stateDuration = trigger.runLength;
    		// Recorded for every trigger, though it is used only when transformBack is set.
    		preTriggerPosition = transform.position;
    		
    		//cause a shift in the penguins transform coordinates
    		if (trigger.transformCauser) {
    			transform.position = col.gameObject.transform.position;
    			transform.rotation = col.gameObject.transform.rotation;
	        	tmpVec3 = transform.eulerAngles;
    	    	// Zeroing x keeps the penguin upright after copying the trigger's rotation.
    	    	tmpVec3.x=0;
        		transform.eulerAngles = tmpVec3;
        		transformBack = trigger.transformBack;
        	}
    	
    		switch (trigger.type) {
				case TriggerHandler.typeTag.DoNothingTrigger:
			    	// A gather point ends a search and resumes walking.
			    	if (col.gameObject.tag == Globals.GatherPointLayerTag && _state == stateTag.Searching) {
	    				searchTarget=null;
	    				state = stateTag.Walking;
	    			}
	     			break;
		   		case TriggerHandler.typeTag.StopTrigger:
					 state = stateTag.Idle;
		    		break;
		   		case TriggerHandler.typeTag.TrapTrigger:
					 state = stateTag.Trapped;
		    		break;
		   		case TriggerHandler.typeTag.ExplodeTrigger:
		   			crowdControlled = false;
		   			controller.BlastMembers(trigger, this);
					state = stateTag.Exploding;
		    		break;
		   		case TriggerHandler.typeTag.ConfuseTrigger:
		   			controller.ConfuseMembers(trigger, this);
					state = stateTag.Confused;
		    		break;
		   		case TriggerHandler.typeTag.StumbleTrigger:
		   		 	state = stateTag.Stumbling;
		    		break;
		   		case TriggerHandler.typeTag.FinishTrigger:
					 state = stateTag.Rescued;
		    		break;
		    	default:
		    		break;
      		} //switch
    	} //if trigger != null
    } //collider

	//indices into clipNames / animState
	public enum animTag {
		/// <summary>
		/// Values are indices into clipNames and animState and must stay in step with them.
		/// </summary>
		Walking = 0,
		Idleing = 1,
		Locked = 2,
		Trapped = 3,
		Intrap = 4,
		Confused = 5,
		Stumbling = 6,
		Exploding = 7,
		BlownBack = 8,
		BlownSlide = 9,
		BlownTilt = 10
	}
} //CrowdMember
