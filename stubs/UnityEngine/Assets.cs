// Stand-in for the engine's assets and canvas components (UnityEngine): textures sampled bilinearly, sprites,
// silent audio clips played on the game clock, the overlay canvas, canvas groups and the raycast filter hook.
using System;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        private readonly Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }
        public bool isReadable { get; private set; } = true;

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) => isReadable &= !makeNoLongerReadable;

        private Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        /// <summary>
        /// Blends the four texels around (u, v), both 0..1 across the texture, clamped at the edges.
        /// </summary>
        public Color GetPixelBilinear(float u, float v)
        {
            var x = u * width - 0.5f;
            var y = v * height - 0.5f;
            var x0 = (int)Math.Floor(x);
            var y0 = (int)Math.Floor(y);
            var fx = x - x0;
            var fy = y - y0;
            var bottom = GetPixel(x0, y0) * (1f - fx) + GetPixel(x0 + 1, y0) * fx;
            var top = GetPixel(x0, y0 + 1) * (1f - fx) + GetPixel(x0 + 1, y0 + 1) * fx;
            return bottom * (1f - fy) + top * fy;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, textureRect = rect, name = texture.name };
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>
    /// Plays its clip for the clip's length of game time; no sound is made.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;

        private bool _playing;
        private bool _paused;

        public float time { get; private set; }
        public bool isPlaying => _playing && !_paused;

        public void Play()
        {
            time = 0f;
            _playing = clip != null;
            _paused = false;
        }

        public void Stop()
        {
            time = 0f;
            _playing = false;
            _paused = false;
        }

        public void Pause() => _paused = _playing;

        public void UnPause() => _paused = false;

        private void Update()
        {
            if (!isPlaying)
            {
                return;
            }
            time += Engine.FrameTime;
            if (time >= clip.length)
            {
                time = 0f;
                _playing = loop;
            }
        }
    }

    public class Camera : Behaviour
    {
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    public class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public float scaleFactor = 1f;

        /// <summary>
        /// Told at the end of each frame, after the destroys, where the engine would lay out and draw its canvases.
        /// </summary>
        public static event WillRenderCanvases willRenderCanvases;

        internal static void Render() => willRenderCanvases?.Invoke();
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
