// Stand-in for Unity's player loop and scene loading: Engine.Frame runs one frame (the loading's Destroy calls,
// Start, FixedUpdate, the physics step, Update, coroutines, then the frame's Destroy calls), Engine.Quit empties
// the world, Set fills a serialized field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private class Routine : Coroutine
        {
            public MonoBehaviour Owner;
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public int ReadyFrame;
            public float ReadyTime;
        }

        private const BindingFlags _all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Routine> _routines = new List<Routine>();
        private static readonly List<Object> _toDestroy = new List<Object>();

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            DestroyWaiting();
            var behaviours = Live().OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours.Where(b => !b.started && b.isActiveAndEnabled))
            {
                b.started = true;
                Send(b, "Start");
            }
            // FixedUpdate runs exactly once per Frame whatever deltaTime is, unlike Unity, which
            // runs it zero or more times per frame at a fixed timestep.
            foreach (var b in behaviours) if (b.isActiveAndEnabled) Send(b, "FixedUpdate");
            // The physics step here only adds each Rigidbody's kept torque to its angular
            // velocity, whereas Unity's step also moves bodies and resolves collisions.
            foreach (var rb in Live().OfType<Rigidbody>())
            {
                rb.angularVelocity += rb.keptTorque;
                rb.keptTorque = Vector3.zero;
            }
            // No LateUpdate is sent after Update, unlike Unity, which sends it to each active and
            // enabled behaviour every frame.
            foreach (var b in behaviours) if (b.isActiveAndEnabled) Send(b, "Update");
            foreach (var r in _routines.ToList())
            {
                if (r.Owner == null) _routines.Remove(r);
                else if (Time.frameCount >= r.ReadyFrame && Time.time >= r.ReadyTime && !Step(r)) _routines.Remove(r);
            }
            DestroyWaiting();
        }

        private static void DestroyWaiting()
        {
            while (_toDestroy.Count > 0)
            {
                var obj = _toDestroy[0];
                _toDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        /// <summary>Quits the application: OnApplicationQuit, then every object is destroyed.</summary>
        public static void Quit()
        {
            foreach (var b in Live().OfType<MonoBehaviour>().ToList()) Send(b, "OnApplicationQuit");
            foreach (var go in objects.Where(go => go.transform.parent == null).ToList()) DestroyNow(go);
            objects.Clear();
            _routines.Clear();
            _toDestroy.Clear();
            Time.time = Time.deltaTime = 0;
        }

        /// <summary>Sets a serialized field by name, as Unity's scene loading does.</summary>
        public static T Set<T>(this T target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, _all);
                if (info == null) continue;
                info.SetValue(target, value);
                return target;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        internal static IEnumerable<Component> Live()
            => objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.ToList()).Where(c => !c.destroyed);

        internal static IEnumerable<GameObject> Tree(GameObject root)
            => new[] { root }.Concat(root.transform.children.ToList().SelectMany(child => Tree(child.gameObject)));

        internal static void Send(object target, string message)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(message, _all, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try
                {
                    method.Invoke(target, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                return;
            }
        }

        internal static void Sync(Behaviour b)
        {
            if (b.destroyed) return;
            if (b.gameObject.activeInHierarchy && !b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.isActiveAndEnabled && !b.enableSent)
            {
                b.enableSent = true;
                Send(b, "OnEnable");
            }
            else if (!b.isActiveAndEnabled && b.enableSent)
            {
                b.enableSent = false;
                Send(b, "OnDisable");
            }
        }

        internal static void SyncTree(GameObject root)
        {
            foreach (var go in Tree(root))
                foreach (var b in go.components.OfType<Behaviour>().ToList()) Sync(b);
        }

        internal static void Destroy(Object obj)
        {
            // A destroyed ScriptableObject is only flagged, at once, and gets no OnDestroy
            // message, unlike in Unity, which sends it one.
            if (obj is ScriptableObject) obj.destroyed = true;
            else if (obj != null && !_toDestroy.Contains(obj)) _toDestroy.Add(obj);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                var tree = Tree(go).ToList();
                foreach (var c in tree.SelectMany(g => g.components).OfType<Behaviour>().ToList()) DestroyNow(c);
                foreach (var g in tree)
                {
                    g.destroyed = true;
                    foreach (var c in g.components) c.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parent?.children.Remove(go.transform);
                return;
            }
            var component = (Component)obj;
            if (component is Behaviour b)
            {
                b.enabled = false;
                if (b.awoken) Send(b, "OnDestroy");
            }
            component.destroyed = true;
            component.gameObject.components.Remove(component);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { Owner = owner };
            r.Stack.Push(routine);
            if (Step(r)) _routines.Add(r);
            return r;
        }

        // Runs a coroutine up to its next yield; false once it has finished.
        private static bool Step(Routine r)
        {
            while (r.Stack.Count > 0)
            {
                var top = r.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return false;
                }
                if (!more)
                {
                    r.Stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    r.Stack.Push(nested);
                    continue;
                }
                r.ReadyFrame = Time.frameCount + 1;
                r.ReadyTime = top.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
                return true;
            }
            return false;
        }

        internal static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>();
            var clone = CloneTree(source, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                CopyFields(pair.Key, pair.Value, map);
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(parent, false);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            clone.activeSelfValue = source.activeSelf;
            if (clone.activeInHierarchy) SyncTree(clone);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name) { layer = source.layer, activeSelfValue = false };
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            clone.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParent(clone.transform, false);
                childClone.activeSelfValue = child.gameObject.activeSelf;
            }
            return clone;
        }

        // Copies what Unity serializes: public and [SerializeField] fields, and the stand-ins' own state.
        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (var type = source.GetType(); type != null && type != typeof(Component) && type != typeof(object); type = type.BaseType)
            {
                bool own = type.Assembly == typeof(Engine).Assembly;
                foreach (var f in type.GetFields(_all))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!own && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (Copy(f.GetValue(source), map, out var value)) f.SetValue(target, value);
                }
            }
        }

        private static bool Copy(object value, Dictionary<object, object> map, out object copy)
        {
            copy = value;
            switch (value)
            {
                case null:
                case string _:
                    return true;
                case Object obj:
                    copy = map.TryGetValue(obj, out var mapped) ? mapped : obj;
                    return true;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(Copy(array.GetValue(i), map, out var e) ? e : null, i);
                    copy = newArray;
                    return true;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Copy(item, map, out var e2) ? e2 : null);
                    copy = newList;
                    return true;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type.Assembly == typeof(Engine).Assembly && type.IsValueType) return true;
            if (!type.IsValueType && !type.IsDefined(typeof(SerializableAttribute), false)) return false;
            copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return true;
        }
    }
}
