// Stand-in for Unity's small engine services: Debug (to stderr), Time, Screen, Display, Input/KeyCode,
// the inspector/serialization attributes, and the plain asset/render/audio objects that keep what is set
// on them (Material, Shader, Texture2D, Sprite, Renderer, AudioClip, AudioSource, CanvasGroup, Canvas).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Messages go to standard error as one line with a level prefix, unlike Unity, which sends
    /// them to its Console and player log with a log type and a stack trace.
    /// </summary>
    public static class Debug
    {
        private static readonly object _lock = new object();
        private static void Write(string level, object message)
        {
            lock (_lock) Console.Error.WriteLine(level + (message == null ? "Null" : message.ToString()));
        }
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
    }

    public static class Time
    {
        /// <summary>
        /// The cap on one frame's delta is fixed here, whereas Unity lets Time.maximumDeltaTime be
        /// set; its default there is the same third of a second.
        /// </summary>
        private const float MaximumDeltaTime = 0.3333333f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float realDelta)
        {
            float dt = Math.Min(realDelta, MaximumDeltaTime);
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void ResetClock()
        {
            time = 0f; deltaTime = 0f; unscaledTime = 0f; unscaledDeltaTime = 0f; frameCount = 0; timeScale = 1f;
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen, Windowed }
    public enum ScreenOrientation { LandscapeLeft }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() { return width + " x " + height; }
    }

    /// <summary>A 1920x1080 landscape window; SetResolution/fullScreen keep what is set.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static ScreenOrientation orientation => ScreenOrientation.LandscapeLeft;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        /// <summary>
        /// Width, height and mode change at once here, while Unity applies a resolution switch only
        /// after the current frame has finished.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w; height = h; fullScreenMode = mode;
            fullScreen = mode != FullScreenMode.Windowed;
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        /// <summary>
        /// Fixed at 1920x1080 here, where Unity reports the native resolution of the monitor the
        /// display is on.
        /// </summary>
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public enum KeyCode { F11 = 292 }

    public static class Input
    {
        /// <summary>The host's key of that name: KeyCode.F11 is "f11".</summary>
        public static bool GetKeyDown(KeyCode key) { return EngineHost.IsKeyDown(key.ToString()); }
    }

    // ---- attributes (inspector and serialization) ----
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeReference : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public enum RuntimeInitializeLoadType { SubsystemRegistration = 4 }

    /// <summary>The project's initializers are all SubsystemRegistration: they run before the first scene loads.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    // ---- plain render/asset objects ----
    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ", " + w + ")"; }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        /// <summary>Every shader name is found.</summary>
        public static Shader Find(string name)
        {
            lock (_shaders)
            {
                // A name that matches no shader still gets a new, named Shader here, where Unity's
                // Shader.Find returns null.
                if (!_shaders.TryGetValue(name, out Shader s) || !s) _shaders[name] = s = new Shader { name = name };
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (_ids)
            {
                if (!_ids.TryGetValue(name, out int id)) { id = _ids.Count + 1; _ids[name] = id; _names[id] = name; }
                return id;
            }
        }

        internal static string NameOf(int id) { lock (_ids) return _names.TryGetValue(id, out string n) ? n : "#" + id; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source._floats) _floats[kv.Key] = kv.Value;
            foreach (var kv in source._colors) _colors[kv.Key] = kv.Value;
            foreach (var kv in source._textures) _textures[kv.Key] = kv.Value;
        }

        public void SetFloat(string n, float v) { _floats[n] = v; }
        public void SetFloat(int id, float v) { SetFloat(Shader.NameOf(id), v); }
        public float GetFloat(string n) { return _floats.TryGetValue(n, out float v) ? v : 0f; }
        public void SetColor(string n, Color v) { _colors[n] = v; }
        public void SetColor(int id, Color v) { SetColor(Shader.NameOf(id), v); }
        public Color GetColor(string n) { return _colors.TryGetValue(n, out Color v) ? v : Color.white; }
        /// <summary>
        /// SetVector, SetTextureOffset and SetTextureScale drop their values here, where Unity
        /// stores them on the material.
        /// </summary>
        public void SetVector(int id, Vector4 v) { }
        public void SetTexture(string n, Texture v) { _textures[n] = v; }
        public void SetTexture(int id, Texture v) { SetTexture(Shader.NameOf(id), v); }
        public Texture GetTexture(string n) { return _textures.TryGetValue(n, out Texture v) ? v : null; }
        public void SetTextureOffset(int id, Vector2 v) { }
        public void SetTextureScale(int id, Vector2 v) { }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Bilinear }
    public enum TextureWrapMode { Clamp }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        /// <summary>
        /// SetPixel and Apply do nothing here, so the texture keeps no pixels, unlike Unity, which
        /// writes them and uploads them.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    /// <summary>A sprite is a named rect of a texture; missing art is a blank named Sprite.</summary>
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
        }

        /// <summary>Host: a blank named sprite standing for art that is not here.</summary>
        public static Sprite Blank(string name) { return new Sprite { name = name, rect = new Rect(0f, 0f, 64f, 64f) }; }
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];
        public Material sharedMaterial { get { return _materials.Length > 0 ? _materials[0] : null; } set { _materials = new[] { value }; } }
        public Material[] sharedMaterials => (Material[])_materials.Clone();
        /// <summary>
        /// The getter returns the same Material objects in a new array, where Unity gives this
        /// renderer its own instantiated copies of the materials.
        /// </summary>
        public Material[] materials { get { return (Material[])_materials.Clone(); } set { _materials = (Material[])value.Clone(); } }
    }

    public class MeshRenderer : Renderer { }

    public sealed class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        /// <summary>Host: a named clip standing for audio that is not here.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    /// <summary>Keeps clip/loop/volume; isPlaying while a clip plays (loops forever, otherwise for its length).</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        [NonSerialized] private float _playingUntil = -1f;
        [NonSerialized] private bool _playing;
        /// <summary>Clips started by PlayOneShot, in order (for the host/tests).</summary>
        [NonSerialized] public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public bool isPlaying => _playing && (loop || Time.time < _playingUntil);
        public void Play()
        {
            if (clip == null) return;
            _playing = true;
            _playingUntil = Time.time + clip.length;
            EngineHost.PlaySound(clip);
        }
        public void Stop() { _playing = false; }
        public void PlayOneShot(AudioClip c) { if (c != null) { oneShots.Add(c); EngineHost.PlaySound(c); } }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    /// <summary>Draws a UI element in Unity; here it only marks one.</summary>
    public sealed class CanvasRenderer : Component
    {
    }

    /// <summary>A root object with a Canvas covers the screen (its RectTransform rect is the screen).</summary>
    public sealed class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
