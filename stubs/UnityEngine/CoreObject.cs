// Stand-in for UnityEngine (Unity): Object with Unity's null semantics, Destroy at the end of the frame,
// Instantiate as fresh copies of a template, FindObjectsByType. Not Unity's code; written for this project's callers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Object gives Unity's null comparison, Destroy at the end of the frame and Instantiate by
    /// rebuilding a GameObject tree; this enum has only None, while Unity's also has InstanceID.
    /// </summary>
    public enum FindObjectsSortMode { None = 0 }

    public class Object
    {
        internal bool destroyed;        // really gone (end of frame): compares equal to null
        internal bool destroyPending;   // Destroy was called this frame
        string objName = "";

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return objName; }
        internal virtual void SetName(string value) { objName = value; }

        internal static bool Alive(Object o) { return (object)o != null && !o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !Alive(a), bNull = !Alive(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !Alive(this); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static void Destroy(Object obj)
        {
            if (!Alive(obj) || obj.destroyPending) return;
            obj.destroyPending = true;
            EngineLoop.QueueDestroy(obj);
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            var found = new List<T>();
            // Only components are searched, so asking for GameObject gives an empty array here,
            // while Unity returns the active GameObjects.
            foreach (Component c in EngineLoop.all)
                if (c is T t && !c.destroyed && c.gameObject.activeInHierarchy) found.Add(t);
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return Clone(original, false, default, default); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Clone(original, true, position, rotation);
        }

        static T Clone<T>(T original, bool place, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // Unity also copies other objects, such as a ScriptableObject; here they throw.
            if (!Alive(src)) throw new ArgumentException("Instantiate: the object to copy is null or not a GameObject/Component");
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(src, null, map);
            copy.name = src.name + "(Clone)";
            if (place) { copy.transform.position = position; copy.transform.rotation = rotation; }
            foreach (var pair in map)
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            if (copy.activeInHierarchy) EngineLoop.ActiveChanged(copy, true);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false, src.transform is RectTransform);
            go.active = src.activeSelf;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform] = go.transform;
            Transform t = go.transform, st = src.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            if (parent != null) t.Attach(parent);
            foreach (Component c in src.comps)
                if (!(c is Transform)) map[c] = go.AddComponentCore(c.GetType(), false);
            foreach (Transform child in st.children.ToArray()) CloneTree(child.gameObject, t, map);
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> copyFields = new Dictionary<Type, FieldInfo[]>();

        // Plain values and references to Unity objects are copied (references inside the copied tree point at the copy);
        // other references (lists, events, network variables) stay the fresh instance's own, from its field initialisers.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Transform) return;
            if (from is Behaviour fb) ((Behaviour)to).enabledFlag = fb.enabledFlag;
            if (!copyFields.TryGetValue(from.GetType(), out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                // Private fields that are not serialized are copied here, and lists, arrays and
                // [Serializable] classes are not, while Unity copies exactly the serialized
                // fields, those included.
                for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.FieldType.IsValueType || f.FieldType == typeof(string) || typeof(Object).IsAssignableFrom(f.FieldType)) list.Add(f);
                copyFields[from.GetType()] = fields = list.ToArray();
            }
            foreach (FieldInfo f in fields)
            {
                object v = f.GetValue(from);
                if (v is Object o && map.TryGetValue(o, out Object mapped)) v = mapped;
                f.SetValue(to, v);
            }
        }
    }
}
