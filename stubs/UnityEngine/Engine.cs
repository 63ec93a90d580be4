// Stand-in for the game engine (UnityEngine): the object life cycle, the frame loop and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs the message methods the way the engine does: Awake and OnEnable when a component comes
    /// alive on an active object, Start before its first update, FixedUpdate/Update/LateUpdate/OnGUI
    /// each step, and deferred destruction at the end of the step.
    /// </summary>
    internal static class Engine
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Component> pendingStart = new List<Component>();
        private static readonly List<KeyValuePair<float, Object>> pendingDestroy = new List<KeyValuePair<float, Object>>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static int sequence;
        private static GameObject prefabRoot;

        internal static int NextSequence() => ++sequence;

        internal static IEnumerable<GameObject> Objects => objects;

        /// <summary>Inactive holder for assets, so their components stay asleep until instantiated.</summary>
        internal static Transform PrefabRoot
        {
            get
            {
                // Unity keeps prefab assets outside every scene. Here they are ordinary objects
                // under one inactive root, and ClearScene skips that root only because it is
                // marked persistent.
                if (!prefabRoot)
                {
                    prefabRoot = new GameObject("Prefabs");
                    prefabRoot.SetActive(false);
                    prefabRoot.persistent = true;
                }
                return prefabRoot.transform;
            }
        }

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void AttachTransform(GameObject go, Transform transform)
        {
            transform.gameObject = go;
            transform.sequence = NextSequence();
            go.transform = transform;
            go.components.Add(transform);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = go;
            component.sequence = NextSequence();
            go.components.Add(component);
            if (go.activeInHierarchy) Activate(component);
            return component;
        }

        internal static void Send(Component component, string message)
        {
            Type type = component.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null && t != typeof(Component); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine("Exception in " + type.Name + "." + message + ": " + e.InnerException);
                if (ThrowExceptions) throw e.InnerException;
            }
        }

        /// <summary>Tests rethrow script exceptions; the engine itself only logs them.</summary>
        internal static bool ThrowExceptions;

        private static void Activate(Component component)
        {
            if (component.destroyed) return;
            if (!component.awoken)
            {
                component.awoken = true;
                Send(component, "Awake");
            }
            if (component is Behaviour behaviour && behaviour.enabled && !component.enableCalled && !component.destroyed && component.gameObject.activeInHierarchy)
            {
                component.enableCalled = true;
                Send(component, "OnEnable");
                if (!component.started) pendingStart.Add(component);
            }
        }

        private static void Deactivate(Component component)
        {
            if (!component.enableCalled) return;
            component.enableCalled = false;
            Send(component, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!behaviour.gameObject || !behaviour.gameObject.activeInHierarchy) return;
            if (behaviour.enabled) Activate(behaviour);
            else Deactivate(behaviour);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeSelfValue == value) return;
            bool wasActive = go.activeInHierarchy;
            go.activeSelfValue = value;
            HierarchyChanged(go, wasActive);
        }

        internal static void HierarchyChanged(GameObject go, bool wasActive)
        {
            bool nowActive = go.activeInHierarchy;
            if (wasActive == nowActive) return;
            foreach (GameObject child in Flatten(go))
            {
                if (child != go && !child.activeSelfValue) continue;
                foreach (Component c in child.components.ToArray())
                {
                    if (nowActive) Activate(c);
                    else Deactivate(c);
                }
            }
        }

        /// <summary>The object and every descendant whose own active flag does not hide it.</summary>
        private static List<GameObject> Flatten(GameObject go)
        {
            List<GameObject> list = new List<GameObject> { go };
            for (int i = 0; i < list.Count; i++)
            {
                foreach (Transform child in list[i].transform.children)
                {
                    if (child.gameObject.activeSelfValue) list.Add(child.gameObject);
                }
            }
            return list;
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (!obj) return;
            pendingDestroy.Add(new KeyValuePair<float, Object>(Time.time + Mathf.Max(0f, delay), obj));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                List<GameObject> all = new List<GameObject>();
                CollectAll(go, all);
                if (go.activeInHierarchy)
                {
                    foreach (GameObject g in all)
                    {
                        foreach (Component c in g.components.ToArray()) Deactivate(c);
                    }
                }
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c.awoken && !c.destroyed) Send(c, "OnDestroy");
                        c.destroyed = true;
                    }
                    g.destroyed = true;
                    objects.Remove(g);
                }
                if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
            }
            else if (obj is Component component)
            {
                Deactivate(component);
                if (component.awoken) Send(component, "OnDestroy");
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void CollectAll(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform.children) CollectAll(child.gameObject, all);
        }

        /// <summary>Destroys every scene object that is not kept across loads.</summary>
        internal static void ClearScene()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go && go.transform.parent == null && !go.persistent) DestroyNow(go);
            }
            pendingDestroy.Clear();
        }

        internal static void Step(float dt)
        {
            Time.deltaTime = dt;
            Time.fixedDeltaTime = dt;
            Time.time += dt;
            Time.unscaledTime += dt;
            RunStarts();
            // FixedUpdate runs exactly once per step, with fixedDeltaTime equal to dt. Unity runs
            // it on its own fixed interval, zero or more times per frame. Time and unscaledTime
            // both advance by the same dt, because no time scale is applied here.
            Run("FixedUpdate");
            RunStarts();
            Run("Update");
            Run("LateUpdate");
            GUI.BeginFrame();
            // OnGUI is sent once per step here. Unity calls it several times per frame, once for
            // each GUI event such as layout and repaint.
            Run("OnGUI");
            FlushDestroy();
        }

        private static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                Component[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (Component c in batch)
                {
                    if (c.started || c.destroyed || !((Behaviour)c).isActiveAndEnabled) continue;
                    c.started = true;
                    Send(c, "Start");
                }
            }
        }

        private static void Run(string message)
        {
            List<Behaviour> live = new List<Behaviour>();
            foreach (GameObject go in objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    if (c is Behaviour b && b.enabled && c.started && !c.destroyed) live.Add(b);
                }
            }
            // Behaviours with the same execution order run in creation order, an order Unity does
            // not promise.
            foreach (Behaviour b in live.OrderBy(ExecutionOrder).ThenBy(b => b.sequence))
            {
                if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy) Send(b, message);
            }
        }

        private static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();

        private static int ExecutionOrder(Component c)
        {
            Type type = c.GetType();
            if (!orders.TryGetValue(type, out int order))
            {
                DefaultExecutionOrder attribute = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                order = attribute != null ? attribute.order : 0;
                orders[type] = order;
            }
            return order;
        }

        internal static void FlushDestroy()
        {
            for (int i = 0; i < pendingDestroy.Count; i++)
            {
                if (pendingDestroy[i].Key > Time.time + 1e-4f) continue;
                Object obj = pendingDestroy[i].Value;
                pendingDestroy.RemoveAt(i--);
                DestroyNow(obj);
            }
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component)) return original.CloneAsset().Renamed(original.name + "(Clone)");

            GameObject source = original is Component comp ? comp.gameObject : (GameObject)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> created = new List<GameObject>();
            GameObject clone = CopyHierarchy(source, map, created);
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            t.localPositionValue = source.transform.localPositionValue;
            t.localRotationValue = source.transform.localRotationValue;
            t.localScaleValue = source.transform.localScaleValue;
            if (parent != null)
            {
                if (worldPositionStays)
                {
                    t.localPositionValue = source.transform.position;
                    t.localRotationValue = source.transform.rotation;
                    t.localScaleValue = source.transform.lossyScale;
                    t.parentTransform = null;
                    t.SetParentSilently(parent, true);
                }
                else
                {
                    t.SetParentSilently(parent, false);
                }
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            objects.AddRange(created);
            if (clone.activeInHierarchy)
            {
                foreach (GameObject go in Flatten(clone))
                {
                    foreach (Component c in go.components.ToArray()) Activate(c);
                }
            }
            return original is Component ? map[original] : clone;
        }

        private static Object Renamed(this Object obj, string newName)
        {
            obj.name = newName;
            return obj;
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map, List<GameObject> created)
        {
            Transform transform = (Transform)Activator.CreateInstance(source.transform.GetType(), true);
            GameObject copy = new GameObject(source.name, transform);
            copy.activeSelfValue = source.activeSelfValue;
            copy.layer = source.layer;
            created.Add(copy);
            map[source] = copy;
            map[source.transform] = transform;
            if (transform is RectTransform rect) CopyFields(source.transform, rect, map);
            transform.localPositionValue = source.transform.localPositionValue;
            transform.localRotationValue = source.transform.localRotationValue;
            transform.localScaleValue = source.transform.localScaleValue;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                cc.sequence = NextSequence();
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map, created);
                childCopy.transform.parentTransform = transform;
                transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        private static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType) &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f)) continue;
                    if (TryCopy(f.GetValue(from), f.FieldType, map, out object value)) f.SetValue(to, value);
                }
            }
        }

        /// <summary>Serialized values copy by value; references into the copied hierarchy point at the copies.</summary>
        private static bool TryCopy(object value, Type declared, Dictionary<Object, Object> map, out object result)
        {
            result = value;
            if (value == null) return true;
            Type type = value.GetType();
            if (value is Object obj)
            {
                if (map.TryGetValue(obj, out Object mapped)) result = mapped;
                return true;
            }
            if (type.IsPrimitive || type.IsEnum || value is string || value is Type) return true;
            if (type.IsArray)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    if (TryCopy(source.GetValue(i), type.GetElementType(), map, out object element)) copy.SetValue(element, i);
                }
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    TryCopy(item, type.GetGenericArguments()[0], map, out object element);
                    copy.Add(element);
                }
                result = copy;
                return true;
            }
            if (type.IsValueType)
            {
                object boxed = value;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType == typeof(string)) continue;
                    if (TryCopy(f.GetValue(boxed), f.FieldType, map, out object inner)) f.SetValue(boxed, inner);
                }
                result = boxed;
                return true;
            }
            if (type.IsSerializable)
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                result = copy;
                return true;
            }
            return false;
        }
    }

    internal static class TransformExtensions
    {
        /// <summary>Parents without running activation messages; the clone is activated as a whole afterwards.</summary>
        internal static void SetParentSilently(this Transform t, Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = t.localPositionValue;
            Quaternion worldRotation = t.localRotationValue;
            Vector3 worldScale = t.localScaleValue;
            t.parentTransform = parent;
            parent.children.Add(t);
            if (!worldPositionStays) return;
            t.position = worldPosition;
            t.rotation = worldRotation;
            Vector3 parentScale = parent.lossyScale;
            t.localScaleValue = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float fixedDeltaTime { get; internal set; } = 0.02f;
        public static float unscaledTime { get; internal set; }
    }
}
