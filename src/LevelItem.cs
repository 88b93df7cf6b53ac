using UnityEngine;

/// <summary>
/// One item (penguin, trigger, blocker, beautifier) of a level as read from its XML-file by PenguXLevel
/// </summary>
public struct LevelItem
{
    public string prefabName;
    public int type;
    public Vector3 pos;
    public Vector3 rot;
    public Vector3 scale;
}
