/*
 * Stand-in for the Unity engine, not the engine: only the members that the plug-in, the game's
 * stand-in, the example and the tests use. Objects that compare equal to null once destroyed, a
 * transform hierarchy whose children follow their parent's world position and rotation, and a
 * frame loop (Engine) that the host steps: a simulated clock (Time), one physics step a frame that
 * moves each non-kinematic Rigidbody by its velocity, and coroutines resumed by what they yielded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            float left = Distance(current, target);
            return left <= maxDistanceDelta ? target : current + (target - current) * (maxDistanceDelta / left);
        }
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        // Degrees, turned about z, then x, then y.
        public static Quaternion Euler(float x, float y, float z) => Turn(y, 0, 1, 0) * Turn(x, 1, 0, 0) * Turn(z, 0, 0, 1);
        public static Quaternion Euler(Vector3 angles) => Euler(angles.x, angles.y, angles.z);
        private static Quaternion Turn(float degrees, float ax, float ay, float az)
        {
            double half = degrees * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w);
            return dot >= 1f ? 0f : (float)(Math.Acos(dot) * 360.0 / Math.PI);
        }
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public static class Mathf
    {
        public const float Rad2Deg = 57.29578f;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    public class Object
    {
        private static int lastId;
        private readonly int id = ++lastId;
        internal bool destroyed;
        public string name;

        public int GetInstanceID() => id;
        /// <summary>
        /// Destruction happens at once here, so the object compares equal to null right after the
        /// call, whereas Unity defers it to the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) { if (obj != null) obj.Kill(); }
        internal virtual void Kill() { destroyed = true; }

        private static bool Live(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => Live(a) ? ReferenceEquals(a, b) : !Live(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal override void Kill() { base.Kill(); gameObject.components.Remove(this); }
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Start(this, routine);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        /// <summary>
        /// This is a fixed value: no object can be deactivated, unlike Unity, which reports the
        /// object's real state.
        /// </summary>
        public bool activeInHierarchy => true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            SceneManager.loading?.Add(this);
        }

        // As in the engine, a component's Awake runs as it is added.
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            // Only Awake runs here. Unity also calls OnEnable at once, and Start before the
            // component's first Update.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// includeInactive is ignored, which changes nothing here since every object counts as
        /// active.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        internal override void Kill()
        {
            base.Kill();
            foreach (var child in transform.children.ToArray()) child.gameObject.Kill();
            foreach (var component in components.ToArray()) component.Kill();
            transform.parent?.children.Remove(transform);
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        // Keeps the world position and rotation, as the engine does by default.
        public void SetParent(Transform newParent)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            position = p;
            rotation = r;
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }
        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);
        public bool IsChildOf(Transform other)
        {
            for (var t = this; t != null; t = t.parent) if (t == other) return true;
            return false;
        }
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float drag, angularDrag = 0.05f;
        public bool isKinematic;
        public Rigidbody() { Engine.bodies.Add(this); }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor, connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
        /// <summary>
        /// These limits, the anchors and autoConfigureConnectedAnchor are only stored: no joint
        /// holds its bodies or ever breaks here. Unity's physics enforces the joint and breaks it
        /// when its force or torque passes these limits, and with autoConfigureConnectedAnchor true
        /// it recomputes connectedAnchor.
        /// </summary>
        public float breakForce = float.PositiveInfinity, breakTorque = float.PositiveInfinity;
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float time { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; internal set; }
    }

    public sealed class WaitForFixedUpdate { }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly double until;
        public WaitForSecondsRealtime(float time) { until = Engine.real + time; }
    }

    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        internal object wait;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    // Not an engine class: the frame loop, stepped by the host. Each Step is one frame of
    // FrameTime simulated seconds: the physics step, then the coroutines waiting for it, then the
    // others whose wait is over.
    public static class Engine
    {
        public const float FrameTime = 0.02f;
        internal static double real, game;
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        private static readonly List<Coroutine> running = new List<Coroutine>();

        public static void Step()
        {
            Time.frameCount++;
            real = Time.frameCount * (double)FrameTime;
            game += FrameTime * Time.timeScale;
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime = (float)real;
            Time.time = (float)game;

            float step = FrameTime * Time.timeScale;
            bodies.RemoveAll(b => b == null);
            // Each non-kinematic body moves by its velocity and spins by its angular velocity once
            // per Step. Unlike Unity's physics, no gravity, drag or collisions act on it.
            foreach (var b in bodies.Where(b => !b.isKinematic))
            {
                b.position += b.velocity * step;
                b.rotation = Quaternion.Euler(b.angularVelocity * (step * Mathf.Rad2Deg)) * b.rotation;
            }
            Resume(true);
            Resume(false);
        }

        // Steps until done() holds or the simulated seconds have passed; tells whether done() held.
        public static bool RunUntil(Func<bool> done, float seconds)
        {
            double end = real + seconds;
            while (!done())
            {
                if (real >= end) return false;
                Step();
            }
            return true;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            Advance(coroutine);
            if (!coroutine.done) running.Add(coroutine);
            return coroutine;
        }

        private static void Resume(bool fixedStep)
        {
            foreach (var c in running.ToArray())
            {
                if (c.owner == null) c.done = true;
                else if ((c.wait is WaitForFixedUpdate) == fixedStep && Ready(c.wait)) Advance(c);
            }
            running.RemoveAll(c => c.done);
        }

        private static bool Ready(object wait) =>
            wait is WaitForSecondsRealtime w ? real >= w.until - 1e-9 : !(wait is Coroutine c) || c.done;

        // Runs to the next yield; a yielded IEnumerator runs nested, as in the engine.
        private static void Advance(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                if (!top.MoveNext()) { c.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = top.Current;
                return;
            }
            c.done = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal List<GameObject> objects;
        public string name;
        public GameObject[] GetRootGameObjects() => objects.Where(g => g != null && g.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // Not an engine member: stands for the scenes in the build. Each builder makes its
        // scene's objects, which the scene then holds.
        public static readonly Dictionary<string, Action> BuildSettings = new Dictionary<string, Action>();
        internal static List<GameObject> loading;

        /// <summary>
        /// The scene is built, sceneLoaded is raised and the Scene is returned within this call.
        /// Unity finishes the load on the next frame, and its LoadScene with these arguments
        /// returns nothing.
        /// </summary>
        public static Scene LoadScene(string sceneName, LoadSceneMode mode)
        {
            var scene = new Scene { name = sceneName, objects = loading = new List<GameObject>() };
            BuildSettings[sceneName]();
            loading = null;
            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }
    }
}
