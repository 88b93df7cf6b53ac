/*
 * Turns button 0 and the accelerometer into touch input on each Refresh. Tilt is the x and y
 * acceleration laid onto x and z, with TiltValue capping its length at 1. A press that moves more
 * than 5 pixels from where it began becomes a Drag and reports Ended on release, while a release
 * without such a move is a Tap. The static fields carry a press across calls, and Reset clears
 * them.
 */
using UnityEngine;

public enum TouchGesture { None, Tap, Drag, Ended }

/// <summary>
/// One reading of the accelerometer and the touchscreen (mouse button 0 stands for the finger)
/// per Refresh(), turned into tilt, pointer position and the last gesture
/// </summary>
public static class TouchMouse {

	public struct MouseTouch {
		public int tapCount;
	}

	private const float dragStartDistance = 5f;	// pixels
	private const float doubleTapTime = .3f;	// seconds

	public static Vector3 TiltVector;
	public static float TiltValue;
	public static Vector3 _posAbsolut;
	public static Vector3 PosAbsolutDelta;
	public static TouchGesture LastGesture = TouchGesture.None;
	public static MouseTouch currentMouseTouch;

	private static bool held;
	private static bool dragging;
	private static Vector3 pressPos;
	private static float lastTapTime = -1f;

	public static void Refresh() {
		TiltVector = new Vector3(Input.acceleration.x, 0f, Input.acceleration.y);
		TiltValue = Mathf.Min(TiltVector.magnitude, 1f);

		Vector3 pos = Input.mousePosition;
		PosAbsolutDelta = Vector3.zero;
		LastGesture = TouchGesture.None;
		if (Input.GetMouseButton(0)) {
			if (!held) {
				held = true;
				dragging = false;
				pressPos = pos;
			} else {
				PosAbsolutDelta = pos - _posAbsolut;
			}
			if ((pos - pressPos).magnitude > dragStartDistance) dragging = true;
			if (dragging) LastGesture = TouchGesture.Drag;
		} else if (held) {
			held = false;
			if (dragging) {
				LastGesture = TouchGesture.Ended;
			} else {
				LastGesture = TouchGesture.Tap;
				// Taps at 1.0 s and 1.25 s give a count of 2, because the gap is within 0.3 s.
				currentMouseTouch.tapCount = (lastTapTime >= 0f && Time.time - lastTapTime <= doubleTapTime) ? 2 : 1;
				lastTapTime = Time.time;
			}
		}
		_posAbsolut = pos;
	}

	public static void Reset() {
		held = dragging = false;
		_posAbsolut = PosAbsolutDelta = Vector3.zero;
		LastGesture = TouchGesture.None;
		currentMouseTouch.tapCount = 0;
		lastTapTime = -1f;
	}
}
