// Stand-in for the Unity engine's services: scenes and the player loop, time, input, PlayerPrefs,
// application, audio, cameras, lights, terrain, textures and UI components. Plain state that the
// host sets and prints; only the members the game's scripts (and the input library) use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;

namespace UnityEngine {

    /// <summary>The engine's frame: Update on each active script, then one fixed step with FixedUpdate and the physics.</summary>
    public static class EngineLoop {
        public static IEnumerable<MonoBehaviour> Scripts() {
            return SceneManager.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<MonoBehaviour>()).Where(s => s.enabled).ToList();
        }

        /// <summary>
        /// Unity runs FixedUpdate and physics before Update, as many times per frame as real time
        /// needs. This stub runs Update first, then at most one fixed step. deltaTime is always
        /// fixedDeltaTime times timeScale, not measured time.
        /// </summary>
        public static void Frame() {
            Time.deltaTime = Time.fixedDeltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += Time.fixedDeltaTime;
            foreach (MonoBehaviour s in Scripts()) s.SendMessage("Update");
            if (Time.timeScale > 0f) {
                foreach (MonoBehaviour s in Scripts()) s.SendMessage("FixedUpdate");
                foreach (Rigidbody r in SceneManager.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Rigidbody>()).ToList()) r.Step(Time.deltaTime);
            }
            Input.EndFrame();
            SceneManager.LoadPending();
        }
    }

    public static class Time {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// In Unity this is wall-clock time since startup. Here it equals unscaledTime, which grows
        /// by fixedDeltaTime each Frame.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Unity counts rendered frames, but here the count is derived from unscaledTime. After 1 s
        /// at 0.02 this gives 50, but the same 1 s reads 100 once fixedDeltaTime is set to 0.01.
        /// </summary>
        public static int frameCount { get { return (int)Math.Round(unscaledTime / fixedDeltaTime); } }
    }

    public enum KeyCode { None, Escape, Space, W, S, A, D, F12, Plus, Minus, Equals, KeypadPlus, KeypadMinus }

    public class Gyroscope {
        public bool enabled { get; set; }
        public Vector3 rotationRateUnbiased { get; set; }
    }

    /// <summary>Keys, mouse, axes of Unity's Input Manager and the gyro hold what the host sets.</summary>
    public static class Input {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static bool mouseDown;
        public static Vector3 mousePosition { get; set; }
        public static Gyroscope gyro { get; } = new Gyroscope();

        /// <summary>
        /// An axis name that was never set gives 0 here. Unity throws an ArgumentException for an
        /// axis not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0f; }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        /// <summary>
        /// Only "escape" is recognized, and every other key name gives false in this stub. Unity
        /// accepts any key name.
        /// </summary>
        public static bool GetKeyDown(string name) { return name == "escape" && down.Contains(KeyCode.Escape); }
        /// <summary>
        /// Only button 0 is ever down here, while Unity also reports the other mouse buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }

        public static void SetAxis(string name, float value) { axes[name] = value; }
        /// <summary>Holds or releases a key; a key pressed is down for the next frame.</summary>
        public static void SetKey(KeyCode key, bool pressed) {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed) held.Remove(key);
        }
        public static void ClickMouse() { mouseDown = true; }
        internal static void EndFrame() { down.Clear(); mouseDown = false; }
    }

    /// <summary>Key/value store in one file (PLAYERPREFS_FILE), loaded on first use, written on Save() and Application.Quit().</summary>
    public static class PlayerPrefs {
        static Dictionary<string, int> values;

        public static string path {
            get {
                return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "fpv-drone", "playerprefs.txt");
            }
        }

        static Dictionary<string, int> Values {
            get {
                if (values == null) {
                    values = new Dictionary<string, int>();
                    if (File.Exists(path)) {
                        foreach (string line in File.ReadAllLines(path)) {
                            int eq = line.LastIndexOf('=');
                            if (eq > 0) values[line.Substring(0, eq)] = int.Parse(line.Substring(eq + 1), CultureInfo.InvariantCulture);
                        }
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue) { int v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); }
        public static void Save() {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, Values.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value.ToString(CultureInfo.InvariantCulture)));
        }
        public static IEnumerable<KeyValuePair<string, int>> All() { return Values.OrderBy(p => p.Key, StringComparer.Ordinal); }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public static class Application {
        public static bool isQuitting { get; private set; }
        public static readonly List<string> openedURLs = new List<string>();
        /// <summary>From the OS; the stand-in setting UNITY_PLATFORM (e.g. OSXPlayer) changes it.</summary>
        public static RuntimePlatform platform {
            get {
                string s = Environment.GetEnvironmentVariable("UNITY_PLATFORM");
                if (!string.IsNullOrEmpty(s)) return (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), s);
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }
        public static bool isPlaying { get { return true; } }
        public static bool runInBackground { get; set; }
        public static void Quit() { PlayerPrefs.Save(); isQuitting = true; }
        public static void OpenURL(string url) { openedURLs.Add(url); }
    }

    public static class Cursor { public static bool visible { get; set; } = true; }

    public static class Screen {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 800;
        /// <summary>
        /// The fullscreen argument is ignored in this stub.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public static class QualitySettings {
        static int level = 5;
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
    }

    public static class Debug {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.Error.WriteLine(e); }
    }

    public static class AudioListener { public static float volume { get; set; } = 1f; }

    public class AudioSource : Behaviour {
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public int playCount { get; private set; }
        public void Play() { playCount++; }
        /// <summary>
        /// The delay is ignored. Unity starts the clip after delay seconds, but this stub only
        /// counts the call, as Play does.
        /// </summary>
        public void PlayDelayed(float delay) { playCount++; }
    }

    public class Camera : Behaviour { public float fieldOfView { get; set; } = 60f; }

    public class Light : Behaviour { public float intensity { get; set; } = 1f; }

    public class TerrainData { public Vector3 size { get; set; } }

    public class Terrain : Behaviour { public TerrainData terrainData { get; set; } = new TerrainData(); }

    public class Texture : Object { }

    public class Texture2D : Texture {
        public readonly int width, height;
        readonly Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color GetPixel(int x, int y) { return pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)]; }
        /// <summary>
        /// Empty here, whereas Unity uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
        internal void CopyFrom(Texture2D src) { Array.Copy(src.pixels, pixels, pixels.Length); }
    }

    public static class Graphics {
        public static void CopyTexture(Texture src, Texture dst) { ((Texture2D)dst).CopyFrom((Texture2D)src); }
    }

    public class Material { public Texture mainTexture { get; set; } }

    public class Renderer : Component { public Material material { get; set; } = new Material(); }

    public class Sprite : Object { }

    public class CanvasGroup : Behaviour { public float alpha { get; set; } = 1f; }
}

