// Stand-in for UnityEngine and UnityEngine.UI: only the members the plug-in and the example call.
// EngineLoop plays the engine's frame loop, which the real engine runs itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public override string ToString() => $"({x:0.0}, {y:0.0})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
        public static float Distance(Vector3 a, Vector3 b) =>
            (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float yMin => y;
        public float yMax => y + height;
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Round(float f) => (float)Math.Round(f);
    }

    public static class Time
    {
        public static float deltaTime, time, timeScale = 1f;
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
        /// <summary>
        /// This is always the full screen here, while Unity's safe area leaves out notches and
        /// cut-outs on devices that have them.
        /// </summary>
        public static Rect safeArea => new Rect(0f, 0f, width, height);
    }

    /// <summary>The engine's frame loop: each Step is one frame.</summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            PhotonNetwork.Time += deltaTime;
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (!behaviour.enabled) continue;
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
                behaviour.Call("Update");
            }
        }

        /// <summary>Unloads the scene: every live object is gone.</summary>
        public static void Reset()
        {
            // Objects only leave the list: no OnDestroy runs, as Unity would call, and objects
            // passed to DontDestroyOnLoad go too, where Unity keeps them.
            Scene.Clear();
        }
    }

    public class Object
    {
        public string name;

        /// <summary>The stand-in has no scenes to unload.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineLoop.Scene.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            EngineLoop.Scene.Add(this);
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        /// <summary>
        /// Only the flag changes here, while Unity also runs OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            Attach(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            // The name is copied once here, while in Unity a component's name is its GameObject's,
            // so renaming either renames both.
            component.name = name;
            components.Add(component);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeSelf) return new Component[0];
            return gameObject.components.Where(type.IsInstanceOfType)
                .Concat(transform.children.SelectMany(c => c.GetComponentsInChildren(type, includeInactive)))
                .ToArray();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// worldPositionStays is ignored here, while Unity with true adjusts the local position,
        /// rotation and scale to keep the world ones.
        /// </summary>
        public void SetParent(Transform value, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = value;
            value?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition, sizeDelta, anchorMin, anchorMax, pivot;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, null);
        }
    }

    public class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        public bool wholeNumbers;
    }
}
