using UnityEngine;

/// <summary>
/// Makes multiline-display of SpriteText possible. all the members
/// have to be assigned in the inspector. Other classes only can change the
/// Text displayed, not the position, orientation or any other decorations
/// </summary>
public class MultiSpriteTextHandler : MonoBehaviour {
	
	public SpriteText[] spriteTexts = null;

   /// <summary>
   /// Missing entries or indices past the end read as null, and writes to them are ignored.
   /// </summary>
   public string this[int index] {
      get {
			if (index < spriteTexts.Length && spriteTexts[index] != null)
         		return spriteTexts[index].Text;
			else
				return null;
      }
      set {
			if (index < spriteTexts.Length && spriteTexts[index] != null)
         		spriteTexts[index].Text = value;
      }
   }
} //MultiSpriteTextHandler
