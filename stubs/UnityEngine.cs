// Stands in for the Unity engine, which is not rebuilt here. It holds only the members that the
// magazine's scripts and the example call, and does their work plainly: objects and components,
// messages, frames and coroutines, and assets read from a Resources folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Only GameObjects are torn down; other assets have nothing to free here.
        public static void Destroy(Object obj) => (obj as GameObject)?.DestroyNow();
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag; Unity also calls OnEnable or OnDisable here, which this stub never
        /// does.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component
        {
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
                Engine.Added(behaviour);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public void SendMessage(string methodName)
        {
            // A method name that no behaviour defines is silently ignored; Unity's SendMessage by
            // default logs an error when nothing receives it.
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
                Engine.Call(behaviour, methodName);
        }

        /// <summary>Finds an object by name among those shown, as the engine does.</summary>
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        internal void DestroyNow()
        {
            if (!Engine.objects.Remove(this))
                return;
            foreach (Transform child in transform)
                child.gameObject.DestroyNow();
            transform.SetParent(null);
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>())
            {
                behaviour.destroyed = true;
                Engine.Call(behaviour, "OnDestroy");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class MonoBehaviour : Component
    {
        internal bool destroyed;

        public void StartCoroutine(IEnumerator routine) => Engine.Resume(this, routine);
    }

    /// <summary>
    /// The engine's loop: Awake when a behaviour is added, Start before the next frame in the
    /// order added, then each frame resumes the coroutines whose wait is over.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        private static readonly List<(MonoBehaviour owner, IEnumerator routine, float resumeAt)> routines = new List<(MonoBehaviour, IEnumerator, float)>();
        private static float time;

        public static void Frame(float deltaTime)
        {
            foreach (MonoBehaviour behaviour in toStart.ToList())
            {
                toStart.Remove(behaviour);
                // Start is called whether or not the object is active; Unity calls it only once
                // the object is active and the behaviour enabled.
                if (!behaviour.destroyed)
                    Call(behaviour, "Start");
            }

            time += deltaTime;
            foreach (var waiting in routines.ToList())
            {
                if (waiting.resumeAt > time)
                    continue;
                routines.Remove(waiting);
                Resume(waiting.owner, waiting.routine);
            }
        }

        internal static void Added(MonoBehaviour behaviour)
        {
            Call(behaviour, "Awake");
            toStart.Add(behaviour);
        }

        // Runs a coroutine to its next yield, and keeps it until its wait is over.
        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            // A coroutine stops only when its owner is destroyed; Unity also stops it when the
            // object is deactivated.
            if (owner.destroyed || !routine.MoveNext())
                return;
            // Any yield other than WaitForSeconds, WaitForEndOfFrame included, resumes at the next
            // Frame; Unity resumes WaitForEndOfFrame at the end of the current frame.
            float wait = (routine.Current as WaitForSeconds)?.seconds ?? 0;
            routines.Add((owner, routine, time + wait));
        }

        // Calls a message method, private ones and those of base classes too, as the engine does.
        internal static void Call(MonoBehaviour behaviour, string methodName)
        {
            for (Type type = behaviour.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForEndOfFrame
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) => this.header = header;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute
    {
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public class Sprite : Object
    {
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;
        public string text { get; }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Vector2 center => new Vector2(x + width / 2, y + height / 2);
        public Vector2 size => new Vector2(width, height);
    }

    /// <summary>
    /// The collider only stores its shape; unlike in Unity, nothing raises mouse messages from it,
    /// so they arrive only through SendMessage.
    /// </summary>
    public class BoxCollider2D : Component
    {
        public Vector2 offset;
        public Vector2 size;
    }

    /// <summary>
    /// Reads assets from a folder by path without extension: images as sprites, other files as
    /// text assets. A loaded asset is kept, and handed out again, until it is unloaded.
    /// </summary>
    public static class Resources
    {
        /// <summary>The folder that the assets are read from.</summary>
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");
        private static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue((path, type), out Object kept))
                return kept;
            string folder = Path.Combine(root, Path.GetDirectoryName(path));
            if (!Directory.Exists(folder))
                return null;
            foreach (string file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*"))
            {
                Object asset = file.EndsWith(".png") ? new Sprite() : new TextAsset(File.ReadAllText(file));
                if (!type.IsInstanceOfType(asset))
                    continue;
                asset.name = Path.GetFileName(path);
                return loaded[(path, type)] = asset;
            }
            return null;
        }

        public static void UnloadAsset(Object asset)
        {
            foreach (var entry in loaded.Where(entry => entry.Value == asset).ToList())
                loaded.Remove(entry.Key);
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }
}