namespace UnityEngine.UI {
    public class Text : Behaviour {
        public string text { get; set; } = "";
        public Color color { get; set; }
    }

    public class Image : Behaviour {
        public Sprite sprite { get; set; }
        public Color color { get; set; }
    }

    public class Button : Behaviour { public bool interactable { get; set; } = true; }

    public class Slider : Behaviour { public float value { get; set; } }
}

namespace UnityEngine.SceneManagement {
    public struct Scene { public int buildIndex { get; internal set; } }

    /// <summary>LoadScene takes effect at the end of the frame: the scene is cleared, the host's set-up for that build index runs, then every Awake, then every Start.</summary>
    public static class SceneManager {
        public static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<string> namesHeld = new HashSet<string>();
        static int active = -1;
        static int? pending;
        /// <summary>The host's set-up of a scene by build index.</summary>
        public static Action<int> sceneSetup;

        public static Scene GetActiveScene() { return new Scene { buildIndex = active }; }
        public static void LoadScene(int buildIndex) { pending = buildIndex; }

        public static bool LoadPending() {
            if (pending == null) return false;
            active = pending.Value;
            pending = null;
            objects.Clear();
            namesHeld.Clear();
            sceneSetup(active);
            foreach (MonoBehaviour s in EngineLoop.Scripts()) s.SendMessage("Awake");
            foreach (MonoBehaviour s in EngineLoop.Scripts()) s.SendMessage("Start");
            return true;
        }

        /// <summary>For the host's set-up: a name the scene does not hold, so Find returns null for it.</summary>
        public static void Absent(string name) { namesHeld.Add(name); }

        internal static void Register(GameObject o) { objects.Add(o); }
        internal static void NameUsed(string name) { namesHeld.Add(name); }
        internal static bool NameHeld(string name) { return namesHeld.Contains(name); }
    }
}
