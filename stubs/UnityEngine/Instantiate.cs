// Stand-in for Unity's UnityEngine.Object.Instantiate (engine not available here): a deep copy of a GameObject tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public partial class Object
    {
        public static Object Instantiate(Object original) => Clone(original, null, false);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Clone(original, parent, instantiateInWorldSpace);

        // Copies the tree of the original's GameObject; the copy wakes up (Awake) once its fields are set.
        private static Object Clone(Object original, Transform parent, bool inWorldSpace)
        {
            // A null original fails here with a NullReferenceException, and a ScriptableObject
            // fails with an InvalidCastException. Unity throws an ArgumentException for null and
            // does copy a ScriptableObject.
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var copies = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            using (Engine.Build())
            {
                copy = CopyTree(source, copies);
                copy.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in copies)
                {
                    if (pair.Key is Component component && !(component is Transform)) CopyFields(component, pair.Value, copies);
                }
                Transform placed = copy.transform;
                if (parent is null || inWorldSpace) placed.localOffset = source.transform.position;
                if (!(parent is null)) placed.SetParent(parent, inWorldSpace);
            }
            return original is GameObject ? copy : copies[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(source.name);
            copy.active = source.activeSelf;
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            copy.transform.CopyLayout(source.transform);
            foreach (Component component in source.components)
            {
                if (!(component is Transform)) copies[component] = copy.AttachComponent(component.GetType());
            }
            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, copies).transform.Attach(copy.transform);
            }
            return copy;
        }

        // Serialized fields only (public, or [SerializeField]), from the component's class down to Behaviour.
        private static void CopyFields(object source, object copy, Dictionary<Object, Object> copies)
        {
            for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(field)) field.SetValue(copy, CopyValue(field.GetValue(source), copies));
                }
            }
        }

        // A UnityEvent is not copied: the copy keeps its own fresh one.
        private static bool IsSerialized(FieldInfo field) =>
            (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
            && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false)
            && !typeof(UnityEventBase).IsAssignableFrom(field.FieldType)
            && IsSerializable(field.FieldType);

        private static bool IsSerializable(Type type)
        {
            // Any struct passes here, even one of the scripts without [Serializable], so the copy
            // gets its value. Unity does not serialize such a struct, and the copy keeps its
            // default.
            if (type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            if (type.IsGenericType) return type.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(type.GetGenericArguments()[0]);
            return type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type);
        }

        // References into the copied tree point at the copy; lists and arrays are new collections.
        private static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            switch (value)
            {
                case Object reference:
                    return copies.TryGetValue(reference, out Object mapped) ? mapped : reference;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(CopyValue(array.GetValue(i), copies), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(CopyValue(item, copies));
                    return newList;
                // A [Serializable] class instance is returned as it is, so the original and the
                // copy share it. Unity gives the copy its own instance with the same field values.
                default:
                    return value;
            }
        }
    }
}
