// Stand-in for the Unity engine's runtime services and plain components: Time, Input, Screen,
// Application, PlayerPrefs (kept in a file under persistentDataPath), Resources (reads the
// Resources folder next to the assemblies), Debug, SystemInfo, settings, Camera, audio, Animator,
// ParticleSystem, CanvasGroup, CharacterController and AsyncOperation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        internal static float time;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysOnce = new HashSet<KeyCode>();
        internal static readonly HashSet<int> buttonsDown = new HashSet<int>();
        internal static readonly HashSet<int> buttonsHeld = new HashSet<int>();
        internal static readonly HashSet<int> buttonsOnce = new HashSet<int>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) { return keysHeld.Contains(key) || keysOnce.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetMouseButton(int button) { return buttonsHeld.Contains(button) || buttonsOnce.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return buttonsDown.Contains(button); }

        public static float GetAxis(string axisName)
        {
            float v;
            return axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            keysOnce.Clear();
            buttonsDown.Clear();
            buttonsOnce.Clear();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is a fixed 1920 by 1080 until SetResolution is called, whatever the real
        /// display is.
        /// </summary>
        private static Resolution current = new Resolution { width = 1920, height = 1080 };
        internal static bool fullScreen = true;
        internal static int refreshRate = 60;

        public static Resolution currentResolution { get { return current; } }
        public static int width { get { return current.width; } }
        public static int height { get { return current.height; } }

        public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            current = new Resolution { width = width, height = height };
            fullScreen = fullscreen;
            refreshRate = preferredRefreshRate;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
    }

    public static class Application
    {
        internal static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", "Game");
        internal static readonly List<string> openedUrls = new List<string>();
        internal static bool quitRequested;

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
        }

        /// <summary>
        /// The URL is only recorded for Host.OpenedUrls; nothing is opened, unlike Unity.
        /// </summary>
        public static void OpenURL(string url) { openedUrls.Add(url); }

        /// <summary>
        /// Only a flag is set for Host.QuitRequested; the program keeps running, unlike a Unity
        /// player.
        /// </summary>
        public static void Quit() { quitRequested = true; }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string loadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = new Dictionary<string, string>();
                    if (File.Exists(loadedFrom))
                        foreach (string line in File.ReadAllLines(loadedFrom))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
                        }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            string v;
            // Values are kept as text without their type, so reading a key written by SetFloat
            // with GetInt throws a FormatException, where Unity would return the default.
            return Values.TryGetValue(key, out v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string v;
            return Values.TryGetValue(key, out v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }

        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }

        private static void Set(string key, string value)
        {
            Values[key] = value;
            // Every set rewrites the whole file at once; Unity writes preferences on Save or on
            // quit.
            Save();
        }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(kv => kv.Key + "\t" + kv.Value).ToArray());
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string seed = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                using (SHA1 sha = SHA1.Create())
                    return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(seed)).Select(b => b.ToString("x2")));
            }
        }
    }

    public static class Debug
    {
        internal static readonly List<string> errors = new List<string>();

        public static void Log(object message) { Console.WriteLine(message); }

        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }

        public static void LogError(object message)
        {
            errors.Add(Convert.ToString(message));
            Console.WriteLine("Error: " + message);
        }
    }

    public class TextAsset : Object
    {
        private readonly string content;

        internal TextAsset(string name, string content)
        {
            this.name = name;
            this.content = content;
        }

        public string text { get { return content; } }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            Object registered;
            if (Engine.resources.TryGetValue(path, out registered)) return registered;
            // Unregistered paths load only .xml or .txt files as a TextAsset; any other asset type
            // that Unity could load gives null here.
            foreach (string ext in new[] { ".xml", ".txt" })
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", path + ext);
                if (File.Exists(file)) return new TextAsset(Path.GetFileName(path), File.ReadAllText(file));
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            Object loaded = Load(path);
            GameObject go = loaded as GameObject;
            if (go != null && !typeof(GameObject).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
            return loaded as T;
        }
    }

    public class Sprite : Object { }

    public class Texture : Object
    {
        public virtual int width { get; set; }
    }

    public class Texture2D : Texture { }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AnimationClip : Object
    {
        public float length { get; internal set; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Every Animator reports one clip, one second long unless Host.SetClipLength changes it,
        /// and the layer index is ignored.
        /// </summary>
        internal AnimationClip current = new AnimationClip { length = 1f };
        internal readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return new[] { new AnimatorClipInfo { clip = current } };
        }

        /// <summary>
        /// Parameters are only stored; no state changes or transitions follow, unlike Unity.
        /// </summary>
        public void SetBool(string name, bool value) { bools[name] = value; }
    }

    public class AudioSource : Behaviour
    {
        internal AudioClip lastOneShot;
        private bool playing;
        private float oneShotsEnd;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get { return playing || Time.time < oneShotsEnd; } }

        /// <summary>
        /// A clip started with Play counts as playing until Stop, however long it is; Unity stops a
        /// non-looping clip at its end.
        /// </summary>
        public void Play() { playing = true; }

        public void Stop() { playing = false; oneShotsEnd = 0f; }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            // The volume scale is ignored; only the clip and the time it ends are kept.
            if (clip == null) return;
            lastOneShot = clip;
            oneShotsEnd = Mathf.Max(oneShotsEnd, Time.time + clip.length);
        }
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// A particle system counts as playing for one second after it is created, whatever its
        /// duration or settings.
        /// </summary>
        [NonSerialized] internal float stopsAt = Time.time + 1f;

        public bool isPlaying { get { return Time.time < stopsAt; } }
    }

    public class CanvasGroup : Behaviour
    {
        private float opacity = 1f;

        public float alpha { get { return opacity; } set { opacity = Mathf.Clamp(value, 0f, 1f); } }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class CharacterController : Component
    {
        /// <summary>
        /// The object moves by the full motion with no collision, and nothing is returned, whereas
        /// Unity stops at colliders and returns collision flags.
        /// </summary>
        public void Move(Vector3 motion) { transform.position = transform.position + motion; }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
                return go == null ? null : go.GetComponent<Camera>();
            }
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // One world unit equals one pixel around the camera's position, ignoring projection,
            // rotation and the camera rect, unlike Unity.
            return new Vector3(position.x - Screen.width / 2f + transform.position.x, position.y - Screen.height / 2f + transform.position.y, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x - transform.position.x + Screen.width / 2f, position.y - transform.position.y + Screen.height / 2f, position.z);
        }
    }

    public class AsyncOperation
    {
        internal string sceneName;
        internal SceneManagement.LoadSceneMode mode;
        public bool allowSceneActivation { get; set; } = true;

        internal void Activate()
        {
            Engine.pendingLoads.Remove(this);
            Engine.Load(sceneName, mode);
        }
    }
}
