/*
 * Lets UI clicks pass through the see-through parts of an Image. As a canvas raycast filter, it
 * maps each hit to a pixel of the sprite's texture and accepts the hit only where that pixel's
 * alpha is above 0.1. Start only checks that the texture exists and can be read, and logs an error
 * if not.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaButtonClickMask : MonoBehaviour, ICanvasRaycastFilter
{
    protected Image _image;

    public void Start()
    {
        _image = GetComponent<Image>();
        Texture2D tex = _image.sprite.texture;
        bool error = false;
        if (tex != null)
        {
            try
            {
                // Reading the pixels throws a UnityException when the texture is not readable, so
                // this call only serves as a check and its result is discarded.
                tex.GetPixels32();
            }
            catch (UnityException ex)
            {
                Debug.LogError(ex.Message);
                error = true;
            }
        }
        else error = true;

        if (error) Debug.LogError("This script need an Image with a readbale Texture2D to work.");
    }

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        Vector2 point;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_image.rectTransform, sp, eventCamera, out point);
        Vector2 size = _image.rectTransform.rect.size;
        // Turns the local point into a 0..1 position in the rect. For example, with pivot 0.5 and
        // x -50 in a 100-wide rect, 0.5 + -0.5 gives 0, the left edge.
        Vector2 w = new Vector2(_image.rectTransform.pivot.x + point.x / size.x, _image.rectTransform.pivot.y + point.y / size.y);
        Vector2 v = new Vector2(_image.sprite.rect.x + w.x * _image.sprite.rect.width, _image.sprite.rect.y + w.y * _image.sprite.rect.height);
        v.x /= _image.sprite.texture.width;
        v.y /= _image.sprite.texture.height;

        float alpha = _image.sprite.texture.GetPixelBilinear(v.x, v.y).a;

        return alpha > 0.1f;
    }
}
