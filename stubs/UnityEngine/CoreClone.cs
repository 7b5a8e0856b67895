// Stand-in for the Unity engine: Object.Instantiate (clones a hierarchy, remapping references into the clone).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                copy.name = original.name + "(Clone)";
                map[original] = copy;
                CopyFields(original, copy, typeof(Object), map);
                return copy;
            }
            Engine.sleepDepth++;
            GameObject root;
            try
            {
                var pairs = new List<(Component, Component)>();
                root = CloneTree(srcGo, null, map, pairs);
                root.name = srcGo.name + "(Clone)";
                root.transform.localPosition = srcGo.transform.position;
                root.transform.localScale = srcGo.transform.lossyScale;
                foreach (var (from, to) in pairs)
                {
                    CopyFields(from, to, from is MonoBehaviour ? typeof(MonoBehaviour) : from is Behaviour ? typeof(Behaviour) : typeof(Component), map);
                    if (from is Behaviour fb) ((Behaviour)to).SetEnabledRaw(fb.enabled);
                }
            }
            finally { Engine.sleepDepth--; }
            Engine.WakeClone(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name);
            go.activeSelfField = src.activeSelfField;
            map[src] = go;
            if (src.transform is RectTransform srt)
            {
                var rt = (RectTransform)go.AddComponent(typeof(RectTransform));
                rt.sizeDelta = srt.sizeDelta;
            }
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localScale = src.transform.localScale;
            map[src.transform] = go.transform;
            if (parent != null) { go.transform.parentField = parent; parent.children.Add(go.transform); }
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachNew(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.children)
                if (!child.destroyed) CloneTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        // Copies the instance fields declared below 'stop' in the class chain ([NonSerialized] ones excepted).
        static void CopyFields(object from, object to, Type stop, Dictionary<object, object> map)
        {
            // Unity's Instantiate copies only serialized fields, meaning public or
            // [SerializeField] fields of types Unity can serialize, so no dictionaries or
            // delegates. This stub copies every instance field below 'stop', private ones
            // included, and skips only those marked [NonSerialized]. Through CopyValue it also
            // copies dictionaries and keeps delegates by reference.
            for (Type t = from.GetType(); t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute))) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        // Objects inside the clone are remapped; lists, arrays, dictionaries and [Serializable] classes are copied.
        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType || v is Delegate) return v;
            if (map.TryGetValue(v, out var mapped)) return mapped;
            if (v is Object) return v;
            Type type = v.GetType();
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                map[v] = copy;
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && (v is IList || v is IDictionary))
            {
                var copy = Activator.CreateInstance(type);
                map[v] = copy;
                if (v is IList list) foreach (var item in list) ((IList)copy).Add(CopyValue(item, map));
                else foreach (DictionaryEntry e in (IDictionary)v) ((IDictionary)copy)[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(v is IEnumerable))
            {
                var copy = Activator.CreateInstance(type, true);
                map[v] = copy;
                CopyFields(v, copy, typeof(object), map);
                return copy;
            }
            return v;
        }
    }
}
