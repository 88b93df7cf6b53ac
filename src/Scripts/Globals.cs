/*
 * Holds shared constants and helpers: layer names and masks, the device name table, the screen
 * center, the device id, and string and angle utilities. InitializeLayerMasks must run before the
 * layer and mask fields are used, since they start at 0.
 */
using System;
using UnityEngine;

public static class Globals
{
    public const bool IsFullVersion = false;

    #region string const tables
    public const int DebugLevelOverride = 0; // for debug level access; set to 0 for shipping version
    public const bool UsePenguDummiesOverride = true;
    /// <summary>
    /// Used for playedWhen stamps, which GameScore parses as numbers to order them by time.
    /// </summary>
    public const string DateTimeFormat = "yyMMddHHmmss";

    public const string prefsKeyMusicEnabled = "MusicEnabled";
    public const string prefsKeyOnlineAccepted = "OnlineAccepted";

    public const int MaxFrameRate = 60;

    public const string PenguLayerTag = "Penguin";
    public const string PenguTapLayerTag = "PenguinTap";
    public const string EnvironmentLayerTag = "Environment";
    public const string LevelGroundLayerTag = "Levelground";
    public const string TriggerLayerTag = "TriggerItems";
    public const string DisabledTriggerLayerTag = "DisabledTriggerItems";
    public const string HotGUILayerTag = "HotGUI";
    public const string LevelRootLayerTag = "Levelroot";
    public const string HUDLayerTag = "HUD";
    public const string InvisibleCollidersLayerTag = "InvisibleColliders";
    public const string GatherPointLayerTag = "GatherPoint";

    public readonly static Color AmbientOverride = new Color(0.4f, 0.4f, 0.4f);
    public readonly static Vector3 ZeroVertical = new Vector3(1, 0, 1);

    /// <summary>
    /// NonAppleDeviceIndex points to the last entry.
    /// </summary>
    public static string[] DeviceName = new string[]{
            	// Device Identifier Code
				"iPhone3G",
                "iPhone3GS",
                "iPodTouch1Gen",
                "iPodTouch2Gen",
                "iPodTouch3Gen",
                "iPad1Gen",
                "iPhone4",
                "iPodTouch4Gen",
                "NonAppleDevice"
            };

    /// <summary>
    /// With the nine names above this is 8; it follows the table length if names are added.
    /// </summary>
    public readonly static int NonAppleDeviceIndex = DeviceName.Length - 1;
    #endregion

    #region static methods to init layermask ids.
    public static int
        PenguLayer,
        PenguTapLayer,
        EnvironmentLayer,
        GroundLayer,
        TriggerLayer,
        DisabledTriggerLayer,
        HUDLayer;

    public static int
       PenguLayerMask,
       PenguTapLayerMask,
       EnvironmentLayerMask,
       GroundLayerMask,
       TriggerLayerMask,
       DisabledTriggerLayerMask,
       HUDLayerMask;

    /// <summary>
    /// Looks up each layer by name and turns it into a one-bit mask; layer 8, for example, gives
    /// 256.
    /// </summary>
    public static void InitializeLayerMasks()
    {
        PenguLayer = LayerMask.NameToLayer(PenguLayerTag);
        PenguTapLayer = LayerMask.NameToLayer(PenguTapLayerTag);
        EnvironmentLayer = LayerMask.NameToLayer(EnvironmentLayerTag);
        GroundLayer = LayerMask.NameToLayer(LevelGroundLayerTag);
        TriggerLayer = LayerMask.NameToLayer(TriggerLayerTag);
        DisabledTriggerLayer = LayerMask.NameToLayer(DisabledTriggerLayerTag);
        HUDLayer = LayerMask.NameToLayer(HUDLayerTag);

        PenguLayerMask = 1 << PenguLayer;
        PenguTapLayerMask = 1 << PenguTapLayer;
        EnvironmentLayerMask = 1 << EnvironmentLayer;
        GroundLayerMask = 1 << GroundLayer;
        TriggerLayerMask = 1 << TriggerLayer;
        DisabledTriggerLayerMask = 1 << DisabledTriggerLayer;
        HUDLayerMask = 1 << HUDLayer;
    }
    #endregion

    public static string DeviceID = "VANILLA";

    public static readonly Vector3 ScreenCenter;

    /// <summary>
    /// Runs once, before Globals is first used, so ScreenCenter reflects the screen size at that
    /// moment; integer division drops half pixels. DeviceID is always replaced here.
    /// </summary>
    static Globals()
    {
        ScreenCenter = new Vector3(Screen.width / 2, Screen.height / 2, 0);

        if (Application.platform == RuntimePlatform.Android)
        {
            DeviceID = "Android";
        }
        else
        {
           DeviceID = "Unknown Device";
        }
    }

    #region string helper functions
    /// <summary>
    /// Cuts st to len characters; a len of 0 or less returns st unchanged.
    /// </summary>
    public static string StringTrim(string st, int len)
    {
        if (len > 0 &&
            st.Length > len) return st.Substring(0, len);
        else return st;
    }

    /// <summary>
    /// Extension method that also removes trailing spaces left by the cut, so the result may be
    /// shorter than characterCount.
    /// </summary>
    public static string Limit(this string str, int characterCount)
    {
        if (str.Length <= characterCount)
            return str;
        return str.Substring(0, characterCount).TrimEnd(new char[] { ' ' });
    }

    /// <summary>
    /// Cuts to characterCount - 3 characters plus one ellipsis character. Example: a 13-character
    /// name with characterCount 10 becomes 7 characters plus '…'. Below 5 it uses Limit instead.
    /// </summary>
    public static string StringTrimWithElipses(this string str, int characterCount)
    {
        if (characterCount < 5) return Limit(str, characterCount);
        if (str.Length <= characterCount - 3)
            return str;
        return str.Substring(0, characterCount - 3) + '…';
    }
    #endregion
    /// <summary>
    /// Wraps by at most one turn, then clamps: -370 becomes -10 before clamping.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360) angle += 360;
        if (angle > 360) angle -= 360;

        return Mathf.Clamp(angle, min, max);
    }
}
