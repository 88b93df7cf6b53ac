/*
 * Sets up the HUD's screen-sized bounds, creates off-screen icons for given transforms, and picks
 * the in-game HUD resource name from a resolution tag.
 */
using UnityEngine;
using System;

public class HUDController : GUIController
{
    public enum hudResolutionTag { Default, iPhone480x320, iPhone960x640, iPad1024x768, UniversalHUD };
    private const string GUIResourcePath = "_GUI/";
    /// <summary>
    /// Indexed by hudResolutionTag, so the order must match the enum; Default and iPhone480x320
    /// share the low-res HUD.
    /// </summary>
    private static readonly string[] inGameHUDResources ={
        "iPhoneLowResHUD",
        "iPhoneLowResHUD",
        "iPhoneHighResHUD",
        "iPadHUD",
        "UniversalHUD"
    };

    // current screen to PPI-3GS ratio
    public static float screenPPIRelativeTo3G = 1;
    /// <summary>
    /// This is not Default, so inGameHUDResource logs a forced-device warning on every read.
    /// </summary>
    hudResolutionTag forcedHUD = hudResolutionTag.UniversalHUD;

    public Bounds frustumBounds;
    public GameObject penguIconPrefab;

    GUIText _scoreGUIText;
    SpriteText _scoreSpriteText;

    public void Start()
    {
        // Centered at the origin, with the screen's pixel size and the camera's far clip depth.
        frustumBounds = new Bounds(
            Vector3.zero,
            new Vector3(Screen.width, Screen.height, camera.farClipPlane)
        );

        if (penguIconPrefab == null) throw (new Exception("System-Exception:  Offscreen Icon not defined"));
    }

    /// <summary>
    /// New icons are parented to the HUD and start inactive; the caller activates them.
    /// </summary>
    public GameObject RegisterOffscreenIcon(Transform master)
    {
        GameObject newicon = (Instantiate(penguIconPrefab) as GameObject);
        OffscreenIconHandler ioh = newicon.GetComponent<OffscreenIconHandler>();
        ioh.master = master;
        newicon.transform.parent = transform;
        newicon.active = false;
        return newicon;
    }

    public SpriteText scoreSpriteText { get { return _scoreSpriteText; } }

    public string inGameHUDResource
    {
        get
        {
            hudResolutionTag hudres = forcedHUD;
            if (hudres == hudResolutionTag.Default)
            {
                hudres = hudResolutionTag.UniversalHUD;                
            }
            else
            {
                Debug.Log("WARNING: Forced iDevice: " + hudres);
            }
            return inGameHUDResources[(int)hudres];
        }
    }

}
