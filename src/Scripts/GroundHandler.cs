/*
 * Returns a speed factor for a world position. It casts a ray straight down onto the ground layer
 * and reads the alpha of speedMap at the hit's texture coordinates, or returns 0.5 when nothing is
 * hit.
 */
using UnityEngine;

public class GroundHandler : MonoBehaviour
{
    private RaycastHit hit;
    private float offsetY = 1;
    private Ray collRay = new Ray(Vector3.zero, -Vector3.up);
    private const float NeutralSpeed = 0.5f;
    private const float RayCastDepth = 10;
    public Texture2D speedMap;

    public Texture2D groundTexture
    {
        set { gameObject.renderer.material.mainTexture = value; }
        get { return gameObject.renderer.material.mainTexture as Texture2D; }
    }

    public float GroundSpeedFactorAt(Vector3 location)
    {
        // The ray starts at height 1 and reaches 10 units down, so ground must lie between y 1 and
        // y -9.
        location.y = offsetY;
        collRay.origin = location;
        if (Physics.Raycast(collRay, out hit, RayCastDepth, Globals.GroundLayerMask)
            && (hit.collider != null))
        {
            // textureCoord is only filled for mesh colliders, and GetPixel needs speedMap to be
            // readable.
            Color sc = speedMap.GetPixel(
                (int)(hit.textureCoord.x * speedMap.width),
                (int)(hit.textureCoord.y * speedMap.height)
            );
            return sc.a;
        }
        return NeutralSpeed;
    }

}
