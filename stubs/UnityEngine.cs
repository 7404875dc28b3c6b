// Stand-in for the Unity engine (UnityEngine), which can't run here: the members the game calls, and
// Engine, doing the host's part (messages, steps, coroutines, Instantiate, Destroy, contacts).
// Nothing is drawn, heard or simulated beyond what the game needs. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public void Set(float newX, float newY, float newZ)
        {
            x = newX;
            y = newY;
            z = newZ;
        }

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2 * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * Mathf.Deg2Rad / 2;
            Vector3 a = axis.normalized * MathF.Sin(half);
            return new Quaternion(a.x, a.y, a.z, MathF.Cos(half));
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        /// <summary>
        /// The rotation whose forward is the given direction and whose up lies toward the given up.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized;
            Vector3 r = Vector3.Cross(upwards, f).normalized;
            if (r == Vector3.zero) r = Vector3.Cross(Vector3.forward, f).normalized;
            Vector3 u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0)
            {
                float s = MathF.Sqrt(trace + 1) * 2;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z)
            {
                float s = MathF.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                float s = MathF.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float sz = MathF.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new Quaternion((f.x + r.z) / sz, (f.y + u.z) / sz, sz / 4, (r.y - u.x) / sz);
        }

        /// <summary>
        /// Turns from a toward b by the fraction t (clamped to 0..1) along the shorter arc.
        /// </summary>
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            a = Normalize(a);
            b = Normalize(b);
            t = Mathf.Clamp01(t);
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                dot = -dot;
            }
            float wa = 1 - t, wb = t;
            if (dot < 0.9995f)
            {
                float theta = MathF.Acos(dot);
                wa = MathF.Sin(wa * theta) / MathF.Sin(theta);
                wb = MathF.Sin(wb * theta) / MathF.Sin(theta);
            }
            return Normalize(new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z,
                wa * a.w + wb * b.w));
        }

        private static Quaternion Normalize(Quaternion q)
        {
            float m = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m < 1e-6f ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180;
        public static float Abs(float f) => MathF.Abs(f);
        public static float Min(float a, float b) => MathF.Min(a, b);
        public static float Clamp01(float value) => MathF.Max(0, MathF.Min(1, value));
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public static class Random
    {
        private static readonly System.Random Generator = new System.Random();

        /// <summary>
        /// A whole number from min up to, not including, max.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive) => Generator.Next(minInclusive, maxExclusive);

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Value(), Value(), Value());
                    if (v.magnitude <= 1) return v;
                }
            }
        }

        private static float Value() => (float)(Generator.NextDouble() * 2 - 1);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Application
    {
        /// <summary>
        /// Only sets Engine.QuitRequested for the host to read. Unity's Quit ends the player, but
        /// here later steps still run.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Input
    {
        /// <summary>
        /// Set by the host in place of a mouse.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Plane
    {
        private readonly Vector3 _normal;
        private readonly float _distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            _normal = inNormal.normalized;
            _distance = -Vector3.Dot(_normal, inPoint);
        }

        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, _normal);
            enter = MathF.Abs(along) < 1e-6f ? 0 : -(Vector3.Dot(ray.origin, _normal) + _distance) / along;
            return enter > 0;
        }
    }

    /// <summary>
    /// A straight curve from one key to another, clamped outside them.
    /// </summary>
    public class AnimationCurve
    {
        private float _timeStart, _valueStart, _timeEnd, _valueEnd;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve
                { _timeStart = timeStart, _valueStart = valueStart, _timeEnd = timeEnd, _valueEnd = valueEnd };

        public float Evaluate(float time) =>
            Mathf.Lerp(_valueStart, _valueEnd, (time - _timeStart) / (_timeEnd - _timeStart));
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public class Object
    {
        private string _name;
        [NonSerialized] internal bool _destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// A destroyed object equals null, as in the engine.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            Engine.Instantiate(original, parent, null, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Engine.Instantiate(original, null, position, rotation);

        public static void Destroy(Object obj, float t = 0) => Engine.Destroy(obj, t);
    }

    public class Sprite : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public class ScriptableObject : Object
    {
    }

    public class Material : Object
    {
        /// <summary>
        /// Has no effect in this stub. In Unity it switches the named shader pass on or off for
        /// rendering.
        /// </summary>
        public void SetShaderPassEnabled(string passName, bool enabled)
        {
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> _components = new List<Component>();
        [NonSerialized] internal bool _live;
        internal bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public string tag { get; set; } = "Untagged";
        public GameObject gameObject => this;
        public Transform transform => (Transform)_components[0];
        public bool activeSelf => _active;

        public bool activeInHierarchy =>
            _active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// No OnEnable or OnDisable is ever sent here, unlike Unity. Switching on only gives Awake
        /// to components that have not had it, and only on an object the Engine has made live.
        /// </summary>
        public void SetActive(bool value)
        {
            _active = value;
            if (value) Engine.Awaken(this);
        }

        public bool CompareTag(string value) => tag == value;
        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            // Awake runs only if the object is live through Engine.Load or Instantiate. Unity
            // calls Awake at once on a component added to any active object.
            Engine.Awaken(this);
            return component;
        }

        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
        }

        public static GameObject Find(string name) =>
            Engine.Live.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;
        [NonSerialized] internal bool _awoken, _started;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;

        public override string name
        {
            get => _gameObject.name;
            set => _gameObject.name = value;
        }

        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
    }

    /// <summary>
    /// Behaviour has no enabled flag in this stub, unlike Unity. Only the GameObject's active state
    /// or a destroy stops a component's messages.
    /// </summary>
    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    /// <summary>
    /// Local position, rotation and scale under a parent; world values compose the parent's
    /// position and rotation (scale is not composed).
    /// </summary>
    public class Transform : Component
    {
        [NonSerialized] private Transform _parent;
        [NonSerialized] internal readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent => _parent;

        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent is null
                ? value
                : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent is null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 oldPosition = position;
            Quaternion oldRotation = rotation;
            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);
            if (!worldPositionStays) return;
            position = oldPosition;
            rotation = oldRotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
    }

    public class SphereCollider : Collider
    {
    }

    /// <summary>
    /// The body that Move carries; the ground is the plane y = 0.
    /// </summary>
    public class CharacterController : Collider
    {
        /// <summary>
        /// Unity reports contact found during the last Move. Here it is true whenever the position
        /// is at or below y = 1e-4, whether Move ran or not.
        /// </summary>
        public bool isGrounded => transform.position.y <= 1e-4f;

        public void Move(Vector3 motion)
        {
            Vector3 next = transform.position + motion;
            if (next.y < 0) next.y = 0;
            transform.position = next;
        }
    }

    /// <summary>
    /// Moved by its velocity each step, after FixedUpdate.
    /// </summary>
    public class Rigidbody : Component
    {
        /// <summary>
        /// No gravity, drag or collisions act on this body, unlike Unity, where a rigidbody falls
        /// under gravity by default.
        /// </summary>
        public Vector3 velocity { get; set; }
    }

    /// <summary>
    /// No sound is made; a source that doesn't loop counts as playing for a second, its stand-in
    /// clip's length.
    /// </summary>
    public class AudioSource : Behaviour
    {
        [NonSerialized] private bool _playing;
        [NonSerialized] private float _startTime;

        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public bool isPlaying => _playing && (loop || Time.time < _startTime + 1f);

        public void Play()
        {
            _playing = true;
            _startTime = Time.time;
        }

        public void Stop() => _playing = false;

        private void Awake()
        {
            if (playOnAwake) Play();
        }
    }

    /// <summary>
    /// No animation runs here: parameters and triggers are accepted and have no effect.
    /// </summary>
    public class Animator : Behaviour
    {
        /// <summary>
        /// Uses string.GetHashCode, which .NET randomizes per process. The ids differ from Unity's
        /// fixed hashes and agree only within one run.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();

        public void SetTrigger(string name)
        {
        }

        public void SetFloat(int id, float value)
        {
        }
    }

    public class ParticleSystem : Component
    {
        private float _rateOverDistanceMultiplier = 1;

        public EmissionModule emission => new EmissionModule(this);

        /// <summary>
        /// A handle whose writes reach its particle system, even through a copy.
        /// </summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            public float rateOverDistanceMultiplier
            {
                get => _system._rateOverDistanceMultiplier;
                set => _system._rateOverDistanceMultiplier = value;
            }
        }
    }

    public class MeshRenderer : Component
    {
        public Material material { get; set; } = new Material();
    }

    /// <summary>
    /// Its rays fall straight down onto the ground point (x, 0, y) of a screen point.
    /// </summary>
    public class Camera : Behaviour
    {
        public static Camera main => Engine.Live.Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        public Ray ScreenPointToRay(Vector3 pos) => new Ray(new Vector3(pos.x, 10, pos.y), Vector3.down);
    }

    /// <summary>
    /// The host's part: the live objects, their messages by name (the most derived declaration),
    /// the step loop, coroutines, copies, delayed destroys and the contacts the host reports.
    /// </summary>
    public static class Engine
    {
        private const float Epsilon = 1e-4f;
        private static readonly List<GameObject> _live = new List<GameObject>();
        private static readonly List<Routine> _routines = new List<Routine>();
        private static readonly List<(Object Target, float Due)> _destroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods =
            new Dictionary<(Type, string), MethodInfo>();
        private static int _step;

        public static bool QuitRequested { get; internal set; }
        public static IReadOnlyList<GameObject> Live => _live.ToArray();

        /// <summary>
        /// Forgets every object, routine and tween, and sets the clock to 0.
        /// </summary>
        public static void Reset()
        {
            _live.Clear();
            _routines.Clear();
            _destroys.Clear();
            DOTween.Clear();
            _step = 0;
            Time.time = Time.deltaTime = 0;
            QuitRequested = false;
            Input.mousePosition = Vector3.zero;
        }

        /// <summary>
        /// Makes a scene live: every active object awakes, then starts.
        /// </summary>
        public static void Load(params GameObject[] roots)
        {
            foreach (var root in roots) Register(root);
            foreach (var root in roots) Awaken(root);
            StartAll();
        }

        /// <summary>
        /// One step of dt seconds: Start, FixedUpdate, rigidbodies, Update, tweens, coroutines,
        /// due destroys.
        /// </summary>
        public static void Step(float dt)
        {
            _step++;
            Time.deltaTime = dt;
            Time.time += dt;
            StartAll();
            // FixedUpdate is sent exactly once per Step, whatever dt is. Unity runs it on its own
            // fixed timestep, zero or more times per frame.
            Send("FixedUpdate");
            foreach (var body in Components().OfType<Rigidbody>()) body.transform.position += body.velocity * dt;
            Send("Update");
            DOTween.Step(dt);
            foreach (var routine in _routines.ToArray())
                if (routine.AfterStep < _step && Time.time >= routine.ResumeAt - Epsilon) Advance(routine);
            foreach (var destroy in _destroys.ToArray())
            {
                if (Time.time < destroy.Due - Epsilon) continue;
                _destroys.Remove(destroy);
                DestroyNow(destroy.Target);
            }
        }

        /// <summary>
        /// Trigger messages reach both objects while both colliders are enabled and active.
        /// </summary>
        public static void Touch(Collider a, Collider b) => Contact(a, b, "OnTriggerEnter");

        public static void Leave(Collider a, Collider b) => Contact(a, b, "OnTriggerExit");

        private static void Contact(Collider a, Collider b, string message)
        {
            if (!Touchable(a) || !Touchable(b)) return;
            foreach (var component in a.gameObject._components.ToArray()) Call(component, message, b);
            foreach (var component in b.gameObject._components.ToArray()) Call(component, message, a);
        }

        private static bool Touchable(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        internal static void Awaken(GameObject gameObject)
        {
            if (!gameObject._live || !gameObject.activeInHierarchy) return;
            foreach (var component in gameObject._components.ToArray())
            {
                if (component._awoken) continue;
                component._awoken = true;
                Call(component, "Awake");
            }
            foreach (var child in gameObject.transform._children.ToArray()) Awaken(child.gameObject);
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { Owner = owner, Body = body };
            _routines.Add(routine);
            Advance(routine);
        }

        /// <summary>
        /// Drops the owner, so Advance ends these coroutines as it does a destroyed owner's.
        /// </summary>
        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var routine in _routines.Where(r => r.Owner == owner)) routine.Owner = null;
        }

        /// <summary>
        /// A copy of the whole hierarchy, references into the original pointing at the copy; it
        /// awakes at once.
        /// </summary>
        internal static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion rotation)
            where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = Copy(source, copies);
            copy.name = source.name + "(Clone)";
            foreach (var pair in copies)
                if (pair.Key is Component component) CopyFields(component, (Component)pair.Value, copies);
            if (parent != null) copy.transform.SetParent(parent, false);
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation;
            }
            Register(copy);
            Awaken(copy);
            return (T)copies[original];
        }

        internal static void Destroy(Object target, float delay)
        {
            if (target is null || target._destroyed) return;
            _destroys.Add((target, Time.time + delay));
        }

        private static GameObject Copy(GameObject source, Dictionary<object, object> copies)
        {
            var copy = new GameObject(source.name) { tag = source.tag, _active = source._active };
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            foreach (var component in source._components.Skip(1))
            {
                var twin = (Component)Activator.CreateInstance(component.GetType());
                copy.Attach(twin);
                copies[component] = twin;
            }
            foreach (var child in source.transform._children)
                Copy(child.gameObject, copies).transform.SetParent(copy.transform, false);
            return copy;
        }

        /// <summary>
        /// Copies the serialized fields: public or [SerializeField] ones, and the engine's own state.
        /// </summary>
        private static void CopyFields(Component from, Component to, Dictionary<object, object> copies)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                     BindingFlags.DeclaredOnly;
            for (Type type = from.GetType(); type != typeof(Object); type = type.BaseType)
            foreach (var field in type.GetFields(all))
            {
                if (field.IsDefined(typeof(NonSerializedAttribute)) || !(field.IsPublic || field.IsDefined(typeof(SerializeField)) ||
                                               type.Assembly == typeof(Engine).Assembly)) continue;
                object value = field.GetValue(from);
                field.SetValue(to, value != null && copies.TryGetValue(value, out var copy) ? copy : value);
            }
        }

        private static void Register(GameObject gameObject)
        {
            gameObject._live = true;
            _live.Add(gameObject);
            foreach (var child in gameObject.transform._children) Register(child.gameObject);
        }

        private static void DestroyNow(Object target)
        {
            if (target._destroyed) return;
            target._destroyed = true;
            // Destroying a component here only marks it destroyed: it stays in its GameObject's
            // list and gets no OnDestroy. Unity removes it and calls its OnDestroy.
            if (!(target is GameObject gameObject)) return;
            foreach (var child in gameObject.transform._children.ToArray()) DestroyNow(child.gameObject);
            _live.Remove(gameObject);
            gameObject.transform.SetParent(null, false);
            foreach (var component in gameObject._components)
            {
                // Only OnDestroy is sent here. Unity first sends OnDisable to enabled behaviours
                // on an active object.
                Call(component, "OnDestroy");
                component._destroyed = true;
            }
        }

        private static IEnumerable<Component> Components() =>
            _live.Where(g => g.activeInHierarchy).SelectMany(g => g._components.ToArray()).ToArray();

        private static void StartAll()
        {
            foreach (var component in Components().Where(c => c._awoken && !c._started))
            {
                component._started = true;
                Call(component, "Start");
            }
        }

        private static void Send(string message)
        {
            foreach (var component in Components()) Call(component, message);
        }

        private static void Call(Component component, string message, params object[] args)
        {
            if (component._destroyed || !component._awoken) return;
            var key = (component.GetType(), message);
            if (!_methods.TryGetValue(key, out var method))
            {
                for (Type type = key.Item1; type != null && method == null; type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                                                     BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                _methods[key] = method;
            }
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        /// <summary>
        /// Runs a coroutine to its next yield: null waits a step, WaitForSeconds that much game time;
        /// a destroyed owner's coroutines stop.
        /// </summary>
        private static void Advance(Routine routine)
        {
            if (routine.Owner == null || !routine.Body.MoveNext())
            {
                _routines.Remove(routine);
                return;
            }
            routine.AfterStep = _step;
            routine.ResumeAt = routine.Body.Current is WaitForSeconds wait ? Time.time + wait.Seconds : 0;
        }

        private sealed class Routine
        {
            public MonoBehaviour Owner;
            public IEnumerator Body;
            public float ResumeAt;
            public int AfterStep;
        }
    }
}
