// Stand-in for the engine's base object (UnityEngine.Object): null rule, names, ids, Instantiate, Destroy.
namespace UnityEngine
{
    public class Object
    {
        private string m_name;
        private int m_id;

        internal Object()
        {
            CoreLoop.Register(this);
        }

        /// <summary>Set once the object is destroyed; it then compares equal to null.</summary>
        internal bool IsDestroyed { get; set; }

        /// <summary>Destroy was called; it happens at the end of the frame.</summary>
        internal bool DestroyQueued { get; set; }

        internal int Id
        {
            get => m_id;
            set => m_id = value;
        }

        /// <summary>A component shares its GameObject's name.</summary>
        public string name
        {
            get => this is Component c && c.GameObjectRaw is not null ? c.GameObjectRaw.name : m_name;
            set
            {
                if (this is Component c && c.GameObjectRaw is not null) c.GameObjectRaw.name = value;
                else m_name = value;
            }
        }

        public int GetInstanceID() => m_id;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsDestroyed;

        public override int GetHashCode() => m_id;

        public override string ToString() => IsDestroyed ? "null" : name + " (" + GetType().FullName + ")";

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.IsDestroyed;
            bool yNull = y is null || y.IsDestroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => exists != null;

        public static T Instantiate<T>(T original) where T : Object =>
            (T)Cloning.Instantiate(original, null, true, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Cloning.Instantiate(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloning.Instantiate(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloning.Instantiate(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloning.Instantiate(original, parent, true, position, rotation);

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj) => CoreLoop.QueueDestroy(obj, 0f);

        /// <summary>Destroys the object t seconds (scaled time) from now, at the end of that frame.</summary>
        public static void Destroy(Object obj, float t) => CoreLoop.QueueDestroy(obj, t);

        public static void DestroyObject(Object obj) => CoreLoop.QueueDestroy(obj, 0f);

        public static void DestroyObject(Object obj, float t) => CoreLoop.QueueDestroy(obj, t);

        /// <summary>Keeps a root GameObject (or a component's GameObject) alive across scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.GameObjectRaw;
            if (go is not null) go.KeepOnLoad = true;
        }

        /// <summary>A shallow copy with its own id (for objects that are neither GameObjects, components nor ScriptableObjects).</summary>
        internal Object ShallowClone()
        {
            var clone = (Object)MemberwiseClone();
            clone.DestroyQueued = false;
            CoreLoop.Register(clone);
            return clone;
        }
    }
}
