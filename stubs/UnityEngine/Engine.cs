// Stand-in for the rest of the Unity engine that the scripts call: time, screen, input, logging,
// prefs, resources, JSON, cameras, rendering state, textures, terrain and the inspector attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Time.time advances by a fixed sixtieth of a second per Host frame, whatever the real
        /// clock does, whereas Unity's follows real time scaled by timeScale.
        /// </summary>
        public static float time => (float)Host.now;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;

        /// <summary>
        /// The new size takes effect at once here, whereas in Unity Screen.width and Screen.height
        /// change only after the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) => (Screen.width, Screen.height) = (width, height);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static int targetFrameRate = -1;

        internal static void Log(object message, LogType type)
        {
            Console.WriteLine((type == LogType.Log ? "[log] " : "[error] ") + message);
            // The stack trace is always passed as an empty string, whereas Unity passes a trace.
            logMessageReceived?.Invoke(message?.ToString(), "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message, LogType.Log);
        public static void LogError(object message) => Application.Log(message, LogType.Error);
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        /// <summary>
        /// This is backed by System.Random, so a seed gives different numbers than the same seed
        /// gives in Unity.
        /// </summary>
        public static void InitState(int seed) => random = new System.Random(seed);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static int Range(int min, int max) => max > min ? random.Next(min, max) : min;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory in Host.prefs and are cleared by Host.Reset, whereas Unity
        /// stores them on disk across runs.
        /// </summary>
        public static string GetString(string key, string defaultValue = "") => Host.prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Host.prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetString(string key, string value) => Host.prefs[key] = value;
        public static void SetInt(string key, int value) => Host.prefs[key] = value;
        public static void DeleteAll() => Host.prefs.Clear();
    }

    public enum KeyCode { B, E, J, M, O, Q, R, T, U, F12, RightShift, LeftShift, RightControl, LeftControl, RightAlt }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Host.keysHeld.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Host.keyUp == key;
    }

    public static class Physics
    {
        public static int defaultSolverIterations = 6;
    }

    public static class QualitySettings
    {
        public static int globalTextureMipmapLimit;
        public static float lodBias = 1f;
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    public static class Resources
    {
        public static Object[] LoadAll(string path, Type systemTypeInstance) =>
            Host.resources.Where(r => r.Key.StartsWith(path + "/") && systemTypeInstance.IsInstanceOfType(r.Value)).Select(r => r.Value).ToArray();

        public static Object Load(string path) => Host.resources.TryGetValue(path, out var o) ? o : null;
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Public fields by name; bad JSON throws ArgumentException.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            try
            {
                // Unlike Unity's JsonUtility, System.Text.Json also fills public properties and
                // skips private [SerializeField] fields.
                return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class AsyncOperation : YieldInstruction, IDone
    {
        internal Func<bool> done = () => true;
        public bool isDone => done();
        bool IDone.Done => isDone;
    }

    public class ScriptableObject : Object { }

    public class PropertyAttribute : Attribute { }

    public sealed class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute(float height) { }
    }

    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    public sealed class ExecuteInEditMode : Attribute { }
    public sealed class ExecuteAlways : Attribute { }

    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    public class Camera : Behaviour
    {
        float[] _layerCullDistances = new float[32];
        public RenderTexture targetTexture;
        public Matrix4x4 projectionMatrix = Matrix4x4.Perspective(60f, 16f / 9f, 0.3f, 1000f);
        public bool layerCullSpherical;

        /// <summary>
        /// Copied in and out, as in Unity: edits to an array apply only when it is assigned.
        /// </summary>
        public float[] layerCullDistances
        {
            get => (float[])_layerCullDistances.Clone();
            set => _layerCullDistances = (float[])value.Clone();
        }
    }

    public static class GL
    {
        public static bool invertCulling;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }

    public class Renderer : Component
    {
        public Bounds localBounds;

        /// <summary>
        /// The world axis-aligned box around the local box's corners.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var (min, max) = (localBounds.min, localBounds.max);
                var box = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    box.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
                return box;
            }
        }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) => (this.width, this.height) = (width, height);
    }

    public sealed class Texture2D : Texture
    {
        readonly Color[] pixels;
        bool readable = true;

        public Texture2D(int width, int height)
        {
            (this.width, this.height) = (width, height);
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => Readable()[y * width + x] = color;

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            // updateMipmaps is ignored, so no mipmaps are made.
            if (makeNoLongerReadable) readable = false;
        }

        Color[] Readable() => readable ? pixels : throw new UnityException($"Texture '{name}' is not readable, the texture memory can not be accessed from scripts. You can make the texture readable in the Texture Import Settings.");

        public Color32[] GetPixels32() => Readable().Select(p => (Color32)p).ToArray();

        /// <summary>
        /// Filtered between the four nearest texel centres, clamped at the edges.
        /// </summary>
        public Color GetPixelBilinear(float u, float v)
        {
            var p = Readable();
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)MathF.Floor(fx), y0 = (int)MathF.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color At(int x, int y) => p[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
            Color Mix(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
            return Mix(Mix(At(x0, y0), At(x0 + 1, y0), tx), Mix(At(x0, y0 + 1), At(x0 + 1, y0 + 1), tx), ty);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is dropped, whereas Unity keeps it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// For an overlay canvas, where world units are screen pixels.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
            localPoint = new Vector2(p.x, p.y);
            return true;
        }
    }

    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData;

        public static Terrain activeTerrain => FindObjectOfType<Terrain>();
    }

    public sealed class TerrainData : Object
    {
        float[,,] alphamaps = new float[0, 0, 0];
        public Vector3 size;

        public int alphamapWidth => alphamaps.GetLength(1);
        public int alphamapHeight => alphamaps.GetLength(0);

        /// <summary>
        /// The first call sizes the map (in Unity, the alphamap resolution and terrain layers do).
        /// </summary>
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            if (alphamaps.Length == 0) alphamaps = new float[y + map.GetLength(0), x + map.GetLength(1), map.GetLength(2)];
            for (int i = 0; i < map.GetLength(0); i++)
                for (int j = 0; j < map.GetLength(1); j++)
                    for (int k = 0; k < map.GetLength(2); k++)
                        alphamaps[y + i, x + j, k] = map[i, j, k];
        }

        /// <summary>
        /// [y, x, layer] for the cells from (x, y), width by height.
        /// </summary>
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            var result = new float[height, width, alphamaps.GetLength(2)];
            for (int i = 0; i < height; i++)
                for (int j = 0; j < width; j++)
                    for (int k = 0; k < result.GetLength(2); k++)
                        result[i, j, k] = alphamaps[y + i, x + j, k];
            return result;
        }
    }

    public sealed class GUISkin : ScriptableObject { }
    public sealed class GUILayoutOption { }

    /// <summary>
    /// Records what OnGUI draws; buttons and the text field answer the host's clicks and typing.
    /// </summary>
    public static class GUI
    {
        public static GUISkin skin;
        public static bool enabled = true, changed;

        public static void Box(Rect position, string text) => Host.Draw("[box " + text + "]");
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) => Host.Draw(text);
        public static bool Button(string text, params GUILayoutOption[] options) => Host.Button(text);
        public static bool Button(Texture image, params GUILayoutOption[] options) => Host.Button(image ? image.name : "");
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => Host.TextField(text, maxLength);
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) => Host.BeginRow();
        public static void EndHorizontal() => Host.EndRow();
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        /// <summary>
        /// This returns the position it was given. Layout options, spaces and areas here ignore
        /// their arguments, so nothing is placed or scrolled as it would be in Unity.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
    }
}
