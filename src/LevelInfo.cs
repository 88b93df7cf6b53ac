using UnityEngine;

/// <summary>
/// General attributes of a level as read from its XML-file by PenguXLevel
/// </summary>
public struct LevelInfo
{
    public string levelName;
    public float levelTimeout;
    public int minimalRescued;
    public string sceneName;
    public string externalIconName;
    public string externalGroundTextureName;
    public string externalSpeedMapName;
    public Vector2 groundDimensions;
}
