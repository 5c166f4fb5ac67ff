// Stand-in for Unity's UnityEngine API: a small, plain re-implementation of the parts the plug-in uses
// (objects, components, transforms, maths, textures, sprites, coroutines), plus a tiny `Engine` runtime
// that drives the frame loop so the plug-in can be run and tested on .NET without Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the parts of UnityEngine that the plug-in touches and runs them with a small frame
    /// loop of its own. Engine.Step advances Time and exposes keys queued by PressKey to
    /// Input.GetKeyDown for that one frame. It then calls Start, Update, resumes due coroutines and
    /// calls LateUpdate on behaviours, finding these methods by reflection. AddComponent,
    /// SetActive, SetParent, Destroy and Instantiate all report to Engine, which runs Awake on
    /// objects becoming active, stops coroutines on objects becoming inactive and calls OnDestroy.
    /// Instantiate clones a whole hierarchy and then points references in the copied fields at the
    /// clones.
    /// </summary>
    public class Object
    {
        static int nextInstanceId;
        int instanceId = ++nextInstanceId;
        string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// In this stub, Destroy takes effect at once: the object compares equal to null and its
        /// components leave the GameObject immediately. Unity instead delays the destruction until
        /// after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj) => Engine.DestroyObject(obj);

        /// <summary>
        /// Empty in this stub, which has no scene loading; in Unity it keeps the object alive when
        /// a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.InstantiateObject(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.InstantiateObject(original, parent);

        public static GameObject Instantiate(GameObject original, Transform parent) => (GameObject)Engine.InstantiateObject(original, parent);

        internal virtual Object CloneShallow()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextInstanceId;
            return copy;
        }

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other)
        {
            if (other is null)
            {
                return destroyed;
            }
            return other is Object o && this == o;
        }

        public override int GetHashCode() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal Transform transformComponent;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && components.Any(t => t != null && typeof(RectTransform).IsAssignableFrom(t));
            transformComponent = rect ? new RectTransform() : new Transform();
            transformComponent.gameObject = this;
            this.components.Add(transformComponent);
            if (components != null)
            {
                foreach (var type in components)
                {
                    if (type != null && !typeof(Transform).IsAssignableFrom(type))
                    {
                        AddComponent(type);
                    }
                }
            }
        }

        public Transform transform => transformComponent;

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed)
                {
                    return false;
                }
                for (var t = transformComponent; t is not null; t = t.parentTransform)
                {
                    if (!t.gameObject.activeSelfFlag)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            Engine.OnActivityChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType, true);

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            var c = GetComponent(typeof(T));
            return c is null ? default : (T)(object)c;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            result.AddRange(go.components.OfType<T>());
            foreach (var child in go.transformComponent.children)
            {
                CollectInChildren(child.gameObject, includeInactive, result);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject?.transformComponent;

        public override string name
        {
            get { return gameObject is null ? base.name : gameObject.name; }
            set
            {
                if (gameObject is null)
                {
                    base.name = value;
                }
                else
                {
                    gameObject.name = value;
                }
            }
        }

        public Component GetComponent(Type type) => gameObject.GetComponent(type);

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        // Engine bookkeeping (fields declared on MonoBehaviour are not copied by Instantiate).
        internal bool awoken;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get
            {
                if (parentTransform is null)
                {
                    return localPosition;
                }
                return parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition);
            }
            set
            {
                if (parentTransform is null)
                {
                    localPosition = value;
                    return;
                }
                var local = Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
                localPosition = DivideSafe(local, parentTransform.lossyScale);
            }
        }

        public Quaternion rotation
        {
            get { return parentTransform is null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (p is not null && p.destroyed)
            {
                p = null;
            }
            if (ReferenceEquals(p, parentTransform))
            {
                return;
            }
            for (var a = p; a is not null; a = a.parentTransform)
            {
                if (ReferenceEquals(a, this))
                {
                    Engine.LogError("Cannot make a Transform a child of itself or of one of its children ('" + name + "').");
                    return;
                }
            }
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            AttachRaw(p);
            if (worldPositionStays)
            {
                rotation = worldRotation;
                position = worldPosition;
                localScale = p is null ? worldScale : DivideSafe(worldScale, p.lossyScale);
            }
            Engine.OnActivityChanged(gameObject, was);
        }

        internal void AttachRaw(Transform p)
        {
            if (parentTransform is not null)
            {
                parentTransform.children.RemoveAll(c => ReferenceEquals(c, this));
            }
            parentTransform = p;
            p?.children.Add(this);
        }

        internal virtual void CopyLocalsFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }

        static Vector3 DivideSafe(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
    }

    public class RectTransform : Transform
    {
        internal RectTransform()
        {
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; }

        public Vector2 anchoredPosition { get; set; }

        public Rect rect
        {
            get
            {
                var parentSize = parentTransform is RectTransform rt ? rt.rect.size : Vector2.zero;
                float w = parentSize.x * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float h = parentSize.y * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(0f - pivot.x * w, 0f - pivot.y * h, w, h);
            }
        }

        internal override void CopyLocalsFrom(Transform other)
        {
            base.CopyLocalsFrom(other);
            if (other is RectTransform r)
            {
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                pivot = r.pivot;
                sizeDelta = r.sizeDelta;
                anchoredPosition = r.anchoredPosition;
            }
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public int sortingLayerID { get; set; }

        public int sortingOrder { get; set; }
    }

    public class Collider2D : Behaviour
    {
        /// <summary>
        /// Built only from the transform: a box centred on the position, sized by the lossy scale
        /// and with zero depth, whatever the collider's shape. Unity computes these bounds from the
        /// collider's actual geometry.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(s.x, s.y, 0f));
            }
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

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind
        {
            NextFrame,
            ScaledTime,
            UnscaledTime,
            Other,
        }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool done;
        internal bool failed;
        internal WaitKind kind;
        internal int yieldFrame;
        internal double resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    // ---------------------------------------------------------------- maths

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 up => new Vector2(0f, 1f);
        public static Vector2 right => new Vector2(1f, 0f);

        public float sqrMagnitude => x * x + y * y;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);

        public Vector2 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1e-5f ? this / m : zero;
            }
        }

        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public override bool Equals(object other) => other is Vector2 v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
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

        public Vector3(float x, float y) : this(x, y, 0f)
        {
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);

        public Vector3 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1e-5f ? this / m : zero;
            }
        }

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        // Exact solution of a critically damped spring (angular frequency 2 / smoothTime) over Time.deltaTime.
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
        {
            float omega = 2f / Math.Max(0.0001f, smoothTime);
            float t = Time.deltaTime;
            float decay = (float)Math.Exp(-omega * t);
            var offset = current - target;
            var k = currentVelocity + offset * omega;
            currentVelocity = (currentVelocity - k * (omega * t)) * decay;
            return target + (offset + k * t) * decay;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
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

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        // Rotates z degrees about z, then x about x, then y about y (Unity's documented order).
        public static Quaternion Euler(float x, float y, float z) =>
            Axis(0f, 1f, 0f, y) * Axis(1f, 0f, 0f, x) * Axis(0f, 0f, 1f, z);

        static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            double half = degrees * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n <= 0f)
            {
                return identity;
            }
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v' = v + w * t + cross(q.xyz, t), with t = 2 * cross(q.xyz, v)
            float tx = 2f * (q.y * v.z - q.z * v.y);
            float ty = 2f * (q.z * v.x - q.x * v.z);
            float tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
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

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);

        public override bool Equals(object other) => other is Color c && this == c;
        public override int GetHashCode() => r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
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

        static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r, g, b, a);
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;

        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Random
    {
        /// <summary>
        /// Always seeded with 0 here, so every run gives the same sequence unless InitState is
        /// called; Unity starts from a different seed each run.
        /// </summary>
        static System.Random rng = new System.Random(0);

        public static void InitState(int seed) => rng = new System.Random(seed);

        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);

        public static float Range(float min, float max) => min + (max - min) * value;

        // Uniform in [0, 1], both ends included.
        public static float value => (float)(rng.Next() / (double)(int.MaxValue - 1));

        public static Vector2 insideUnitCircle
        {
            get
            {
                double radius = Math.Sqrt(rng.NextDouble());
                double angle = rng.NextDouble() * 2.0 * Math.PI;
                return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
            }
        }
    }

    public static class Time
    {
        internal static double timeValue;
        internal static double unscaledTimeValue;

        /// <summary>
        /// There is no Time.timeScale in this stub: scaled and unscaled time both advance by
        /// exactly the deltaTime passed to Engine.Step, unlike Unity, where the two can differ.
        /// </summary>
        public static float time => (float)timeValue;
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0,
        F1 = 282,
        F2,
        F3,
        F4,
        F5,
        F6,
        F7,
        F8,
        F9,
        F10,
        F11,
        F12,
    }

    public static class Input
    {
        /// <summary>
        /// Reports only keys queued with Engine.PressKey before the current Step, never the real
        /// keyboard as in Unity.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => Engine.IsKeyDown(key);
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }
        public Vector2 size => new Vector2(width, height);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Vector3 extents => size * 0.5f;

        public override string ToString() => "Center: " + center + ", Extents: " + extents;
    }

    // ---------------------------------------------------------------- textures and sprites

    public enum TextureFormat
    {
        RGBA32,
        ARGB32,
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public class Texture2D : Object
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Texture size must not be negative.");
            }
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// The format and mip-chain arguments are ignored; every texture stores plain Color values.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        /// <summary>
        /// Accepts PNG data only: anything without the PNG signature returns false, while Unity's
        /// LoadImage also reads JPG.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < signature.Length || !signature.SequenceEqual(data.Take(signature.Length)))
            {
                return false;
            }
            try
            {
                var png = BigGustave.Png.Open(data);
                int w = png.Width, h = png.Height;
                var result = new Color[w * h];
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        var p = png.GetPixel(x, h - 1 - y);
                        result[y * w + x] = new Color32(p.R, p.G, p.B, p.A);
                    }
                }
                width = w;
                height = h;
                pixels = result;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Color32[] GetPixels32() => pixels.Select(c => (Color32)c).ToArray();

        public Color[] GetPixels() => (Color[])pixels.Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
            {
                throw new ArgumentException("Texture rectangle is out of bounds.");
            }
            var result = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(pixels, (y + row) * width + x, result, row * blockWidth, blockWidth);
            }
            return result;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
            {
                throw new ArgumentException("Array size must be width * height.");
            }
            Array.Copy(colors, pixels, pixels.Length);
        }

        /// <summary>
        /// Empty in this stub; in Unity, Apply uploads changed pixels to the graphics card, whereas
        /// here SetPixel and SetPixels change the stored pixels directly.
        /// </summary>
        public void Apply()
        {
        }

        internal override Object CloneShallow()
        {
            var copy = (Texture2D)base.CloneShallow();
            copy.pixels = (Color[])pixels.Clone();
            return copy;
        }
    }

    public class Sprite : Object
    {
        Vector2 normalizedPivot;

        Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, normalizedPivot = pivot, pixelsPerUnit = pixelsPerUnit };

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector2 pivot => new Vector2(normalizedPivot.x * rect.width, normalizedPivot.y * rect.height);

        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3((0.5f - normalizedPivot.x) * size.x, (0.5f - normalizedPivot.y) * size.y, 0f);
                return new Bounds(center, size);
            }
        }
    }

    // ---------------------------------------------------------------- runtime

    // Drives the stand-in: frame loop, lifecycle calls, coroutines, destruction, cloning and key presses.
    public static class Engine
    {
        sealed class Lifecycle
        {
            /// <summary>
            /// Only these five messages are looked up. OnEnable, OnDisable, FixedUpdate and the
            /// other Unity messages are never called in this stub.
            /// </summary>
            public MethodInfo Awake, Start, Update, LateUpdate, OnDestroy;
        }

        sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public bool Equals(Object a, Object b) => ReferenceEquals(a, b);
            public int GetHashCode(Object o) => RuntimeHelpers.GetHashCode(o);
        }

        const double TimeTolerance = 1e-5;
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<Type, Lifecycle> lifecycles = new Dictionary<Type, Lifecycle>();
        static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        static HashSet<KeyCode> frameKeys = new HashSet<KeyCode>();

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.timeValue += deltaTime;
            Time.unscaledTimeValue += deltaTime;
            Time.frameCount++;
            frameKeys = pendingKeys;
            pendingKeys = new HashSet<KeyCode>();

            behaviours.RemoveAll(b => b.destroyed);
            var snapshot = behaviours.ToArray();
            foreach (var b in snapshot)
            {
                if (!b.started && IsLive(b))
                {
                    RunStart(b);
                }
            }
            foreach (var b in snapshot)
            {
                if (IsLive(b))
                {
                    if (!b.started)
                    {
                        RunStart(b);
                        if (!IsLive(b))
                        {
                            continue;
                        }
                    }
                    Call(b, GetLifecycle(b.GetType()).Update);
                }
            }
            AdvanceCoroutines();
            foreach (var b in snapshot)
            {
                if (b.started && IsLive(b))
                {
                    Call(b, GetLifecycle(b.GetType()).LateUpdate);
                }
            }
            frameKeys.Clear();
        }

        public static void PressKey(KeyCode key) => pendingKeys.Add(key);

        internal static bool IsKeyDown(KeyCode key) => frameKeys.Contains(key);

        internal static void LogError(string message) =>
            Console.Out.WriteLine("[Error  :      Unity] " + message.Replace("\r", " ").Replace("\n", " "));

        static void LogException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            LogError(e.GetType().Name + ": " + e.Message);
        }

        static bool IsLive(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        static Lifecycle GetLifecycle(Type type)
        {
            if (!lifecycles.TryGetValue(type, out var l))
            {
                l = new Lifecycle
                {
                    Awake = FindMethod(type, "Awake"),
                    Start = FindMethod(type, "Start"),
                    Update = FindMethod(type, "Update"),
                    LateUpdate = FindMethod(type, "LateUpdate"),
                    OnDestroy = FindMethod(type, "OnDestroy"),
                };
                lifecycles[type] = l;
            }
            return l;
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        static object Call(MonoBehaviour b, MethodInfo method)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(b, null);
            }
            catch (Exception e)
            {
                LogException(e);
                return null;
            }
        }

        static void RunAwake(MonoBehaviour b)
        {
            if (b.awoken || b.destroyed)
            {
                return;
            }
            b.awoken = true;
            Call(b, GetLifecycle(b.GetType()).Awake);
        }

        static void RunStart(MonoBehaviour b)
        {
            b.started = true;
            if (Call(b, GetLifecycle(b.GetType()).Start) is IEnumerator routine && IsLive(b))
            {
                StartCoroutine(b, routine);
            }
        }

        // ------------------------------------------------ objects and components

        internal static Component AddComponent(GameObject go, Type type, bool awake)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new ArgumentException("AddComponent: '" + type + "' is not a concrete Component type.");
            }
            if (go.destroyed)
            {
                throw new InvalidOperationException("AddComponent on a destroyed GameObject.");
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(go.transformComponent))
                {
                    return go.transformComponent;
                }
                if (type != typeof(RectTransform))
                {
                    throw new ArgumentException("A GameObject has exactly one Transform.");
                }
                ReplaceTransform(go, new RectTransform());
                return go.transformComponent;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (awake && go.activeInHierarchy)
                {
                    RunAwake(mb);
                }
            }
            return c;
        }

        static void ReplaceTransform(GameObject go, Transform replacement)
        {
            var old = go.transformComponent;
            replacement.gameObject = go;
            replacement.CopyLocalsFrom(old);
            replacement.parentTransform = old.parentTransform;
            if (old.parentTransform is not null)
            {
                var siblings = old.parentTransform.children;
                siblings[siblings.FindIndex(t => ReferenceEquals(t, old))] = replacement;
            }
            foreach (var child in old.children)
            {
                child.parentTransform = replacement;
                replacement.children.Add(child);
            }
            old.children.Clear();
            old.parentTransform = null;
            old.destroyed = true;
            go.components[0] = replacement;
            go.transformComponent = replacement;
        }

        internal static void OnActivityChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive)
            {
                return;
            }
            if (now)
            {
                AwakeTree(go);
            }
            else
            {
                StopTree(go);
            }
        }

        static void AwakeTree(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && go.activeInHierarchy)
                {
                    RunAwake(mb);
                }
            }
            foreach (var child in go.transformComponent.children.ToArray())
            {
                AwakeTree(child.gameObject);
            }
        }

        static void StopTree(GameObject go)
        {
            foreach (var c in go.components)
            {
                if (c is MonoBehaviour mb)
                {
                    StopAllCoroutines(mb);
                }
            }
            foreach (var child in go.transformComponent.children)
            {
                StopTree(child.gameObject);
            }
        }

        internal static void DestroyObject(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            if (c is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
                c.destroyed = true;
                if (mb.awoken)
                {
                    Call(mb, GetLifecycle(mb.GetType()).OnDestroy);
                }
            }
            c.destroyed = true;
            c.gameObject?.components.RemoveAll(x => ReferenceEquals(x, c));
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            go.destroyed = true;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is Transform))
                {
                    DestroyComponent(c);
                }
            }
            var t = go.transformComponent;
            foreach (var child in t.children.ToArray())
            {
                DestroyGameObject(child.gameObject);
            }
            t.AttachRaw(null);
            t.destroyed = true;
        }

        // ------------------------------------------------ instantiate

        internal static Object InstantiateObject(Object original, Transform parent)
        {
            if (original is null || original.destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (parent is not null && parent.destroyed)
            {
                parent = null;
            }
            switch (original)
            {
                case GameObject go:
                    return CloneTree(go, parent, new Dictionary<Object, Object>(ReferenceComparer.Instance));
                case Component c:
                    var map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
                    CloneTree(c.gameObject, parent, map);
                    return map[c];
                default:
                    var copy = original.CloneShallow();
                    copy.name = original.name + "(Clone)";
                    return copy;
            }
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CloneNode(original, map, pairs);
            root.name = original.name + "(Clone)";
            foreach (var pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            if (parent is not null)
            {
                root.transformComponent.AttachRaw(parent);
            }
            else
            {
                root.transformComponent.localPosition = original.transformComponent.position;
                root.transformComponent.localRotation = original.transformComponent.rotation;
            }
            AwakeTree(root);
            return root;
        }

        static GameObject CloneNode(GameObject original, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var rect = original.transformComponent is RectTransform;
            var clone = rect ? new GameObject(original.name, typeof(RectTransform)) : new GameObject(original.name);
            clone.activeSelfFlag = original.activeSelfFlag;
            clone.transformComponent.CopyLocalsFrom(original.transformComponent);
            map[original] = clone;
            map[original.transformComponent] = clone.transformComponent;
            foreach (var c in original.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                var copy = AddComponent(clone, c.GetType(), false);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (var child in original.transformComponent.children)
            {
                CloneNode(child.gameObject, map, pairs).transformComponent.AttachRaw(clone.transformComponent);
            }
            return clone;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = from.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour))
                {
                    continue;
                }
                // Copies every declared instance field, private and readonly ones included,
                // whereas Unity's Instantiate copies only serialized fields. References to Unity
                // objects inside the cloned hierarchy are remapped to the clones; every other
                // reference value, such as a dictionary or a plain class instance, stays shared
                // with the original, where Unity would deep-copy serializable plain classes.
                foreach (var f in t.GetFields(flags))
                {
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array array when typeof(Object).IsAssignableFrom(array.GetType().GetElementType()):
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < newArray.Length; i++)
                    {
                        newArray.SetValue(Remap(newArray.GetValue(i), map), i);
                    }
                    return newArray;
                case IList list when IsObjectList(list.GetType()):
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        newList.Add(Remap(item, map));
                    }
                    return newList;
                default:
                    return value;
            }
        }

        static bool IsObjectList(Type type) =>
            type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) &&
            typeof(Object).IsAssignableFrom(type.GetGenericArguments()[0]);

        // ------------------------------------------------ coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                LogError("StartCoroutine: routine is null.");
                return null;
            }
            if (owner.destroyed || owner.gameObject is null || !owner.gameObject.activeInHierarchy)
            {
                LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            owner.coroutines.RemoveAll(c => c.done);
            var co = new Coroutine(owner, routine);
            owner.coroutines.Add(co);
            coroutines.Add(co);
            Run(co);
            return co;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            var list = owner.coroutines.ToArray();
            owner.coroutines.Clear();
            foreach (var co in list)
            {
                co.done = true;
            }
            foreach (var co in list)
            {
                foreach (var w in co.waiters)
                {
                    if (!w.done)
                    {
                        // Waiters owned by other behaviours resume in the next coroutine phase.
                        w.kind = Coroutine.WaitKind.NextFrame;
                        w.yieldFrame = Time.frameCount;
                    }
                }
                co.waiters.Clear();
            }
        }

        static void AdvanceCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.kind == Coroutine.WaitKind.Other || co.yieldFrame >= Time.frameCount)
                {
                    continue;
                }
                if (co.kind == Coroutine.WaitKind.ScaledTime && Time.timeValue + TimeTolerance < co.resumeAt)
                {
                    continue;
                }
                if (co.kind == Coroutine.WaitKind.UnscaledTime && Time.unscaledTimeValue + TimeTolerance < co.resumeAt)
                {
                    continue;
                }
                Run(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void Run(Coroutine co)
        {
            while (!co.done)
            {
                bool more;
                try
                {
                    more = co.routine.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    Fail(co);
                    return;
                }
                if (co.done)
                {
                    return;
                }
                if (!more)
                {
                    Complete(co);
                    return;
                }
                co.yieldFrame = Time.frameCount;
                switch (co.routine.Current)
                {
                    case WaitForSeconds w:
                        co.kind = Coroutine.WaitKind.ScaledTime;
                        co.resumeAt = Time.timeValue + w.seconds;
                        return;
                    case WaitForSecondsRealtime w:
                        co.kind = Coroutine.WaitKind.UnscaledTime;
                        co.resumeAt = Time.unscaledTimeValue + w.seconds;
                        return;
                    case IEnumerator nested:
                        var child = StartCoroutine(co.owner, nested);
                        if (child is null)
                        {
                            co.kind = Coroutine.WaitKind.NextFrame;
                            return;
                        }
                        if (!WaitOn(co, child))
                        {
                            return;
                        }
                        break;
                    case Coroutine other:
                        if (!WaitOn(co, other))
                        {
                            return;
                        }
                        break;
                    default:
                        co.kind = Coroutine.WaitKind.NextFrame;
                        return;
                }
            }
        }

        // Returns true when `co` may continue right away (the awaited coroutine has already ended).
        static bool WaitOn(Coroutine co, Coroutine awaited)
        {
            if (awaited.failed)
            {
                Fail(co);
                return false;
            }
            if (awaited.done)
            {
                return !co.done;
            }
            co.kind = Coroutine.WaitKind.Other;
            awaited.waiters.Add(co);
            return false;
        }

        static void Complete(Coroutine co)
        {
            co.done = true;
            var waiters = co.waiters.ToArray();
            co.waiters.Clear();
            foreach (var w in waiters)
            {
                if (!w.done)
                {
                    Run(w);
                }
            }
        }

        static void Fail(Coroutine co)
        {
            co.done = true;
            co.failed = true;
            var waiters = co.waiters.ToArray();
            co.waiters.Clear();
            foreach (var w in waiters)
            {
                if (!w.done)
                {
                    Fail(w);
                }
            }
        }
    }
}
