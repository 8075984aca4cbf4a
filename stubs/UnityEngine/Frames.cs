// Stand-in for the Unity engine, written for this project: the host's frame loop, time, keys, scenes and files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Frames
    {
        internal static readonly List<GameObject> Objects = new();
        internal static readonly Dictionary<string, GameObject> Prefabs = new();
        internal static int? PendingScene;
        private static readonly Dictionary<int, Action> _scenes = new();
        private static readonly List<(GameObject Owner, float Due, Action Run)> _timers = new();
        private static HashSet<KeyCode> _keys = new();
        private static int _frame;

        public static void AddScene(int buildIndex, Action build)
        {
            _scenes[buildIndex] = build;
        }

        public static void AddPrefab(string path, GameObject prefab)
        {
            Objects.RemoveAll(o => o == prefab || o.transform.parent?.gameObject == prefab);
            Prefabs[path] = prefab;
        }

        public static void Hold(params KeyCode[] keys)
        {
            _keys = new HashSet<KeyCode>(keys);
        }

        /// <summary>
        /// Each step runs FixedUpdate, physics and Update exactly once with a fixed 0.02 s. In
        /// Unity, frame time varies and fixed steps may run zero or several times per frame.
        /// </summary>
        public static void Step()
        {
            Time.time = ++_frame * Time.deltaTime;
            Input.Previous = Input.Held;
            Input.Held = _keys;
            if (PendingScene is int buildIndex)
            {
                Load(buildIndex);
            }
            foreach (var behaviour in Behaviours().Where(b => !b._started))
            {
                behaviour._started = true;
                behaviour.Call("Start");
            }
            Each("FixedUpdate");
            Physics2D.Step();
            Each("Update");
            for (int i = 0; i < _timers.Count; i++)
            {
                var (owner, due, run) = _timers[i];
                if (owner._destroyed || due <= Time.time + 0.0001f)
                {
                    _timers.RemoveAt(i--);
                    if (!owner._destroyed)
                    {
                        run();
                    }
                }
            }
            foreach (var animator in Object.FindObjectsOfType<Animator>().Where(a => a.enabled))
            {
                animator.Play();
            }
            Each("LateUpdate");
            Objects.RemoveAll(o => o._destroyed);
        }

        internal static void Later(GameObject owner, float delay, Action run)
        {
            _timers.Add((owner, Time.time + delay, run));
        }

        private static void Load(int buildIndex)
        {
            PendingScene = null;
            foreach (var gameObject in Objects)
            {
                gameObject._destroyed = true;
            }
            Objects.Clear();
            _timers.Clear();
            Physics2D._touching.Clear();
            _scenes[buildIndex]();
            foreach (var gameObject in Objects.ToArray())
            {
                gameObject.Wake();
            }
        }

        private static MonoBehaviour[] Behaviours()
        {
            return Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToArray();
        }

        private static void Each(string message)
        {
            foreach (var behaviour in Behaviours().Where(b => b._started))
            {
                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.Call(message);
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime => 0.02f;

        public static float fixedDeltaTime => 0.02f;

        public static float time { get; internal set; }
    }

    public static class Input
    {
        internal static HashSet<KeyCode> Held = new();
        internal static HashSet<KeyCode> Previous = new();

        public static bool GetKeyDown(KeyCode key)
        {
            return Held.Contains(key) && !Previous.Contains(key);
        }

        /// <summary>
        /// Any button name other than Jump reads Left Ctrl here, while Unity looks the name up in
        /// the Input Manager.
        /// </summary>
        public static bool GetButtonDown(string buttonName)
        {
            return GetKeyDown(buttonName == "Jump" ? KeyCode.Space : KeyCode.LeftControl);
        }

        public static float GetAxisRaw(string axisName)
        {
            return axisName == "Horizontal"
                ? Axis(KeyCode.LeftArrow, KeyCode.A, KeyCode.RightArrow, KeyCode.D)
                : Axis(KeyCode.DownArrow, KeyCode.S, KeyCode.UpArrow, KeyCode.W);
        }

        /// <summary>
        /// This returns the raw value, without the smoothing that Unity's GetAxis applies.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return GetAxisRaw(axisName);
        }

        private static float Axis(KeyCode negative, KeyCode negativeAlternative, KeyCode positive, KeyCode positiveAlternative)
        {
            return (Held.Contains(positive) || Held.Contains(positiveAlternative) ? 1 : 0)
                - (Held.Contains(negative) || Held.Contains(negativeAlternative) ? 1 : 0);
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path)
        {
            // A path that was never registered throws KeyNotFoundException here, where Unity
            // returns null.
            return Frames.Prefabs[path].GetComponent<T>();
        }
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public static event Action quitting;

        /// <summary>
        /// This only raises quitting, whereas Unity also ends the player.
        /// </summary>
        public static void Quit()
        {
            quitting?.Invoke();
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// This takes the first enabled camera, whereas Unity picks one tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions _options = new() { IncludeFields = true };

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), _options);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, _options);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex)
        {
            Frames.PendingScene = sceneBuildIndex;
        }
    }
}
