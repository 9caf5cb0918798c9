// Stand-in for the Unity engine (UnityEngine): Instantiate, the deep copy of a hierarchy with its serialized values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (ReferenceEquals(source, null) && original is Component)
            {
                source = ((Component)original).gameObject;
            }
            if (ReferenceEquals(source, null))
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            holdDepth++;
            try
            {
                List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
                root = CloneNode(source, null, map, pairs);
                foreach (KeyValuePair<Component, Component> pair in pairs)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
                root.name = source.name + "(Clone)";
                root.transform.position = position ?? source.transform.position;
                root.transform.rotation = rotation ?? source.transform.rotation;
            }
            finally
            {
                holdDepth--;
            }
            FlushHeld();
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneNode(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(source.name);
            go.SetActiveQuietly(source.activeSelf);
            go.layer = source.layer;
            go.tag = source.tag;
            go.transform.CopyLocal(source.transform);
            if (!ReferenceEquals(parent, null))
            {
                go.transform.parentTransform = parent;
                parent.children.Add(go.transform);
            }
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.ToArray())
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component copy = CreateComponent(c.GetType());
                Behaviour behaviour = copy as Behaviour;
                if (!ReferenceEquals(behaviour, null))
                {
                    behaviour.SetEnabledQuietly(((Behaviour)c).enabled);
                }
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
                Attach(go, copy);
            }
            foreach (Transform child in source.transform.children.ToArray())
            {
                if (!child.destroyed)
                {
                    CloneNode(child.owner, go.transform, map, pairs);
                }
            }
            return go;
        }

        // Copies what Unity would serialize: public or [SerializeField] fields of the script's own classes
        // (every field of the engine's and plug-ins' stand-in classes), deep for arrays, lists and
        // [Serializable] classes; a reference into the cloned hierarchy points at its copy. Other fields keep
        // the values the new instance's constructor gave them.
        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!IsSerialized(f))
                    {
                        continue;
                    }
                    object value;
                    if (TryCopyValue(f.GetValue(source), map, 0, out value))
                    {
                        f.SetValue(target, value);
                    }
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            // A public readonly field passes this test and is copied, while Unity's serializer
            // skips readonly fields altogether.
            if (f.IsNotSerialized || f.IsInitOnly && !f.IsPublic)
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.DeclaringType.Assembly == typeof(Object).Assembly;
        }

        static bool TryCopyValue(object value, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            // A null reference stays null in the copy, where Unity's serializer would fill a null
            // field of a [Serializable] class with a new default instance.
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return true;
            }
            Object engineObject = value as Object;
            if (!ReferenceEquals(engineObject, null))
            {
                Object mapped;
                if (map.TryGetValue(engineObject, out mapped))
                {
                    copy = mapped;
                }
                return true;
            }
            if (depth > 7 || value is Delegate)
            {
                return false;
            }
            Array array = value as Array;
            if (array != null)
            {
                // Arrays of more than one dimension are shallow-cloned here. Unity does not
                // serialize them, so its copy would keep the constructor's value.
                if (array.Rank != 1)
                {
                    copy = array.Clone();
                    return true;
                }
                Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item;
                    TryCopyValue(array.GetValue(i), map, depth + 1, out item);
                    newArray.SetValue(item, i);
                }
                copy = newArray;
                return true;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object element in (IList)value)
                {
                    object item;
                    // Elements that are themselves lists or arrays are deep-copied too, though
                    // Unity serializes no list or array whose elements are lists or arrays.
                    TryCopyValue(element, map, depth + 1, out item);
                    list.Add(item);
                }
                copy = list;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && !type.IsPrimitive)
            {
                object instance;
                try
                {
                    instance = Activator.CreateInstance(type, true);
                }
                catch (Exception)
                {
                    instance = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                }
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        {
                            continue;
                        }
                        object fieldCopy;
                        if (TryCopyValue(f.GetValue(value), map, depth + 1, out fieldCopy))
                        {
                            f.SetValue(instance, fieldCopy);
                        }
                    }
                }
                copy = instance;
                return true;
            }
            return false;
        }
    }
}
