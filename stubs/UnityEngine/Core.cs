// Stand-in for UnityEngine's object model (engine core), written from the mod's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        private static int _nextId;
        // Engine bookkeeping: never copied by Instantiate.
        public int _instanceId = ++_nextId;
        public string _name = "";
        public bool _destroyed;

        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => _instanceId;

        public static bool IsDead(Object o) => o is null || o._destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xd = IsDead(x), yd = IsDead(y);
            if (xd || yd) return xd && yd;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsDead(exists);
        public override bool Equals(object other) => other is null ? _destroyed : other is Object o && this == o;
        public override int GetHashCode() => _instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsDead(obj)) return;
            EngineLoop.QueueDestroy(obj, Time.time + t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (IsDead(obj)) return;
            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsDead(go)) return;
            // Unity only keeps root objects; a child is kept through its root.
            var root = go.transform.root.gameObject;
            root._persistent = true;
            root._scene = SceneManagement.Scene.DontDestroyOnLoadScene;
        }

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Cloner.Clone(original, parent, true, position, rotation);

        /// <summary>
        /// The sortMode argument is ignored in this stub, so asking for InstanceID does not sort
        /// anything. Results keep the order in which the objects are listed, while Unity sorts them
        /// by instance ID when InstanceID is given.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            var found = new List<T>();
            foreach (var go in EngineLoop.AllObjects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                if (go is T g) { found.Add(g); continue; }
                foreach (var c in go._components)
                    if (!c._destroyed && c is T t) found.Add(t);
            }
            return found.ToArray();
        }
        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsByType<T>(FindObjectsSortMode.None);
            return all.Length > 0 ? all[0] : null;
        }

        // Shallow copy for ScriptableObjects and other non-scene objects.
        public Object ShallowCloneInternal()
        {
            var copy = (Object)MemberwiseClone();
            copy._instanceId = ++_nextId;
            copy._destroyed = false;
            return copy;
        }
    }

    public class Component : Object
    {
        // Engine bookkeeping: never copied by Instantiate.
        public GameObject _gameObject;
        public bool _awoken, _live, _started;

        public Transform transform => _gameObject?.transform;
        public GameObject gameObject => _gameObject;
        public override string name { get => _gameObject?.name; set { if (_gameObject != null) _gameObject.name = value; } }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => _gameObject.GetComponentInParent<T>(includeInactive);
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        // Whether the engine treats this component as running (OnEnable sent, OnDisable pending).
        public virtual bool WantsLive => _gameObject != null && _gameObject.activeInHierarchy;
    }

    public class Behaviour : Component
    {
        public bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                EngineLoop.Refresh(this);
            }
        }
        public bool isActiveAndEnabled => _enabled && _gameObject != null && _gameObject.activeInHierarchy && !_destroyed;
        public override bool WantsLive => _enabled && base.WantsLive;
    }

    public class MonoBehaviour : Behaviour
    {
        public List<Coroutine> _coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (_destroyed || _gameObject == null || !_gameObject.activeInHierarchy)
            {
                Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            _coroutines.Add(co);
            co.Advance(); // Unity runs the body up to the first yield right away
            if (co._done) _coroutines.Remove(co);
            return co;
        }
        public void StopAllCoroutines()
        {
            foreach (var co in _coroutines) co._done = true;
            _coroutines.Clear();
        }
    }

    // Marks a private script field Instantiate copies.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }

    public sealed class GameObject : Object
    {
        // Engine bookkeeping: never copied by Instantiate.
        public List<Component> _components = new List<Component>();
        public bool _activeSelf = true;
        public bool _persistent;
        public SceneManagement.Scene _scene;

        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public Transform transform => (Transform)_components[0];
        public SceneManagement.Scene scene => _scene;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        public GameObject(string name, bool rectTransform)
        {
            _name = name;
            var t = rectTransform ? new RectTransform() : new Transform();
            t._gameObject = this;
            _components.Add(t);
            _scene = SceneManagement.SceneManager.GetActiveScene();
            EngineLoop.AllObjects.Add(this);
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed || !_activeSelf) return false;
                var p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed) return;
            _activeSelf = value;
            EngineLoop.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (_destroyed) return null;
            if (type == typeof(Transform)) return transform;
            if (typeof(RectTransform).IsAssignableFrom(type)) return ToRectTransform();
            var c = AddComponentRaw(type);
            EngineLoop.Refresh(c);
            return c;
        }
        public Component AddComponentRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            return c;
        }
        // Replaces the plain Transform by a RectTransform, keeping pose and hierarchy.
        public RectTransform ToRectTransform()
        {
            if (transform is RectTransform r) return r;
            var old = transform;
            var rt = new RectTransform { _gameObject = this };
            rt._localPosition = old._localPosition; rt._localRotation = old._localRotation; rt._localScale = old._localScale;
            rt._parent = old._parent; rt._children = old._children;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            foreach (var ch in rt._children) ch._parent = rt;
            _components[0] = rt;
            old._destroyed = true;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components) if (!c._destroyed && c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in _components) if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in _components) if (!c._destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && IsDead(o));
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) return;
            foreach (var c in go._components) if (!c._destroyed && c is T t) list.Add(t);
            foreach (var ch in go.transform._children.ToArray()) Collect(ch.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            var all = GetComponentsInParent<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t._parent)
            {
                var go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (var c in go._components) if (!c._destroyed && c is T x) list.Add(x);
            }
            return list.ToArray();
        }
    }

    public class Transform : Component, IEnumerable
    {
        // Engine bookkeeping: Instantiate copies the local pose itself.
        public Vector3 _localPosition = new Vector3(0f, 0f, 0f);
        public Quaternion _localRotation = Quaternion.identity;
        public Vector3 _localScale = new Vector3(1f, 1f, 1f);
        public Transform _parent;
        public List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        /// <summary>
        /// This stub multiplies the scales axis by axis and leaves rotation out. Unity takes
        /// lossyScale from the world matrix, so the two differ under a rotated parent that has
        /// uneven scale.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }

        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);
        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);
        public Vector3 forward { get => rotation * new Vector3(0f, 0f, 1f); set => rotation = Quaternion.LookRotation(value); }

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public Transform Find(string n)
        {
            // Unity's Find accepts a path "a/b/c" of direct children.
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var ch in t._children) if (ch.name == part) { next = ch; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is not null && p._destroyed) p = null;
            if (ReferenceEquals(p, _parent)) return;
            for (var a = p; a != null; a = a._parent) if (ReferenceEquals(a, this)) return; // no cycles
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p == null ? new Vector3(1f, 1f, 1f) : p.lossyScale;
                _localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (_gameObject != null) EngineLoop.RefreshTree(_gameObject);
        }
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public Vector3 TransformPoint(Vector3 p)
        {
            var q = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
            return _parent == null ? q : _parent.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = _parent == null ? p : _parent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(_localRotation) * (q - _localPosition);
            return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        /// <summary>
        /// In this stub anchoredPosition is just the x and y of localPosition. Unity measures
        /// anchoredPosition from the anchor reference point, so it differs from localPosition
        /// whenever the anchors do not sit at the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            set
            {
                var o = offsetMin; float dx = value.x - o.x, dy = value.y - o.y;
                sizeDelta = new Vector2(sizeDelta.x - dx, sizeDelta.y - dy);
                anchoredPosition = new Vector2(anchoredPosition.x + dx * (1f - pivot.x), anchoredPosition.y + dy * (1f - pivot.y));
            }
        }
        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
            set
            {
                var o = offsetMax; float dx = value.x - o.x, dy = value.y - o.y;
                sizeDelta = new Vector2(sizeDelta.x + dx, sizeDelta.y + dy);
                anchoredPosition = new Vector2(anchoredPosition.x + dx * pivot.x, anchoredPosition.y + dy * pivot.y);
            }
        }
        // Size = the parent's size times the anchor spread, plus sizeDelta.
        public Rect rect
        {
            get
            {
                float pw = 0f, ph = 0f;
                if (parent is RectTransform p) { var pr = p.rect; pw = pr.width; ph = pr.height; }
                float w = pw * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float h = ph * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        public float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        public Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        public bool _done;
        public double _resumeAt = double.NegativeInfinity;
        public Coroutine _waitFor;

        public Coroutine(MonoBehaviour owner, IEnumerator routine) { _stack.Push(routine); }

        // Runs the routine until its next yield (or the end); a yielded nested routine runs in place.
        public void Advance()
        {
            if (_done) return;
            if (Time._time + 1e-5 < _resumeAt) return;
            if (_waitFor != null && !_waitFor._done) return;
            _waitFor = null;
            while (true)
            {
                var top = _stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Messages.LogException(e);
                    _done = true;
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0) { _done = true; return; }
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w: _resumeAt = Time._time + w._seconds; return;
                    case IEnumerator nested: _stack.Push(nested); continue;
                    case Coroutine c: if (!c._done) { _waitFor = c; return; } continue;
                    default: return; // null and anything else: next frame
                }
            }
        }
    }

    public static class Time
    {
        public static double _time;
        /// <summary>
        /// In Unity, time, deltaTime and frameCount are read-only, but in this stub they can be
        /// set. Time is stored as a double in _time, which the coroutine waits compare against
        /// directly.
        /// </summary>
        public static float time { get => (float)_time; set => _time = value; }
        public static float deltaTime { get; set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; set; }
    }

    // Finds engine messages by name, most-derived declaration first, cached per type.
    public static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name, Type arg = null)
        {
            var key = (type, arg == null ? name : name + ":" + arg.Name);
            if (Cache.TryGetValue(key, out var m)) return m;
            var args = arg == null ? Type.EmptyTypes : new[] { arg };
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, args, null);
                if (m != null) break;
            }
            Cache[key] = m;
            return m;
        }

        public static void Send(Object target, string name, object arg = null, Type argType = null)
        {
            var m = Find(target.GetType(), name, argType);
            if (m == null) return;
            try
            {
                var result = m.Invoke(target, argType == null ? null : new[] { arg });
                // IEnumerator Start() and friends run as coroutines, like in Unity.
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
        }

        public static void LogException(Exception e) => Console.Error.WriteLine("[Unity] " + e);
    }
}
