// Stand-in for Unity's rendering types: plain holders (no rendering), and Texture2D with real pixels.
using System;

namespace UnityEngine
{
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public RenderingPath renderingPath;
        [NonSerialized] public RenderTexture targetTexture;
        /// <summary>
        /// Worked out once from Screen when the camera is made; Unity derives it from the screen
        /// and viewport until a value is assigned.
        /// </summary>
        public float aspect = (float)Screen.width / Screen.height;
        public static Camera main
        {
            get
            {
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                    if (((Camera)o).tag == "MainCamera" && ((Camera)o).enabled) return (Camera)o;
                return null;
            }
        }
        /// <summary>Orthographic: the screen centre is the camera's position.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // Rotation and perspective are ignored, unlike Unity, so every camera maps as an
            // unrotated orthographic one; with orthographicSize 5 on a 600-pixel-high screen, one
            // pixel is 10/600 world units.
            float unit = orthographicSize * 2 / Screen.height;
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * unit, c.y + (p.y - Screen.height / 2f) * unit, p.z + c.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingLayerID;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public Material material;
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
    public class MeshRenderer : Renderer { }
    public class LineRenderer : Renderer
    {
        /// <summary>
        /// Stores nothing, unlike Unity's LineRenderer, which keeps the point.
        /// </summary>
        public void SetPosition(int index, Vector3 position) { }
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public int sortingLayerID;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public static void ForceUpdateCanvases() { }
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
        public bool interactable = true;
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Stores nothing, unlike Unity's Animator, which sets the parameter.
        /// </summary>
        public void SetBool(string name, bool value) { }
    }
    public struct AnimatorStateInfo { }
    public abstract class StateMachineBehaviour
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public class Material : Object { }
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
    }
    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }
        /// <summary>
        /// The format and mipmap arguments are ignored; every texture is a single level of Color
        /// values.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        /// <summary>A blank placeholder: an opaque block.</summary>
        internal static Texture2D Blank(int width, int height)
        {
            var t = new Texture2D(width, height);
            for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = Color.white;
            return t;
        }
        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates always clamp here; Unity clamps or repeats them according
            // to the texture's wrap mode.
            x = Math.Min(Math.Max(x, 0), width - 1);
            y = Math.Min(Math.Max(y, 0), height - 1);
            return pixels[y * width + x];
        }
        public void SetPixel(int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c;
        }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
        /// <summary>Blank art of the given size in pixels, pivot in the centre, 100 pixels a unit.</summary>
        internal static Sprite Blank(string name, int width, int height)
        {
            Texture2D t = Texture2D.Blank(width, height);
            t.name = name;
            Sprite s = Create(t, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 100);
            s.name = name;
            return s;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        protected readonly System.Collections.Generic.List<Delegate> calls = new System.Collections.Generic.List<Delegate>();
        public void RemoveAllListeners() { calls.Clear(); }
    }
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
    }
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { calls.Add(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in calls.ToArray()) a(arg0, arg1); }
    }
}
