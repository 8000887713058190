// Stand-in for the engine's serialized-field rules: which fields a component or asset serializes, filling the null
// ones with empty values at creation, and the deep copy Instantiate makes of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serialization
    {
        private const BindingFlags Declared =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Nesting depth of serialized plain classes the engine follows.</summary>
        private const int MaxDepth = 7;

        private static readonly Dictionary<Type, FieldInfo[]> s_serialized = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, FieldInfo[]> s_copied = new Dictionary<Type, FieldInfo[]>();

        private static bool IsCoreBase(Type t) =>
            t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
            || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(ValueType);

        private static bool IsStandIn(Type t) => t.Assembly == typeof(Object).Assembly;

        private static bool NotSerialized(FieldInfo f) => f.IsDefined(typeof(NonSerializedAttribute), false);

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>A plain class or struct of the game (or a stand-in type) marked [Serializable].</summary>
        private static bool IsSerializablePlain(Type t) =>
            !t.IsPrimitive && !t.IsEnum && !t.IsArray && !t.IsAbstract && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t)
            && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");

        /// <summary>A field type the engine serializes.</summary>
        private static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (IsList(t)) return IsElement(t.GetGenericArguments()[0]);
            return IsElement(t);
        }

        private static bool IsElement(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (IsStandIn(t) && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t)) || IsSerializablePlain(t);

        /// <summary>Public or [SerializeField] instance fields, not [NonSerialized] nor readonly, of a serializable
        /// type, along the class chain below the engine's base classes.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (!s_serialized.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t is not null && !IsCoreBase(t); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(Declared))
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !NotSerialized(f) && !f.IsInitOnly
                            && IsSerializableType(f.FieldType))
                            list.Add(f);
                s_serialized[type] = fields = list.ToArray();
            }
            return fields;
        }

        /// <summary>What Instantiate copies: the serialized fields, or for a stand-in type every instance field not
        /// marked [NonSerialized].</summary>
        private static FieldInfo[] CopiedFields(Type type)
        {
            if (!IsStandIn(type)) return SerializedFields(type);
            if (!s_copied.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t is not null && !IsCoreBase(t); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(Declared))
                        if (!NotSerialized(f)) list.Add(f);
                s_copied[type] = fields = list.ToArray();
            }
            return fields;
        }

        /// <summary>Fills serialized fields of array, List, string, AnimationCurve and [Serializable] class type that
        /// are null with empty values, and does the same inside serialized plain objects.</summary>
        internal static void Fill(object target, int depth = 0)
        {
            if (depth > MaxDepth) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value is null)
                {
                    if (t == typeof(string)) value = "";
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (IsList(t) || t == typeof(AnimationCurve) || (IsSerializablePlain(t) && !t.IsValueType)) value = New(t);
                    else continue;
                    f.SetValue(target, value);
                }
                if (IsSerializablePlain(t))
                {
                    Fill(value, depth + 1);
                    if (t.IsValueType) f.SetValue(target, value);
                }
            }
        }

        /// <summary>Copies the fields of source into target (same type), remapping references found in map.</summary>
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in CopiedFields(source.GetType()))
                f.SetValue(target, Copy(f.GetValue(source), map, depth));
        }

        /// <summary>Deep copy of arrays, Lists and serialized plain objects; engine objects remapped; the rest as is.</summary>
        private static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
                case Array a when a.Rank == 1:
                    {
                        Array r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth), i);
                        return r;
                    }
                case IList list when IsList(value.GetType()):
                    {
                        var r = (IList)New(value.GetType());
                        foreach (object item in list) r.Add(Copy(item, map, depth));
                        return r;
                    }
            }
            Type t = value.GetType();
            if ((IsSerializablePlain(t) || t == typeof(AnimationCurve)) && depth < MaxDepth)
            {
                object r = New(t);
                CopyFields(value, r, map, depth + 1);
                return r;
            }
            return value;
        }

        private static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) is not null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}
