// Not engine API: the host's part that the Unity editor and player play for the game. The example
// and the tests use it to run frames, press keys and mouse buttons, register Resources objects
// (prefabs such as the floating text), point persistentDataPath at a folder and reset everything.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static class Host
    {
        /// <summary>Runs one frame: pending async loads, Start, FixedUpdate, Update, coroutines, invokes, LateUpdate, destroys.</summary>
        public static void Frame(float deltaTime = 1f / 60f) { Engine.Frame(deltaTime); }

        public static void Frames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++) Engine.Frame(deltaTime);
        }

        /// <summary>The key is down (and held) in the next frame only.</summary>
        public static void Press(KeyCode key)
        {
            Input.keysDown.Add(key);
            Input.keysOnce.Add(key);
        }

        /// <summary>The key is held in every frame until released.</summary>
        public static void Hold(KeyCode key, bool held)
        {
            if (held) Input.keysHeld.Add(key); else Input.keysHeld.Remove(key);
        }

        /// <summary>The mouse button goes down (and is held) in the next frame only.</summary>
        public static void Click(int button)
        {
            Input.buttonsDown.Add(button);
            Input.buttonsOnce.Add(button);
        }

        public static void HoldMouse(int button, bool held)
        {
            if (held) Input.buttonsHeld.Add(button); else Input.buttonsHeld.Remove(button);
        }

        public static void MouseAt(Vector3 position) { Input.mousePosition = position; }

        public static void Axis(string name, float value) { Input.axes[name] = value; }

        /// <summary>An object that Resources.Load returns for the path (a prefab, a clip, a texture).</summary>
        public static void Register(string path, Object asset) { Engine.resources[path] = asset; }

        /// <summary>Takes an object out of its scene: like a prefab asset it is neither updated nor found.</summary>
        public static T Asset<T>(T obj) where T : Object
        {
            GameObject go = obj is Component ? ((Component)(Object)obj).gameObject : obj as GameObject;
            if (go.scene != null) go.scene.roots.Remove(go);
            Engine.SetScene(go, null);
            return obj;
        }

        public static string PersistentDataPath
        {
            get { return Application.dataPath; }
            set { Application.dataPath = value; }
        }

        /// <summary>The scene list of the build settings, by build index.</summary>
        public static List<string> BuildScenes { get { return Engine.buildScenes; } }

        public static IEnumerable<string> LoadedScenes { get { return Engine.scenes.Select(s => s.name); } }

        public static List<string> OpenedUrls { get { return Application.openedUrls; } }

        public static bool QuitRequested { get { return Application.quitRequested; } }

        public static List<string> Errors { get { return Debug.errors; } }

        public static AudioClip LastOneShot(AudioSource source) { return source.lastOneShot; }

        public static void SetClipLength(Animator animator, float seconds) { animator.current.length = seconds; }

        public static void SetClipLength(AudioClip clip, float seconds) { clip.length = seconds; }

        /// <summary>Unloads every scene and forgets registrations, input, handlers and recorded calls.</summary>
        public static void Reset()
        {
            foreach (Engine.SceneData s in Engine.scenes.ToList()) Engine.Unload(s);
            Engine.active = null;
            Engine.loading = null;
            Engine.destroyQueue.Clear();
            Engine.pendingLoads.Clear();
            Engine.resources.Clear();
            Engine.buildScenes.Clear();
            Engine.buildScenes.AddRange(Engine.gameScenes);
            SceneManager.ClearSceneLoaded();
            Input.EndFrame();
            Input.keysHeld.Clear();
            Input.buttonsHeld.Clear();
            Input.axes.Clear();
            Application.openedUrls.Clear();
            Application.quitRequested = false;
            Debug.errors.Clear();
        }
    }
}
