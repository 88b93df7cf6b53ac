/*
 * Moves a camera by moving its parent node, which Awake requires to exist. Drag, height drag, tilt
 * and eased pans all act on the parent, while the camera keeps the local offset set by
 * RecalcCamTransform. Horizontal deltas go through SwapYZ, which turns screen x/y into world x/z,
 * and then through BoundaryClamp, which keeps the parent inside the camPosMin/camPosMax box on x
 * and z. MoveDelta and FocusTo stop any running pan before starting the MoveTo coroutine, so only
 * one eased move runs at a time.
 */
using UnityEngine;
using System.Collections;

public class CameraHandler : MonoBehaviour {

	const float PIHalf = Mathf.PI/2f;
	const float CamDefaultFocusDistance = 120f;
	const float CamDefaultFocusTime = .2f;
	const float CamDefaultFocusHeight = 20f;
	
	public Vector3 camPosMin = new Vector3(20f, 0f, 15f);
	public Vector3 camPosMax = new Vector3(60f, 0f, 65f);
	public float panTime = .5f;
	public float SmoothSpeed = 5f;
	public float Screen2WorldRatio = .05f;
	public float dragThreshold = 10f;
	public bool  inverseDrag = false;
	public float xTiltOffset = 0f;
	public float maxTilt = 15f;
	public float xTiltOffSetMax = 35f;

	public int yMinLimit = 0;
	public int yMaxLimit = 25;
	public float minHeight = 20f;
	public float maxHeight = 40f;
	
	public float camHeight = 20f;
	public float screenPPIFactore3G = 1f;
	
	private Vector3 camDistanceVector = new Vector3(0f, 0f, CamDefaultFocusDistance);	
	private Vector3 camLocalEuler;
	
	private float heightPitch = 1f;	
	private float dragFactor = 1f;
	
	private Vector3 homePos;
	private Vector3 homeRot;
	private Vector3 tmpVec3;

	void Awake() {
		if (transform.parent == null) {
			throw new System.Exception("CameraHandler: CameraHandler requires a parent Transform Node!!!");
		}
	}
	
	void Start () {
		RecalcCamTransform();
		if (inverseDrag) dragFactor *= -1f; // HACK it in here...
	}

	static void SwapYZ(ref Vector3 invec) {
		float tswap = invec.y;
		invec.y = invec.z;
		invec.z = tswap;
	}
	
	public void RecalcCamTransform() {
		// Places the camera camHeight units from the parent, tilted by xTiltOffset degrees; with
		// the defaults 20 and 0, the local position is (0, 20, 0). It then records the home world
		// pose that DragHeight uses as its pitch baseline, and the local pitch that Tilt restores.
		float z = camHeight * Mathf.Cos(Mathf.Deg2Rad * -xTiltOffset);
		float y = camHeight * Mathf.Sin(Mathf.Deg2Rad * -xTiltOffset);
		Vector3 newcampos = new Vector3(0f, z, y);
		transform.localPosition = newcampos;	
		
		homePos = transform.position;
		homeRot = transform.rotation.eulerAngles;
		camLocalEuler = new Vector3(transform.localEulerAngles.x - xTiltOffset, 0f, 0f);
	}

	/// <summary>
	/// Rewrites a move delta so that parent position plus delta stays within the x and z limits,
	/// and zeroes y. For example, with parent x at 55, delta x of 10 and max x of 60, the delta
	/// becomes 5.
	/// </summary>
	void BoundaryClamp(ref Vector3 invec) {
		invec.y = 0f; // clamp off vetical for now
		tmpVec3 = transform.parent.position + invec;
		
		if (tmpVec3.x > camPosMax.x) { 
			invec.x = camPosMax.x - transform.parent.position.x; 
		} else if (tmpVec3.x < camPosMin.x) { 
			invec.x = camPosMin.x - transform.parent.position.x; 
		}
		
		if (tmpVec3.z > camPosMax.z) {
			invec.z = camPosMax.z - transform.parent.position.z;
		} else if (tmpVec3.z < camPosMin.z) {
			invec.z = camPosMin.z - transform.parent.position.z;
		}
	}

