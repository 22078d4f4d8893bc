// Stand-in for the Unity engine (UnityEngine), which is not rebuilt here: only the members that the
// scripts in src/ call, plus the few that the host (example/) needs to build a scene and run it.
// There is no rendering, gravity or collision response: bodies move by their velocities, colliders
// are axis-aligned boxes that send the trigger messages and stop raycasts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F3}, {1:F3})", x, y);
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

        public static Vector3 right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 down { get { return new Vector3(0, -1, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

        // A vector too short to give a direction normalizes to zero, as in the engine.
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this * (1 / m) : new Vector3(0, 0, 0); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * Mathf.Clamp01(t);
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        public static Quaternion AngleAxis(float degrees, Vector3 axis)
        {
            axis = axis.normalized;
            double half = degrees * Math.PI / 360;
            float s = (float)Math.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        // The engine's order: z first, then x, then y.
        public static Quaternion Euler(float x, float y, float z)
        {
            return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        public static Quaternion Inverse(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        // Takes the shorter way round and normalizes the result.
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float sign = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -1 : 1;
            Quaternion r = new Quaternion(a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t, a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t);
            float m = (float)Math.Sqrt(r.x * r.x + r.y * r.y + r.z * r.z + r.w * r.w);
            return new Quaternion(r.x / m, r.y / m, r.z / m, r.w / m);
        }

        // The rotation whose forward is forward and whose up lies toward up; a zero forward gives
        // no turn.
        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            Vector3 f = forward.normalized;
            if (f.magnitude == 0)
                return identity;
            Vector3 r = Vector3.Cross(up, f).normalized;
            if (r.magnitude == 0)
                r = Vector3.right;
            Vector3 u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0)
            {
                float s = (float)Math.Sqrt(trace + 1) * 2;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z)
            {
                float s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                float s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float s2 = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new Quaternion((f.x + r.z) / s2, (f.y + u.z) / s2, s2 / 4, (r.y - u.x) / s2);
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

        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color red { get { return new Color(1, 0, 0, 1); } }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public enum ForceMode { Force }

    public enum KeyCode { Space, R, T, C, UpArrow, DownArrow, RightArrow, LeftArrow }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }

        public static float Clamp01(float t) { return Math.Max(0, Math.Min(1, t)); }

        public static float PingPong(float t, float length)
        {
            float r = t % (length * 2);
            if (r < 0)
                r += length * 2;
            return length - Math.Abs(r - length);
        }
    }

    /// <summary>Named by the scripts' using alias only.</summary>
    public static class Random
    {
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 800 by 600 and writable, where Unity reports the real screen size through
        /// read-only properties.
        /// </summary>
        public static int width = 800;
        public static int height = 600;
    }

    /// <summary>Keys and axes are set by the host; a key is down only in the frame after it is pressed.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool anyKeyDown { get { return down.Count > 0; } }

        /// <summary>
        /// The host's value comes back at once, without the smoothing Unity applies to key-driven
        /// axes, and an axis never set gives 0 where Unity throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float value;
            return axes.TryGetValue(axisName, out value) ? value : 0;
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        public static void SetKey(KeyCode key, bool isHeld)
        {
            if (!isHeld)
                held.Remove(key);
            else if (held.Add(key))
                pressed.Add(key);
        }

        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        internal static void NextFrame()
        {
            down = new HashSet<KeyCode>(pressed);
            pressed.Clear();
        }

        internal static void Clear()
        {
            held.Clear();
            pressed.Clear();
            down.Clear();
            axes.Clear();
        }
    }

    /// <summary>Keeps each label of the frame for the host to print.</summary>
    public static class GUI
    {
        public static Color color = Color.white;
        public static readonly List<(Rect position, string text, Color color)> labels = new List<(Rect, string, Color)>();

        public static void Label(Rect position, string text)
        {
            labels.Add((position, text, color));
        }
    }

    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// The copy is always active and gets only the source object's own components, not its
        /// children, whereas Unity keeps the original's active state and copies its whole
        /// hierarchy.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject copy = new GameObject(source.name + "(Clone)");
            copy.transform.position = source.transform.position;
            copy.transform.rotation = source.transform.rotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components.Where(c => !(c is Transform)))
            {
                Component clone = (Component)component.MemberwiseClone();
                for (Type type = clone.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(clone) is Array array)
                            field.SetValue(clone, array.Clone());
                clone.owner = copy;
                if (clone is MonoBehaviour behaviour)
                    behaviour.started = false;
                copy.components.Add(clone);
            }
            return original is GameObject ? copy : copy.components[source.components.IndexOf((Component)original)];
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object clone = Instantiate(original);
            Transform t = clone is GameObject go ? go.transform : ((Component)clone).transform;
            t.position = position;
            t.rotation = rotation;
            return clone;
        }

        // As in the engine, the object goes at the end of the frame.
        public static void Destroy(Object obj)
        {
            // Only a GameObject is accepted here; Unity's Destroy also takes a single component
            // and removes just that.
            Engine.destroying.Add((GameObject)obj);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool destroyed;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get { return active; } }

        // Live objects take part in frames: not destroyed, active, and under live parents.
        internal bool live { get { return !destroyed && active && (transform.parent == null || transform.parent.gameObject.live); } }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.owner = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }

        public void SetActiveRecursively(bool state)
        {
            active = state;
            foreach (Transform child in transform.children)
                child.gameObject.SetActiveRecursively(state);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }

        public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }
    }

    /// <summary>Position, rotation and scale relative to the parent; children move and turn with it.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 localPosition;
        Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        // Keeps the world position and rotation.
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                // localScale is left unchanged, whereas Unity's parent setter keeps the world
                // scale as well.
                Vector3 p = position;
                Quaternion r = rotation;
                if (parentTransform != null)
                    parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null)
                    value.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        internal Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * new Vector3(point.x * localScale.x, point.y * localScale.y, point.z * localScale.z);
            return parentTransform == null ? p : parentTransform.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (parentTransform != null)
                point = parentTransform.InverseTransformPoint(point);
            Vector3 p = Quaternion.Inverse(localRotation) * (point - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        public void LookAt(Vector3 worldPosition)
        {
            rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
        }

        public void Rotate(Vector3 eulers)
        {
            localRotation = localRotation * Quaternion.Euler(eulers);
        }
    }

    public class MonoBehaviour : Component
    {
        public bool enabled = true;
        internal bool started;
    }

    /// <summary>A box at its object's world position, its size the object's localScale, axes aligned.</summary>
    public class Collider : Component
    {
        public bool isTrigger;

        internal Vector3 min { get { return transform.position - transform.localScale * 0.5f; } }
        internal Vector3 max { get { return transform.position + transform.localScale * 0.5f; } }

        // The first Rigidbody up the parents.
        internal Rigidbody body
        {
            get
            {
                Rigidbody found = null;
                for (Transform t = transform; t != null && found == null; t = t.parent)
                    found = t.GetComponent<Rigidbody>();
                return found;
            }
        }
    }

    /// <summary>Mass 1, no gravity, no collisions.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float drag;
        public float angularDrag;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            // Velocity changes at once, so a read later in the same frame sees it; Unity applies
            // added forces only at the next physics step.
            velocity = velocity + force * Time.deltaTime;
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - transform.position, force), mode);
        }

        /// <summary>
        /// Torque goes straight into angularVelocity, as for an inertia of 1 on every axis, where
        /// Unity scales it by the body's inertia tensor.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            angularVelocity = angularVelocity + torque * Time.deltaTime;
        }

        internal void Step(float step)
        {
            transform.position = transform.position + velocity * step;
            float degrees = angularVelocity.magnitude * step * 180 / (float)Math.PI;
            if (degrees > 0)
                transform.rotation = Quaternion.AngleAxis(degrees, angularVelocity) * transform.rotation;
            velocity = velocity * Math.Max(0, 1 - drag * step);
            angularVelocity = angularVelocity * Math.Max(0, 1 - angularDrag * step);
        }
    }

    public class Material
    {
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        Material own;

        public Material material { get { return own ?? (own = new Material()); } }
    }

    public class ParticleSystem : Component
    {
        public float startSize;
        public float emissionRate;
    }

    public static class Physics
    {
        // The nearest non-trigger box that the ray enters within distance; a box that holds the
        // ray's start is not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            // layerMask is ignored and triggers are never hit, whereas Unity filters by layer and
            // by default hits trigger colliders too.
            hitInfo = default(RaycastHit);
            Vector3 d = direction.normalized;
            float nearest = float.PositiveInfinity;
            float[] o = { origin.x, origin.y, origin.z }, dir = { d.x, d.y, d.z };
            foreach (Collider box in Engine.Live<Collider>().Where(c => !c.isTrigger))
            {
                float enter = float.NegativeInfinity;
                float exit = float.PositiveInfinity;
                Vector3 min = box.min, max = box.max;
                float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
                for (int i = 0; i < 3; i++)
                {
                    if (dir[i] == 0)
                    {
                        if (o[i] <= lo[i] || o[i] >= hi[i])
                            exit = float.NegativeInfinity;
                        continue;
                    }
                    float t1 = (lo[i] - o[i]) / dir[i], t2 = (hi[i] - o[i]) / dir[i];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter > 0 && enter <= exit && enter <= maxDistance && enter < nearest)
                {
                    nearest = enter;
                    hitInfo.point = origin + d * enter;
                }
            }
            return nearest < float.PositiveInfinity;
        }
    }

    /// <summary>
    /// The host's part of the engine: the scene's objects, and one frame in the engine's order:
    /// Start, the physics step with its trigger messages, Update, LateUpdate, OnGUI.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroying = new List<GameObject>();
        static HashSet<(Collider, Collider)> overlapping = new HashSet<(Collider, Collider)>();

        /// <summary>Empties the scene, the input and the clock, for a new scene.</summary>
        public static void Clear()
        {
            objects.Clear();
            destroying.Clear();
            overlapping.Clear();
            Input.Clear();
            GUI.labels.Clear();
            Time.time = 0;
        }

        public static void Frame(float step)
        {
            Time.deltaTime = step;
            Time.time += step;
            Input.NextFrame();
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>().Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            PhysicsStep(step);
            List<MonoBehaviour> started = Live<MonoBehaviour>().Where(b => b.started && b.enabled).ToList();
            foreach (MonoBehaviour behaviour in started)
                Send(behaviour, "Update");
            foreach (MonoBehaviour behaviour in started)
                Send(behaviour, "LateUpdate");
            GUI.labels.Clear();
            foreach (MonoBehaviour behaviour in started)
                Send(behaviour, "OnGUI");
            foreach (GameObject o in destroying)
                o.destroyed = true;
            destroying.Clear();
            objects.RemoveAll(o => o.destroyed);
        }

        // The components of type T on live objects, in the objects' order.
        internal static List<T> Live<T>()
        {
            return objects.Where(o => o.live).SelectMany(o => o.components.OfType<T>()).ToList();
        }

        // Messages are found by name; an inactive or destroyed object gets none.
        static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null && behaviour.gameObject.live)
                method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, CultureInfo.InvariantCulture);
        }

        static void PhysicsStep(float step)
        {
            foreach (Rigidbody body in Live<Rigidbody>())
                body.Step(step);
            List<Collider> colliders = Live<Collider>();
            // Each box's bounds once a step, not once a pair.
            Vector3[] min = colliders.Select(c => c.min).ToArray(), max = colliders.Select(c => c.max).ToArray();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // Any overlap with a trigger counts, even when neither box has a Rigidbody;
                    // Unity sends trigger messages only when at least one of the pair has one.
                    if ((a.isTrigger || b.isTrigger)
                        && min[i].x < max[j].x && min[j].x < max[i].x && min[i].y < max[j].y && min[j].y < max[i].y && min[i].z < max[j].z && min[j].z < max[i].z
                        && (a.body == null || a.body != b.body))
                        now.Add((a, b));
                }
            foreach ((Collider a, Collider b) in now)
                Notify(a, b, overlapping.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach ((Collider a, Collider b) in overlapping.Where(p => !now.Contains(p)))
                Notify(a, b, "OnTriggerExit");
            overlapping = now;
        }

        static void Notify(Collider a, Collider b, string message)
        {
            foreach (MonoBehaviour behaviour in a.gameObject.components.OfType<MonoBehaviour>().ToList())
                Send(behaviour, message, b);
            foreach (MonoBehaviour behaviour in b.gameObject.components.OfType<MonoBehaviour>().ToList())
                Send(behaviour, message, a);
        }
    }
}
