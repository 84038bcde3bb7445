// Stand-in for the Unity engine: not Unity, only the members that the game's scripts call, and the
// engine's own loop as Unity runs a scene (Awake on every script, then Start, then each frame Update
// and the waiting coroutines). Time is counted, not slept. Nothing is drawn and no sound plays.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    public class Object {
        public string name;

        public static implicit operator bool(Object o) {
            return !ReferenceEquals(o, null);
        }
    }

    public class GameObject : Object {
        readonly List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<RectTransform>();
            Engine.objects.Add(this);
        }

        public void SetActive(bool value) {
            activeSelf = value;
        }

        public T GetComponent<T>() where T : Component {
            return components.OfType<T>().FirstOrDefault();
        }

        // A script whose only constructor takes arguments is made without calling it, as the engine does.
        public T AddComponent<T>() where T : Component {
            T component = typeof(T).GetConstructor(Type.EmptyTypes) != null
                ? Activator.CreateInstance<T>()
                : (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal IEnumerable<MonoBehaviour> Scripts() {
            return components.OfType<MonoBehaviour>();
        }
    }

    public class Component : Object {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : Component {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component {
        public void StartCoroutine(IEnumerator routine) {
            Engine.Step(routine);
        }

        public void StartCoroutine(string methodName) {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        internal void Call(string message) {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public class Transform : Component {
        public Vector3 localPosition;
        public Quaternion rotation;
        public Vector3 position { get { return localPosition; } set { localPosition = value; } }

        // Drawing order: nothing is drawn here.
        public void SetSiblingIndex(int index) {
        }
    }

    public class RectTransform : Transform {
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
            t = Math.Clamp(t, 0f, 1f);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    // Keeps the angles it was made from; nothing here turns a picture.
    public struct Quaternion {
        public Vector3 eulerAngles;

        public static Quaternion Euler(float x, float y, float z) {
            return new Quaternion { eulerAngles = new Vector3(x, y, z) };
        }
    }

    public struct Color {
        public float r, g, b, a;
        public static readonly Color white = new Color { r = 1, g = 1, b = 1, a = 1 };
        public static readonly Color gray = new Color { r = 0.5f, g = 0.5f, b = 0.5f, a = 1 };
    }

    public static class Mathf {
        public static int RoundToInt(float f) {
            return (int)Math.Round(f);
        }
    }

    public enum KeyCode { Escape }

    public static class Input {
        static KeyCode? pressed;

        // The host presses a key; it counts as down for the next frame's Update.
        public static void Press(KeyCode key) {
            pressed = key;
        }

        public static bool GetKeyDown(KeyCode key) {
            return pressed == key;
        }

        internal static void Release() {
            pressed = null;
        }
    }

    public class WaitForSeconds {
        public readonly float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public class Sprite : Object {
    }

    public class AudioSource : Component {
        public void Play() {
            Debug.Log("sound: " + gameObject.name);
        }
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }
    }

    // The engine's loop. The host registers how each scene is built and calls Run after each input.
    public static class Engine {
        public const float FrameTime = 1f / 60f;
        public static float time;
        public static string scene, pendingScene;
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(IEnumerator routine, float wakeAt)> waiting = new List<(IEnumerator, float)>();

        // Runs frames until no coroutine waits and no scene is to be loaded; the host may look after each.
        public static void Run(Action eachFrame = null) {
            do {
                Frame();
                eachFrame?.Invoke();
            } while (waiting.Count > 0 || pendingScene != null);
        }

        static void Frame() {
            if (pendingScene != null) {
                Load();
            }
            time += FrameTime;
            foreach (GameObject o in objects.ToArray()) {
                foreach (MonoBehaviour script in o.Scripts()) {
                    if (o.activeSelf) {
                        script.Call("Update");
                    }
                }
            }
            Input.Release();
            var due = waiting.Where(w => w.wakeAt <= time).ToList();
            foreach (var w in due) {
                waiting.Remove(w);
                Step(w.routine);
            }
        }

        static void Load() {
            scene = pendingScene;
            pendingScene = null;
            objects.Clear();
            waiting.Clear();
            if (scenes.TryGetValue(scene, out Action build)) {
                build();
                List<MonoBehaviour> scripts = objects.SelectMany(o => o.Scripts()).ToList();
                scripts.ForEach(s => s.Call("Awake"));
                scripts.ForEach(s => s.Call("Start"));
            }
        }

        // Runs a routine to its next yield: null waits a frame, WaitForSeconds that long.
        internal static void Step(IEnumerator routine) {
            if (routine.MoveNext()) {
                float delay = routine.Current is WaitForSeconds w ? w.seconds : FrameTime;
                waiting.Add((routine, time + delay));
            }
        }
    }
}

namespace UnityEngine.UI {
    public class Image : Component {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Button : Component {
        public bool interactable = true;
        public readonly ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent {
            Action listeners;

            public void AddListener(Action call) {
                listeners += call;
            }

            public void Invoke() {
                listeners?.Invoke();
            }
        }
    }

    public class Text : Component {
        public string text;
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        // As in Unity, the scene is loaded at the start of the next frame.
        public static void LoadScene(string sceneName) {
            Engine.pendingScene = sceneName;
        }
    }
}