	public void SetHeight(float hgt) {
		if (hgt >= minHeight && hgt <= maxHeight) camHeight = hgt;
	}
	
	public void Tilt(Vector3 tiltVector) { // normalized to +1/-1 for each axis
		//'transform.parent' will yield the correct object (eg. the camera handler)
		transform.parent.rotation = Quaternion.Euler(-tiltVector.z * maxTilt, 0f, tiltVector.x * maxTilt);
		// Reapplies the stored local pitch, so the camera's own rotation stays fixed while the
		// parent tilts by up to maxTilt degrees on each axis.
		transform.localEulerAngles = camLocalEuler;
	}	
	
	public void MoveTo(Vector3 loc) {
		transform.parent.position = loc;
	}
	
	public void SmoothMoveTo(Vector3 loc) {
		loc.y = 0f; // no vertical movement
		// Covers a fraction of the remaining distance on each call, so it only converges when
		// called every frame; at 60 fps the fraction is sin(0.0167·π/2) ≈ 0.026.
		transform.parent.position = Vector3.Lerp(transform.parent.position, loc, Mathf.Sin(Time.deltaTime*PIHalf));
	}
	
	public void Drag(Vector3 posDelta) {
		// Converts the screen delta to world units: it is negated if inverseDrag was set in Start
		// and scaled by the device PPI ratio.
		posDelta *= (dragFactor * Screen2WorldRatio * HUDController.screenPPIRelativeTo3G);
		SwapYZ(ref posDelta);
		BoundaryClamp(ref posDelta);
		transform.parent.Translate(posDelta, Space.World);
	}
	
	public void DragHeight(float heightDelta) {
		heightDelta *= Screen2WorldRatio;
		// Clamps the new parent height to the range yMinLimit to yMaxLimit.
		if (transform.parent.position.y + heightDelta > yMaxLimit) {
			heightDelta = yMaxLimit - transform.parent.position.y;
		} else if (transform.parent.position.y + heightDelta < yMinLimit) {
			heightDelta = yMinLimit - transform.parent.position.y;
		}

		transform.parent.Translate(heightDelta * Vector3.up, Space.World);
		// Pitches the parent by heightPitch degrees for each unit it sits above the recorded home
		// height, with no yaw or roll.
		transform.parent.localEulerAngles = Vector3.right * (homeRot.x + (heightPitch * (transform.parent.position.y - homePos.y)));
	}

	public void MoveDelta(Vector3 posDelta) {
		// Stops any running pan so that two MoveTo coroutines never fight over the parent
		// position.
		StopAllCoroutines();	
		SwapYZ(ref posDelta);
		BoundaryClamp(ref posDelta);
		StartCoroutine(MoveTo(transform.parent.position + posDelta, panTime));
	}
	
	public void FocusTo(Vector3 pos) {
		FocusTo(pos, CamDefaultFocusTime, CamDefaultFocusDistance);
	}
	
	public void FocusTo(Vector3 pos, float seconds) {
		FocusTo(pos, seconds, CamDefaultFocusDistance);
	}
	
	public void FocusTo(Vector3 pos, float seconds, float dist) {
		StopAllCoroutines(); // overdrives zoom and pan - could be tweaked a bit though...
		camDistanceVector.z = -dist;
		// The target is pos pulled back dist units along the parent's rotated -z axis. With no
		// rotation, pos z of 100 and dist of 120 give a target z of -20, which the clamp raises to
		// camPosMin.z, which is 15.
		Vector3 moveVector = pos + (transform.parent.rotation * camDistanceVector) - transform.parent.position;
		BoundaryClamp(ref moveVector);
		StartCoroutine(MoveTo(transform.parent.position + moveVector, seconds));
	}
	
	IEnumerator MoveTo(Vector3 targetPos, float movetime) {
		
		float startTime = Time.time;		
		Vector3 startPos = transform.parent.position;
		
		while (Time.time < startTime + (movetime)) {
			// The factor reaches 1 at about 64% of movetime, and Vector3.Lerp clamps it there, so
			// the parent arrives early and holds the target until the loop ends.
			transform.parent.position = Vector3.Lerp(startPos, targetPos, ((Time.time - startTime)/movetime)*PIHalf);	
			yield return 0;
		}
		

	}
}
