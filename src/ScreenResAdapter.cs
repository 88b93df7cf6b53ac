/*
 * Holds a GUI camera and screen-edge stick settings, and falls back to Camera.main on Awake when
 * no camera is assigned.
 */
using UnityEngine;

public class ScreenResAdapter : MonoBehaviour

{
	public Camera guiCamera = null;
	public int stickDistance = 5;
	public stickTag stickPosition = stickTag.None;

	public enum stickTag
	{
		None, Top, Bottom, Left, Right, 
		TopLeft, TopRight, BottomLeft, BottomRight
	}

	void Awake()
	{
		if(guiCamera == null)
		{
			guiCamera = Camera.main;
		}
	}
}
