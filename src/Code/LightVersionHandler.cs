using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Attach to any GameObject that needs to be removed when 
/// building a lightversion. This is a basic bahvior to tag an
/// object with, it does not actually remove the object from the game.
/// This has to be handled by the scene-management, which can look up
/// the LightVersionHandler members present in each scene.
/// Additional methods and variables can control UV-Animation and interaction
/// with labels to display the "Get Full Version"-Message
/// </summary>
public class LightVersionHandler : MonoBehaviour {
   	
	//setting this to false causes this tagged mesh:
	//a. to not be disabled at all
	//b. to start animating textures/visibility
	public bool disableInFullVersion = true;

    /// <summary>
    /// 0 or less never starts the UV coroutine.
    /// </summary>
    public float uvAnimIntervall = 0.0f;

	public SpriteText bannerSpriteText = null; //we can read+set the banner label at runtime
	
	private Material materialToAnimate = null;
	
	//the full version banner uses a "continues"-UV scroll, others are blinking so need a constant
	private Vector2 uvOffset = new Vector2(0, 0.5f);
	
    // Use this for initialization
    private void Awake () {
    	//if there's a banner this is the full version advertizing
   		if( bannerSpriteText != null ) {
      		bannerSpriteText.Text = Locale.LiteVersionBannerText;
   		}
   		
		//start the uv-animatin if set
		if (uvAnimIntervall > 0.0f) {
			Renderer r = this.GetComponent<Renderer>();
			if (r != null) {
				// Renderer.material gives this renderer its own material instance, so changing the
				// offset does not affect other objects sharing the material.
				materialToAnimate = r.material;
                if(materialToAnimate != null) {
						StartCoroutine(UVAnimate());
					}
				}
			}

        Animation[] anims = GetComponentsInChildren<Animation>();
        // reset/play all animation clips in here (needed to work around weird Unity bug)
        foreach (Animation anim in anims) {
            // Stopping and then playing restarts every child Animation from its beginning on
            // Awake.
            anim.Stop();
            anim.Play();
        }
    }

    /// <summary>
    /// Coroutine
    /// </summary>
	private IEnumerator UVAnimate() {
		//start one time
		bool flip = true;
       	// Runs until the component is disabled or destroyed. The first wait comes before any
       	// change, then the offset alternates between zero and uvOffset. With an interval of 0.5 s,
       	// one full blink cycle takes 1 s.
       	while(true) {
           		yield return new WaitForSeconds(uvAnimIntervall);
           		if (flip) {
           			materialToAnimate.mainTextureOffset = Vector2.zero;
           		} else {
					materialToAnimate.mainTextureOffset = uvOffset;
           		}
           		flip = !flip;
       	}
	}
}
