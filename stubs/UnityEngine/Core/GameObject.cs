// Stand-in for the engine's scene object (UnityEngine.GameObject): components, activation, tag, layer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> m_components = new List<Component>();
        private Transform m_transform;
        private bool m_activeSelf = true;
        private bool m_prefabRoot;

        /// <summary>A live scene root (the constructor sends no message: only a Transform is added).</summary>
        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            Attach(m_transform);
        }

        internal string Tag { get; set; } = "Untagged";

        /// <summary>Marked by DontDestroyOnLoad.</summary>
        internal bool KeepOnLoad { get; set; }

        /// <summary>An asset (or a child of one): gets no messages and is not part of the scene.</summary>
        internal bool IsPrefab
        {
            get => m_prefabRoot || (m_transform.ParentRaw is not null && m_transform.ParentRaw.GameObjectRaw.IsPrefab);
            set => m_prefabRoot = value;
        }

        /// <summary>In the scene: neither destroyed nor part of an asset.</summary>
        internal bool IsLive => !IsDestroyed && !IsPrefab;

        internal List<Component> Components => m_components;

        public Transform transform => m_transform;

        public GameObject gameObject => this;

        public int layer { get; set; }

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy =>
            m_activeSelf && (m_transform.ParentRaw is null || m_transform.ParentRaw.GameObjectRaw.activeInHierarchy);

        /// <summary>Activating sends Awake (first time) and OnEnable down the hierarchy; deactivating sends
        /// OnDisable and stops the coroutines there.</summary>
        public void SetActive(bool value)
        {
            if (value == m_activeSelf) return;
            bool was = IsLive && activeInHierarchy;
            m_activeSelf = value;
            bool now = IsLive && activeInHierarchy;
            if (was && !now) CoreLoop.DeactivateTree(this);
            else if (!was && now) CoreLoop.ActivateTree(this);
        }

        internal void SetActiveRaw(bool value) => m_activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the components named by [RequireComponent] first, then the component; on an active live
        /// object Awake and OnEnable run at once.</summary>
        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in req.Types)
                    if (t is not null && GetComponent(t) is null) AddComponent(t);
            Component c = AddComponentRaw(type);
            Serialization.Fill(c);
            if (IsLive && activeInHierarchy) CoreLoop.Wake(c);
            return c;
        }

        /// <summary>Creates and attaches a component without messages; a Transform subtype replaces the Transform.</summary>
        internal Component AddComponentRaw(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(m_transform)) return m_transform;
                var t = (Transform)Activator.CreateInstance(type, true);
                t.GameObjectRaw = this;
                m_transform.ReplaceWith(t);
                m_components[CoreLoop.IndexOfRef(m_components, (Component)m_transform)] = t;
                CoreLoop.MarkDestroyed(m_transform);
                m_transform = t;
                return t;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        private void Attach(Component c)
        {
            c.GameObjectRaw = this;
            m_components.Add(c);
        }

        internal void RemoveComponent(Component c) => CoreLoop.RemoveRef(m_components, c);

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T t && !c.IsDestroyed) return t;
            return default;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (type.IsInstanceOfType(c) && !c.IsDestroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_components)
                if (c is T t && !c.IsDestroyed) list.Add(t);
            return list.ToArray();
        }

        /// <summary>The first T on this active object or its active descendants, depth first.</summary>
        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_components)
                if (c is T t && !c.IsDestroyed) list.Add(t);
            foreach (Transform child in go.m_transform.Children)
                Collect(child.GameObjectRaw, includeInactive, list);
        }

        /// <summary>The first T on this object or one of its ancestors.</summary>
        internal T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t is not null; t = t.ParentRaw)
            {
                T found = t.GameObjectRaw.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>Calls methodName (by name, any accessibility, 0 or 1 parameter) on every enabled behaviour here.</summary>
        internal void SendMessage(string methodName, object value = null)
        {
            foreach (Component c in m_components.ToArray())
                if (c is Behaviour b && b.enabled && !b.IsDestroyed) CoreLoop.SendByName(b, methodName, value);
        }
    }
}
