/*
 * Makes the GUI camera orthographic with size 160 at aspect 1.5 or wider; narrower screens get a
 * larger size, keeping the half-width at 240.
 */
using UnityEngine;

public class GUIController : MonoBehaviour {

	public const float BaseScreenAspect = 3f/2f;
	private const float baseOrthoGraphicSize = 320/2f;
	
	void Awake() {
		// HACK
		camera.orthographic = true;
		if (camera.aspect > BaseScreenAspect) {
			camera.orthographicSize = baseOrthoGraphicSize; // default when width>height
		} else {
			camera.orthographicSize = baseOrthoGraphicSize * BaseScreenAspect / camera.aspect;
		}
	}
}
