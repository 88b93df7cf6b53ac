using UnityEngine;

/// <summary>
/// This class handles the virtual "Offscreen Arrow Slider"
/// Each icon is assigned to one of these handlers when instanciated
/// GameController registers them and collects them in a list which in turn
/// is used by the HUD-controller
/// If visibility for an icon is dismissed, it's deactivated, in the
/// moment visibility is restored I enable it again.
/// </summary>
public class OffscreenIconHandler : MonoBehaviour {
   public Transform master;

   private HUDController hudController;
   Ray penguRay = new Ray(Vector3.zero, Vector3.zero);
   Vector3 pengupos;
   public float borderInset; 
   float dist;
   
	// Use this for initialization
	void Start () {
		hudController = GameController.hudController;
   		// Replaces any inspector value with the larger half-extent of the icon, so the icon is
   		// pushed that far past the bounds hit point.
   		borderInset = Mathf.Max(renderer.bounds.extents.x, renderer.bounds.extents.y);
	}
	
	// Update is called once per frame
	void Update () {
		//even if Penguin is not in the frustrum it can be somewhere 
		//behind the camera.
		//We therefore compute the object into Screenspace which flips its
		//position _before_ we choose the direction
		pengupos = Camera.main.WorldToScreenPoint(master.position) - Globals.ScreenCenter;
		// Keeps the direction in the screen plane.
		pengupos.z = 0;
		
		penguRay.direction = -pengupos;

		// The icon moves only when the ray hits frustumBounds; otherwise it keeps its last
		// position.
		if(hudController.frustumBounds.IntersectRay(penguRay, out dist)) {
			pengupos =  penguRay.GetPoint(dist + borderInset);
			transform.position = pengupos;
		}
	}
} //OffscreenIconHandler
