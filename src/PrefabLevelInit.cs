/*
 * Prepares a loaded level prefab for play on Awake: it overrides the ambient light, removes child
 * cameras and lights, and hides invisible-collider objects by destroying their mesh components.
 */
using UnityEngine;

public class PrefabLevelInit : MonoBehaviour {

    public bool debugLevel = false ;
    public bool debugColliders = false;


    void Awake()
    {
        debugLevel = false;
        RenderSettings.ambientLight = Globals.AmbientOverride;
        
		// Disable any cameras ....
        Camera[] allcams = GetComponentsInChildren<Camera>();
        foreach (Camera cam in allcams)
        {
            // Deactivating first hides the object at once, since Destroy only takes effect at the
            // end of the frame.
            cam.gameObject.active = false;
			Destroy(cam.gameObject);
        }

        if(debugLevel == false)
        {
            Light[] alllights = GetComponentsInChildren<Light>();
            foreach (Light l in alllights)
            {
                l.gameObject.active = false;
                Destroy(l.gameObject);

            }
        }

        if (debugColliders == false)
        {
            GameObject[] colliders = GameObject.FindGameObjectsWithTag(Globals.InvisibleCollidersLayerTag);
            foreach (GameObject go in colliders)
            {
                Destroy(go.GetComponent<MeshFilter>());
                Destroy(go.GetComponent<MeshRenderer>());
            }
        }
	}


}
