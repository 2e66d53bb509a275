// Plain stand-in for the Unity engine: what Object.Instantiate does: copies a GameObject's whole tree
// (names, tags, layers, active flags, transforms, components) and their serialized fields, with
// references into the copied tree pointing at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

// [Serializable] / [NonSerialized] are read here as Unity reads them, not for formatter serialization.
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    internal static class Cloner
    {
        const int MaxDepth = 10;
        static readonly object Skip = new object();
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> plainCache = new Dictionary<Type, bool>();

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                // The copy keeps the original's name unchanged in this stub, unlike Unity, which
                // appends "(Clone)" to the name of an instantiated object.
                copy.name = original.name;
                CopyFields(original, copy, map, 0);
                return copy;
            }

            // 1. the objects and empty components, in the same tree shape, with no lifecycle yet
            List<GameObject> tree = Engine.Tree(source);
            foreach (GameObject src in tree)
            {
                // Every copied object keeps its source's name, the root too, whereas Unity gives
                // the root of the copy its name with "(Clone)" appended while the children keep
                // theirs.
                GameObject dst = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
                dst.tag = src.tag;
                dst.layer = src.layer;
                dst.SetActiveSilently(src.activeSelf);
                map[src] = dst;
                map[src.transform] = dst.transform;
                foreach (Component c in src.components)
                {
                    if (!(c is Transform)) map[c] = Engine.NewComponent(c.GetType(), dst);
                }
                if (src != source)
                {
                    Transform p = (Transform)map[src.transform.parent];
                    dst.transform._parent = p;
                    p.children.Add(dst.transform);
                }
            }

            // 2. serialized fields (the transforms' local values among them)
            foreach (GameObject src in tree)
            {
                foreach (Component c in src.components) CopyFields(c, (Object)map[c], map, 0);
            }

            // 3. placement
            GameObject root = (GameObject)map[source];
            Transform rt = root.transform, st = source.transform;
            if (parent != null)
            {
                rt._parent = parent;
                parent.children.Add(rt);
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (parent == null || worldPositionStays)
            {
                rt.position = st.position;
                rt.rotation = st.rotation;
                Vector3 s = st.lossyScale, ps = parent == null ? Vector3.one : parent.lossyScale;
                rt.localScale = new Vector3(ps.x == 0f ? 0f : s.x / ps.x, ps.y == 0f ? 0f : s.y / ps.y, ps.z == 0f ? 0f : s.z / ps.z);
            }

            // 4. Awake/OnEnable for what is active, as for any new object
            if (root.IsLive && root.activeInHierarchy) Engine.Activate(root);
            return (Object)map[original];
        }

        /// <summary>Fields Unity saves: all but [NonSerialized] for the engine's own types; public or
        /// [SerializeField] (not readonly) for the game's.</summary>
        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (!engine && (f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)))) continue;
                    list.Add(f);
                }
            }
            fields = list.ToArray();
            fieldCache[type] = fields;
            return fields;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
            {
                object v = CopyValue(f.GetValue(src), map, depth + 1);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object copy) ? copy : o;
            Type t = v.GetType();
            if (IsPlain(t)) return v;
            if (depth > MaxDepth) return Skip;
            if (t.IsValueType)
            {
                // v is a fresh box of the struct (GetValue copies it), so its fields can be set in place
                CopyFields(v, v, map, depth);
                return v;
            }
            if (t.IsArray)
            {
                Array a = (Array)v;
                // Arrays of more than one dimension are cloned shallowly here, while Unity does
                // not serialize them, so Unity's Instantiate does not carry their contents into
                // the copy.
                if (a.Rank != 1) return a.Clone();
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CopyValue(a.GetValue(i), map, depth + 1);
                    if (e != Skip) n.SetValue(e, i);
                }
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                {
                    object e = CopyValue(item, map, depth + 1);
                    n.Add(e == Skip ? null : e);
                }
                return n;
            }
            if ((t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t))
            {
                object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, n, map, depth);
                return n;
            }
            return Skip;
        }

        /// <summary>Copied as is: primitives, enums, strings and structs made only of those.</summary>
        static bool IsPlain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (!t.IsValueType) return false;
            if (plainCache.TryGetValue(t, out bool plain)) return plain;
            plainCache[t] = true;
            plain = true;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!IsPlain(f.FieldType)) { plain = false; break; }
            }
            plainCache[t] = plain;
            return plain;
        }
    }
}
