/*
 * Limits UI raycast hits on an Image to pixels whose sprite alpha reaches alphaThreshold, so
 * clicks pass through the transparent parts of the sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(Image))]
    public class ImageAlphaThreshold : MonoBehaviour, ICanvasRaycastFilter
    {
        [Range(0f, 1f)]
        public float alphaThreshold = 0.1f;

        private Image _image;

        private void Awake()
        {
            _image = GetComponent<Image>();
        }

        public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            // Any case that cannot be tested (threshold zero, no image or sprite, unreadable
            // texture, point not mappable, zero-sized rect) falls back to accepting the hit.
            if (alphaThreshold <= 0f)
            {
                return true;
            }

            if (_image == null)
            {
                _image = GetComponent<Image>();
            }

            if (_image == null || _image.sprite == null)
            {
                return true;
            }

            var sprite = _image.sprite;
            var texture = sprite.texture;

            if (texture == null || !texture.isReadable)
            {
                return true;
            }

            var rectTransform = _image.rectTransform;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, eventCamera, out var localPoint))
            {
                return true;
            }

            var rect = rectTransform.rect;
            if (rect.width == 0 || rect.height == 0)
            {
                return true;
            }

            // The local point is mapped to 0..1 across the rect, then into the sprite's region of
            // its texture: normalizedX 0.5 on a 64-wide sprite at x=128 in a 512-wide texture
            // gives u = (128+32)/512 = 0.3125.
            var normalizedX = (localPoint.x - rect.x) / rect.width;
            var normalizedY = (localPoint.y - rect.y) / rect.height;

            // Points outside the rect are rejected outright rather than sampled.
            if (normalizedX < 0f || normalizedX > 1f || normalizedY < 0f || normalizedY > 1f)
            {
                return false;
            }

            var spriteRect = sprite.textureRect;
            var u = (spriteRect.x + normalizedX * spriteRect.width) / texture.width;
            var v = (spriteRect.y + normalizedY * spriteRect.height) / texture.height;

            var pixel = texture.GetPixelBilinear(u, v);
            return pixel.a >= alphaThreshold;
        }
    }
}
