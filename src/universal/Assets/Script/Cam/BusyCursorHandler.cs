/*
 * Swings this object around the point (.5, .5, 30) on a small ellipse, 1/15 wide and 1/20 high,
 * completing a loop about every 0.63 seconds.
 */
using UnityEngine;

public class BusyCursorHandler : MonoBehaviour {

	private Rect drawRect;
	private float rotValue;
	Vector3 circlePos = new Vector3(.5f, .5f, 30f);
	
	void Start () {
	
	}
	
	void Update () {
		
		rotValue += (Time.deltaTime * 1000f);
		circlePos.x = (Mathf.Sin (Time.time*10) / 15) + .5f;
		circlePos.y = (Mathf.Cos (Time.time*10) / 20) + .5f;
		gameObject.transform.position = circlePos;
		
	}
	
}
