// Stand-in for Unity 4's serialization: the defaults a new component's serialized fields get, and
// Instantiate's deep clone of a GameObject with its serialized fields pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    static class Serialization
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The fields Unity serializes: public or [SerializeField], not [NonSerialized], of a serializable type.</summary>
        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized && IsSerializable(f.FieldType))
                        yield return f;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
            return IsElement(t);
        }

        static bool IsElement(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Namespace == "UnityEngine") || IsPlainSerializable(t);
        }

        static bool IsPlainSerializable(Type t)
        {
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t)
                && !typeof(IEnumerable).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null;
        }

        public static void ApplyDefaults(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object value = f.GetValue(target);
                Type t = f.FieldType;
                if (value == null)
                {
                    if (t == typeof(string)) f.SetValue(target, "");
                    else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                    else if (t.IsGenericType) f.SetValue(target, Activator.CreateInstance(t));
                    else if (IsPlainSerializable(t)) f.SetValue(target, value = Activator.CreateInstance(t));
                }
                if (value != null && IsPlainSerializable(t)) ApplyDefaults(value, depth + 1);
            }
        }

        /// <summary>Copies a serialized value, pointing references into the original hierarchy at their copies.</summary>
        public static object Copy(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (type.IsArray)
            {
                var source = (Array)value;
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++) array.SetValue(Copy(source.GetValue(i), type.GetElementType(), map), i);
                return array;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(Copy(item, type.GetGenericArguments()[0], map));
                return copy;
            }
            if (IsPlainSerializable(type))
            {
                object copy = Activator.CreateInstance(type);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }

        public static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map));
        }
    }

    static class Cloner
    {
        public static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            // Any other Object comes back as the same instance here, while Unity's Instantiate
            // returns a new copy of it.
            if (!(original is GameObject) && !(original is Component)) return original;
            GameObject source = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            bool wasLoading = Engine.loading, wasPrefab = Engine.creatingPrefabs;
            Engine.loading = true;
            Engine.creatingPrefabs = false;
            GameObject clone;
            try
            {
                clone = CloneTree(source, null, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform))
                        Serialization.CopyFields(from, pair.Value, map);
            }
            finally
            {
                Engine.loading = wasLoading;
                Engine.creatingPrefabs = wasPrefab;
            }
            clone.name = source.name + "(Clone)";
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            Engine.Refresh(clone);
            return original is Component ? map[original] : clone;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            map[source] = go;
            map[source.transform] = go.transform;
            go.SetActive(source.activeSelf);
            Transform t = go.transform, s = source.transform;
            t.localPosition = s.localPosition;
            t.localScale = s.localScale;
            t.localRotation = s.localRotation;
            if (parent != null) t.parent = parent;
            foreach (Component c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = go.Attach(copy);
            }
            foreach (Transform child in s.children.ToArray()) CloneTree(child.gameObject, t, map);
            return go;
        }
    }
}
