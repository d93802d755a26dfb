// Stand-in for UnityEngine (Unity): GameObject with its components, activation and component look-up.
// Not Unity's code; written for this project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps its components in one list, the Transform first, and registers each with EngineLoop so
    /// that Awake and OnEnable run at once for a MonoBehaviour added to an object active in the
    /// hierarchy; unlike Unity's GameObject it has no Find, CompareTag, SendMessage,
    /// GetComponentInChildren or GetComponentInParent.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal readonly bool template;    // loaded prefab: outside the scene, gets no messages
        internal bool active = true;
        public Transform transform { get; private set; }
        /// <summary>
        /// Any string is taken as a tag here, while Unity rejects a tag that is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
            : this(name, false, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool template, bool rect)
        {
            this.name = name;
            this.template = template;
            transform = rect ? new RectTransform() : new Transform();
            transform.go = this;
            comps.Add(transform);
            if (!template) EngineLoop.Register(transform);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => !template && active && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (activeInHierarchy != was) EngineLoop.ActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type) { return AddComponentCore(type, true); }

        internal Component AddComponentCore(Type type, bool messages)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (need != null && need != type && GetComponent(need) == null) AddComponentCore(need, messages);
            if (type == typeof(RectTransform) && !(transform is RectTransform)) UseRectTransform();
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            if (template) return c;
            EngineLoop.Register(c);
            if (messages && c is MonoBehaviour mb && activeInHierarchy) EngineLoop.Activate(mb);
            return c;
        }

        // A RectTransform replaces the plain Transform, keeping its place, children and local values.
        void UseRectTransform()
        {
            Transform old = transform;
            var rt = new RectTransform { go = this, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            rt.parentT = old.parentT;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
            rt.children.AddRange(old.children);
            foreach (Transform child in rt.children) child.parentT = rt;
            comps[comps.IndexOf(old)] = rt;
            transform = rt;
            old.destroyed = true;
            if (!template) EngineLoop.Register(rt);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in comps) if (c is T t && !c.destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in comps) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in comps) if (c is T t && !c.destroyed) found.Add(t);
            return found.ToArray();
        }
    }
}
