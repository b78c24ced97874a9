// Stand-in for the Unity engine (UnityEngine), not the engine: only what the game's scripts call,
// enough for them to run without Unity. Objects live in a hierarchy, every object is a UI object
// with a RectTransform, behaviours get the engine's calls (Awake, OnEnable, Update), coroutines run,
// and FrameLoop advances simulated time by a fixed step for the host program to drive. Nothing is
// drawn and no sound is played.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastInstanceID;
        readonly int instanceID = ++lastInstanceID;

        public virtual string name { get; set; }

        public int GetInstanceID()
        {
            return instanceID;
        }

        /// <summary>
        /// Destroys at once: a destroyed component is gone from GetComponent, a destroyed object
        /// leaves its parent, and their behaviours get no more calls.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null);
                gameObject.Release();
            }
            else if (obj is Component component)
            {
                component.gameObject.Remove(component);
            }
        }
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            // Every object gets a RectTransform here, whereas Unity gives a new GameObject a plain
            // Transform.
            transform = new RectTransform();
            Attach(transform);
        }

        public Transform transform { get; private set; }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf { get; private set; }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (var child in transform.children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            if (component is MonoBehaviour behaviour) behaviour.SetLive(activeInHierarchy);
            return component;
        }

        void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) MonoBehaviour.all.Add(behaviour);
        }

        internal void Remove(Component component)
        {
            components.Remove(component);
            if (component is MonoBehaviour behaviour)
            {
                behaviour.SetLive(false);
                MonoBehaviour.all.Remove(behaviour);
            }
        }

        internal void Release()
        {
            foreach (var child in transform.children.ToArray())
            {
                child.gameObject.Release();
            }
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                Remove(behaviour);
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            var wasActive = activeInHierarchy;
            activeSelf = value;
            if (activeInHierarchy != wasActive) Propagate();
        }

        /// <summary>
        /// Brings the behaviours of this object and its children in line with whether they are
        /// active now, parents first, as the engine does on activation.
        /// </summary>
        internal void Propagate()
        {
            var live = activeInHierarchy;
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                behaviour.SetLive(live);
            }
            foreach (var child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) child.gameObject.Propagate();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// This is a plain stored value. Unlike Unity's eulerAngles, it is not world-space, does
        /// not combine with parents and is not wrapped into 0 to 360.
        /// </summary>
        public Vector3 eulerAngles { get; set; }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string name)
        {
            // Only direct children with that exact name match here, while Unity's Find also
            // follows paths such as a/b.
            return children.FirstOrDefault(child => child.name == name);
        }

        /// <summary>
        /// Local position, scale and angles stay as they are. Unity's SetParent(parent) instead
        /// keeps the world position and changes the local values to suit.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            var wasActive = gameObject.activeInHierarchy;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (gameObject.activeInHierarchy != wasActive) gameObject.Propagate();
        }
    }

    /// <summary>
    /// Anchors sit at the parent's centre here, so anchoredPosition is the x and y of localPosition.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta { get; set; }
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        bool awoken;

        internal bool live { get; private set; }

        internal void SetLive(bool value)
        {
            if (live == value) return;
            live = value;
            if (!value)
            {
                // Deactivation here only stops the behaviour's coroutines. OnDisable is never
                // sent, nor OnDestroy on Destroy, though Unity calls both.
                Coroutine.StopAll(this);
                return;
            }
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            Send("OnEnable");
        }

        /// <summary>
        /// Calls the engine message of that name, private or public, as the engine does.
        /// </summary>
        internal void Send(string message)
        {
            var key = (GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var type = GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = method;
            }
            // An exception thrown by the message goes straight to the caller. In FrameLoop.Step,
            // later behaviours then miss that frame's Update, whereas Unity logs the exception and
            // carries on.
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The coroutine starts even when the behaviour is not live, whereas Unity refuses to
            // start one on an inactive object. Such a coroutine is only stopped by a later
            // deactivation or Destroy.
            return Coroutine.Start(this, routine);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        object IEnumerator.Current
        {
            get { return null; }
        }

        bool IEnumerator.MoveNext()
        {
            return keepWaiting;
        }

        void IEnumerator.Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    /// <summary>
    /// A running coroutine: runs at once up to its first yield, then once a frame whenever what it
    /// yielded is over. A yielded IEnumerator runs nested; the coroutine stops when its behaviour
    /// is deactivated or destroyed.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        object waitingFor;
        double resumeTime;
        bool done;

        Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            running.Add(coroutine);
            coroutine.Run();
            return coroutine;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var coroutine in running.Where(coroutine => coroutine.owner == owner).ToArray())
            {
                coroutine.Stop();
            }
        }

        internal static void StepAll()
        {
            foreach (var coroutine in running.ToArray())
            {
                if (!coroutine.done && !coroutine.Waiting()) coroutine.Run();
            }
        }

        void Stop()
        {
            done = true;
            running.Remove(this);
        }

        bool Waiting()
        {
            switch (waitingFor)
            {
                case WaitForSeconds _:
                    return FrameLoop.now < resumeTime;
                case CustomYieldInstruction instruction:
                    return instruction.keepWaiting;
                case Coroutine other:
                    return !other.done;
                default:
                    return false;
            }
        }

        void Run()
        {
            while (!done)
            {
                var routine = routines.Peek();
                FrameLoop.resumes++;
                if (!routine.MoveNext())
                {
                    routines.Pop();
                    if (routines.Count == 0) Stop();
                    continue;
                }
                if (routine.Current is IEnumerator nested && !(nested is CustomYieldInstruction))
                {
                    routines.Push(nested);
                    continue;
                }
                waitingFor = routine.Current;
                if (waitingFor is WaitForSeconds wait) resumeTime = FrameLoop.now + wait.seconds;
                return;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime
        {
            // Always 1/60 of a second, whatever real time passes, unlike Unity, where it is the
            // measured length of the last frame.
            get { return FrameLoop.deltaTime; }
        }
    }

    /// <summary>
    /// The engine's frame loop, driven by the host: each Step advances simulated time by deltaTime,
    /// calls Update on every active behaviour, then resumes the coroutines whose wait is over.
    /// </summary>
    public static class FrameLoop
    {
        public const float deltaTime = 1f / 60f;

        internal static double now;

        /// <summary>How many times a coroutine has run on, so the host can tell when all is still.</summary>
        public static long resumes { get; internal set; }

        public static int runningCoroutines
        {
            get { return Coroutine.running.Count; }
        }

        public static void Step()
        {
            now += deltaTime;
            foreach (var behaviour in MonoBehaviour.all.ToArray())
            {
                if (behaviour.live) behaviour.Send("Update");
            }
            Coroutine.StepAll();
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0);
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3(float x, float y) : this(x, y, 0)
        {
        }

        public static Vector3 zero
        {
            get { return new Vector3(0, 0, 0); }
        }

        public static Vector3 one
        {
            get { return new Vector3(1, 1, 1); }
        }

        public static Vector3 up
        {
            get { return new Vector3(0, 1, 0); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }
    }

    /// <summary>A blank placeholder: no pixels here, only its name.</summary>
    public class Sprite : Object
    {
    }

    /// <summary>A placeholder: no samples here, only its name.</summary>
    public class AudioClip : Object
    {
    }

    /// <summary>Takes what it is told to play; no sound device here, so nothing is heard.</summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    /// <summary>
    /// Saved values, kept as key=value lines in PlayerPrefs.txt in the current folder, so that they
    /// last from one run to the next once saved.
    /// </summary>
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";

        static Dictionary<string, int> values;

        static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, int>();
                    if (File.Exists(FileName))
                    {
                        foreach (var line in File.ReadAllLines(FileName))
                        {
                            var parts = line.Split('=');
                            if (parts.Length == 2 && int.TryParse(parts[1], out var value)) values[parts[0]] = value;
                        }
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void DeleteAll()
        {
            Values.Clear();
        }

        /// <summary>
        /// Only this call writes the file, while Unity also writes saved values when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            File.WriteAllLines(FileName, Values.Select(pair => pair.Key + "=" + pair.Value));
        }
    }
}
