// Stand-in for the engine's player loop (UnityEngine): wakes a scene built in code, runs frames on one game clock,
// calls the scripts' messages by name, copies prefabs and destroys objects at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine: the start and the tests build a scene, wake it and advance frames.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, int> _orders = new Dictionary<Type, int>();

        /// <summary>
        /// Game time in seconds since the scene was woken.
        /// </summary>
        public static double Time { get; private set; }

        public static bool Playing { get; private set; }

        /// <summary>
        /// The root objects of the scene, bottom to top.
        /// </summary>
        public static IReadOnlyList<GameObject> Roots => roots;

        /// <summary>
        /// Awake and OnEnable for every active component built so far, in DefaultExecutionOrder.
        /// </summary>
        public static void Wake()
        {
            Playing = true;
            foreach (var behaviour in Collect(b => true))
            {
                Refresh(behaviour);
            }
        }

        /// <summary>
        /// Each frame advances the clock by exactly FrameTime, and FixedUpdate is never sent,
        /// whereas Unity's frame times vary and it calls FixedUpdate on its own fixed step.
        /// </summary>
        public static void Frame()
        {
            Time += FrameTime;
            foreach (var behaviour in Collect(b => b.isEnabled && !b.started))
            {
                if (behaviour.isEnabled && !behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (var behaviour in Collect(b => b.isEnabled && b.started))
            {
                if (behaviour.isEnabled)
                {
                    Send(behaviour, "Update");
                }
            }
            Cysharp.Threading.Tasks.UniTask.Step();
            DG.Tweening.DOTween.Step(FrameTime);
            foreach (var behaviour in Collect(b => b.isEnabled && b.started))
            {
                if (behaviour.isEnabled)
                {
                    Send(behaviour, "LateUpdate");
                }
            }
            while (_destroyQueue.Count > 0)
            {
                var queued = _destroyQueue.ToArray();
                _destroyQueue.Clear();
                foreach (var obj in queued)
                {
                    DestroyNow(obj);
                }
            }
            Canvas.Render();
        }

        /// <summary>
        /// Runs as many frames as the given game time takes.
        /// </summary>
        public static void Run(float seconds)
        {
            for (var i = 0; i < Math.Ceiling(seconds / FrameTime - 0.001); i++)
            {
                Frame();
            }
        }

        /// <summary>
        /// Destroys the whole scene at once and stops the clock, so another scene can be built.
        /// </summary>
        public static void Reset()
        {
            foreach (var root in roots.ToArray())
            {
                DestroyNow(root);
            }
            roots.Clear();
            _destroyQueue.Clear();
            DG.Tweening.DOTween.Clear();
            Cysharp.Threading.Tasks.UniTask.Clear();
            Time = 0;
            Playing = false;
        }

        private static List<Behaviour> Collect(Func<Behaviour, bool> pick)
        {
            var found = new List<Behaviour>();
            void Visit(GameObject go)
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                found.AddRange(go.components.OfType<Behaviour>().Where(pick));
                foreach (var child in go.transform.children)
                {
                    Visit(child.gameObject);
                }
            }
            foreach (var root in roots)
            {
                Visit(root);
            }
            return found.OrderBy(b => Order(b.GetType())).ToList();
        }

        private static int Order(Type type)
        {
            if (!_orders.TryGetValue(type, out var order))
            {
                order = _orders[type] = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
            }
            return order;
        }

        /// <summary>
        /// Brings a component's Awake, OnEnable and OnDisable in line with its object's activity.
        /// </summary>
        internal static void Refresh(Behaviour behaviour)
        {
            if (!Playing)
            {
                return;
            }
            if (!behaviour.awoken && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            var on = behaviour.awoken && !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
            if (on && !behaviour.isEnabled)
            {
                behaviour.isEnabled = true;
                Send(behaviour, "OnEnable");
            }
            else if (!on && behaviour.isEnabled)
            {
                behaviour.isEnabled = false;
                Send(behaviour, "OnDisable");
            }
        }

        internal static void Refresh(GameObject go)
        {
            foreach (var behaviour in go.components.OfType<Behaviour>().ToArray())
            {
                Refresh(behaviour);
            }
            foreach (var child in go.transform.children.ToArray())
            {
                Refresh(child.gameObject);
            }
        }

        private static void Send(Behaviour behaviour, string message)
        {
            var type = behaviour.GetType();
            if (!_messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(Object); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                _messages[(type, message)] = method;
            }
            try
            {
                // The returned value is dropped, so a Start written as an IEnumerator runs none of
                // its body here, whereas Unity runs such a Start as a coroutine.
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void DestroyAtFrameEnd(Object obj) => _destroyQueue.Add(obj);

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (var component in go.components.ToArray())
                {
                    Shutdown(component);
                }
                go.destroyed = true;
                go.transform.Attach(null);
            }
            else if (obj is Component component)
            {
                Shutdown(component);
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        private static void Shutdown(Component component)
        {
            if (component is Behaviour behaviour)
            {
                if (behaviour.isEnabled)
                {
                    behaviour.isEnabled = false;
                    Send(behaviour, "OnDisable");
                }
                if (behaviour.awoken)
                {
                    Send(behaviour, "OnDestroy");
                }
            }
            component.destroyed = true;
        }

        /// <summary>
        /// Copies the original's whole hierarchy with its serialized fields, pointing references inside
        /// the hierarchy at their copies, then wakes the copy under its parent.
        /// </summary>
        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component))
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            copy.transform.Attach(parent);
            return (T)map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject { name = source.name, activeSelf = source.activeSelf };
            map[source] = copy;
            foreach (var component in source.components)
            {
                var componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                componentCopy.gameObject = copy;
                copy.components.Add(componentCopy);
                map[component] = componentCopy;
            }
            copy.transform = (Transform)map[source.transform];
            foreach (var child in source.transform.children)
            {
                var childCopy = CopyHierarchy(child.gameObject, map).transform;
                childCopy._parent = copy.transform;
                copy.transform.children.Add(childCopy);
            }
            return copy;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsInitOnly && !field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField))) && IsSerializable(field.FieldType))
                    {
                        field.SetValue(to, CopyValue(field.GetValue(from), map));
                    }
                }
            }
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsGenericType)
            {
                return type.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(type.GetGenericArguments()[0]);
            }
            return (type.Attributes & TypeAttributes.Serializable) != 0 && type.Namespace?.StartsWith("System") != true;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case string:
                    return value;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(CopyValue(item, map));
                    }
                    return listCopy;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum)
            {
                return value;
            }
            var copy = RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
