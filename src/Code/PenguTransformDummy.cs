using UnityEngine;

/// <summary>
/// Dummy-class holding a reference to a Penguin-Prefab.
/// </summary>

public class PenguTransformDummy : MonoBehaviour {
    /// <summary>
    /// Public so Unity serializes it and shows it in the Inspector.
    /// </summary>
    public GameObject penguPrefab;

}
