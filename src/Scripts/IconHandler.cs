/*
 * Shows an icon texture, loaded by resource name, on a sprite and falls back to a default texture;
 * it also sets an optional title text.
 */
using UnityEngine;

public class IconHandler : MonoBehaviour
{
    public Texture defaultIcon;
    Texture _currentIcon;
    public SimpleSprite iconHolder;
    public SpriteText iconTitleHolder;
    public Vector2 iconDimensions = new Vector2(128, 128);

    public void Awake()
    {
        // The sprite size follows the default icon when one is set, and otherwise stays 128 by
        // 128.
        if (defaultIcon != null)
        {
            iconDimensions.x = defaultIcon.width;
            iconDimensions.y = defaultIcon.height;
        }
        iconHolder.pixelDimensions = iconDimensions;
    }

    /// <summary>
    /// The texture is cleared first, so a null or empty name leaves the sprite blank and returns
    /// null. A name that fails to load shows defaultIcon.
    /// </summary>
    public Texture Create(string resource)
    {
        iconHolder.gameObject.renderer.material.mainTexture = null;
        if (!string.IsNullOrEmpty(resource))
        {
            _currentIcon = Resources.Load(resource, typeof(Texture2D)) as Texture2D;
            if (_currentIcon == null) _currentIcon = defaultIcon;
            iconHolder.gameObject.renderer.material.mainTexture = currentIcon;
            return _currentIcon;
        }
        return null;
    }

    public Texture currentIcon { get { return _currentIcon; } }
    public string iconTitle
    {
        set {
            if (iconTitleHolder != null) iconTitleHolder.Text = value;
        }
    }

}
