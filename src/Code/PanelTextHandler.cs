using System;
using UnityEngine;

/// <summary>
/// This class is needed for setting Text on panels that appear in 
/// different scenes. It can use TextMeshes or SpriteTexts for the actual
/// texts. Later might be a good place to also implement an error recovery strategy
/// in case I forget to assign a TextMesh/SpriteText-reference in the inspector
/// </summary>
public class PanelTextHandler : MonoBehaviour {
	
   public TextMesh bodyTextMesh = null;
   public TextMesh headerTextMesh = null;
   
   /// <summary>
   /// Selects which pair of fields the accessors use; the other pair is never touched.
   /// </summary>
   public bool useSpriteText = false;
   public SpriteText bodySpriteText = null;
   public SpriteText headerSpriteText = null;
   
   public string bodyText {
   	get {
   		if (useSpriteText) {
   			return bodySpriteText.Text;
   		} else {
   			return bodyTextMesh.text;
   		}
   	}
   	set {
   		if (useSpriteText) {
   			bodySpriteText.Text = value;
   		} else {
   			bodyTextMesh.text = value;
   		}
   	}
   }
   
   public string headerText {
   	get {
   		if (useSpriteText) {
   			return headerSpriteText.Text;
   		} else {
   			return headerTextMesh.text;
   		}
   	}
   	set {
   		if (useSpriteText) {
   			headerSpriteText.Text = value;
   		} else {
   			headerTextMesh.text = value;
   		}
   	}
   }
   
   /// <summary>
   /// Fails at scene start instead of at the first text access. Only the selected pair is checked.
   /// </summary>
   private void Awake() {
   	if (useSpriteText) {
   		if (bodySpriteText == null || headerSpriteText == null) {
   			throw new Exception("PanelTextHandler on " + gameObject.name + ": SpriteText-Components not set !!!");
   		}
   	} else {
   		if (bodyTextMesh == null || headerTextMesh == null) {
   			throw new Exception("PanelTextHandler on " + gameObject.name + ": Textmesh-Components not set !!!");
   		}
   	}
   }

}
