// Stand-in for the Unity engine (UnityEngine): the scene's objects and the scripts' lifecycle (Awake, OnEnable, Destroy...).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        // While above zero (a scene being built, a hierarchy being cloned) Awake/OnEnable wait in heldBack.
        static int holdDepth;
        static readonly List<MonoBehaviour> heldBack = new List<MonoBehaviour>();

        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly HashSet<Object> pendingDestroySet = new HashSet<Object>(ReferenceEqualityComparer.Instance);

        internal static void Register(GameObject go)
        {
            sceneObjects.Add(go);
        }

        internal static Component CreateComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
            {
                throw new ArgumentException("AddComponent asking for invalid type " + type);
            }
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.owner = go;
            go.components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (!ReferenceEquals(mb, null) && !go.isPrefab)
            {
                behaviours.Add(mb);
                Refresh(mb);
            }
        }

        internal static void Refresh(MonoBehaviour mb)
        {
            GameObject go = mb.owner;
            if (mb.destroyed || ReferenceEquals(go, null) || go.isPrefab || go.destroyed)
            {
                return;
            }
            bool active = go.activeInHierarchy;
            if (!mb.awoken)
            {
                if (!active)
                {
                    return;
                }
                if (holdDepth > 0)
                {
                    if (!mb.awakeQueued)
                    {
                        mb.awakeQueued = true;
                        heldBack.Add(mb);
                    }
                    return;
                }
                mb.awoken = true;
                Call(mb, MethodsOf(mb).Awake, null);
                if (mb.destroyed)
                {
                    return;
                }
                active = go.activeInHierarchy;
            }
            bool shouldBeEnabled = active && mb.enabled;
            if (shouldBeEnabled && !mb.enabledState)
            {
                mb.enabledState = true;
                Call(mb, MethodsOf(mb).OnEnable, null);
            }
            else if (!shouldBeEnabled && mb.enabledState)
            {
                mb.enabledState = false;
                Call(mb, MethodsOf(mb).OnDisable, null);
            }
            if (!active)
            {
                StopAllCoroutines(mb);
            }
        }

        internal static void RefreshTree(GameObject root)
        {
            if (root.isPrefab)
            {
                return;
            }
            foreach (GameObject go in Subtree(root))
            {
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (!ReferenceEquals(mb, null))
                    {
                        Refresh(mb);
                    }
                }
            }
        }

        static void FlushHeld()
        {
            if (holdDepth > 0)
            {
                return;
            }
            while (heldBack.Count > 0)
            {
                MonoBehaviour[] waiting = heldBack.ToArray();
                heldBack.Clear();
                foreach (MonoBehaviour mb in waiting)
                {
                    mb.awakeQueued = false;
                    Refresh(mb);
                }
            }
        }

        static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> result = new List<GameObject>();
            AddSubtree(root.transform, result);
            return result;
        }

        static void AddSubtree(Transform t, List<GameObject> result)
        {
            result.Add(t.owner);
            foreach (Transform child in t.children.ToArray())
            {
                AddSubtree(child, result);
            }
        }

        internal static IEnumerable<Object> FindActive(Type type)
        {
            foreach (GameObject go in sceneObjects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static void DestroyDeferred(Object obj)
        {
            if (Object.IsNull(obj) || pendingDestroySet.Contains(obj))
            {
                return;
            }
            pendingDestroySet.Add(obj);
            pendingDestroy.Add(obj);
        }

        static void RunPendingDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                pendingDestroySet.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if (!ReferenceEquals(go, null))
            {
                DestroyGameObject(go);
            }
            else if (component is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (!ReferenceEquals(component, null))
            {
                DestroyComponent(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyGameObject(GameObject root)
        {
            if (root.beingDestroyed)
            {
                return;
            }
            List<GameObject> tree = Subtree(root);
            foreach (GameObject go in tree)
            {
                go.beingDestroyed = true;
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (!ReferenceEquals(mb, null) && mb.enabledState && !mb.destroyed)
                    {
                        mb.enabledState = false;
                        Call(mb, MethodsOf(mb).OnDisable, null);
                    }
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (!ReferenceEquals(mb, null) && mb.awoken && !mb.destroyed)
                    {
                        Call(mb, MethodsOf(mb).OnDestroy, null);
                    }
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (!ReferenceEquals(mb, null))
                    {
                        StopAllCoroutines(mb);
                    }
                    c.destroyed = true;
                }
                go.destroyed = true;
            }
            Transform parent = root.transform.parentTransform;
            if (!ReferenceEquals(parent, null))
            {
                parent.children.Remove(root.transform);
            }
            sceneObjects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (!ReferenceEquals(mb, null))
            {
                if (mb.enabledState)
                {
                    mb.enabledState = false;
                    Call(mb, MethodsOf(mb).OnDisable, null);
                }
                if (mb.awoken && !mb.destroyed)
                {
                    Call(mb, MethodsOf(mb).OnDestroy, null);
                }
                StopAllCoroutines(mb);
                behaviours.Remove(mb);
            }
            c.destroyed = true;
            if (!ReferenceEquals(c.owner, null))
            {
                c.owner.components.Remove(c);
            }
        }

        internal sealed class ScriptMethods
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy;
            public MethodInfo OnApplicationQuit, OnLevelWasLoaded;
        }

        static readonly Dictionary<Type, ScriptMethods> scriptMethods = new Dictionary<Type, ScriptMethods>();
        static readonly Dictionary<string, MethodInfo[]> namedMethods = new Dictionary<string, MethodInfo[]>();

        static ScriptMethods MethodsOf(MonoBehaviour mb)
        {
            Type type = mb.GetType();
            ScriptMethods m;
            if (!scriptMethods.TryGetValue(type, out m))
            {
                m = new ScriptMethods();
                m.Awake = FindCallback(type, "Awake", null);
                m.OnEnable = FindCallback(type, "OnEnable", null);
                m.Start = FindCallback(type, "Start", null);
                m.Update = FindCallback(type, "Update", null);
                m.LateUpdate = FindCallback(type, "LateUpdate", null);
                m.FixedUpdate = FindCallback(type, "FixedUpdate", null);
                m.OnDisable = FindCallback(type, "OnDisable", null);
                m.OnDestroy = FindCallback(type, "OnDestroy", null);
                m.OnApplicationQuit = FindCallback(type, "OnApplicationQuit", null);
                m.OnLevelWasLoaded = FindCallback(type, "OnLevelWasLoaded", typeof(int));
                scriptMethods[type] = m;
            }
            return m;
        }

        static MethodInfo FindCallback(Type type, string name, Type parameterType)
        {
            foreach (MethodInfo m in MethodsNamed(type, name))
            {
                ParameterInfo[] p = m.GetParameters();
                if (p.Length == 0 || (parameterType != null && p.Length == 1 && p[0].ParameterType == parameterType))
                {
                    return m;
                }
            }
            return null;
        }

        static MethodInfo[] MethodsNamed(Type type, string name)
        {
            string key = type.AssemblyQualifiedName + ":" + name;
            MethodInfo[] found;
            if (namedMethods.TryGetValue(key, out found))
            {
                return found;
            }
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name == name && !m.IsAbstract && !m.ContainsGenericParameters && m.GetParameters().Length <= 1 && !Overridden(m, list))
                    {
                        list.Add(m);
                    }
                }
            }
            found = list.ToArray();
            namedMethods[key] = found;
            return found;
        }

        static bool Overridden(MethodInfo m, List<MethodInfo> moreDerived)
        {
            MethodInfo baseDefinition = m.GetBaseDefinition();
            foreach (MethodInfo d in moreDerived)
            {
                if (d.GetBaseDefinition() == baseDefinition && m.IsVirtual)
                {
                    return true;
                }
            }
            return false;
        }

        // Calls a script method, logging (not passing on) what it throws, as Unity does.
        static object Call(MonoBehaviour mb, MethodInfo method, object argument)
        {
            if (method == null)
            {
                return null;
            }
            object[] args = method.GetParameters().Length == 0 ? null : new object[] { argument };
            try
            {
                return method.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return null;
        }

        internal static void SendMessage(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                // Components are reached even when their game object is inactive; Unity does not
                // deliver SendMessage to inactive game objects.
                if (ReferenceEquals(mb, null) || mb.destroyed)
                {
                    continue;
                }
                MethodInfo target = null;
                MethodInfo withoutParameter = null;
                MethodInfo withParameter = null;
                foreach (MethodInfo m in MethodsNamed(mb.GetType(), methodName))
                {
                    ParameterInfo[] p = m.GetParameters();
                    if (p.Length == 0 && withoutParameter == null)
                    {
                        withoutParameter = m;
                    }
                    else if (p.Length == 1 && withParameter == null && Accepts(p[0].ParameterType, value))
                    {
                        withParameter = m;
                    }
                }
                if (hasValue)
                {
                    target = withParameter ?? withoutParameter;
                }
                else
                {
                    target = withoutParameter ?? withParameter;
                }
                if (target == null)
                {
                    continue;
                }
                received = true;
                object argument = value;
                if (target.GetParameters().Length == 1 && argument == null && target.GetParameters()[0].ParameterType.IsValueType)
                {
                    argument = Activator.CreateInstance(target.GetParameters()[0].ParameterType);
                }
                Call(mb, target, argument);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        static bool Accepts(Type parameterType, object value)
        {
            if (value == null)
            {
                return true;
            }
            return parameterType.IsInstanceOfType(value);
        }

        static object CallByName(MonoBehaviour mb, string methodName, object value, bool hasValue)
        {
            foreach (MethodInfo m in MethodsNamed(mb.GetType(), methodName))
            {
                int count = m.GetParameters().Length;
                if (count == (hasValue ? 1 : 0))
                {
                    return Call(mb, m, value);
                }
            }
            Debug.LogError("Method " + methodName + " not found on " + mb.GetType().Name);
            return null;
        }
    }
}
