// Stand-in for the engine's component base (UnityEngine.Component): back-links and lookups on its GameObject.
namespace UnityEngine
{
    public class Component : Object
    {
        internal Component()
        {
        }

        internal GameObject GameObjectRaw { get; set; }

        /// <summary>Awake was sent (the component has been live and active).</summary>
        internal bool Awoken { get; set; }

        public GameObject gameObject => GameObjectRaw;

        public Transform transform => GameObjectRaw?.transform;

        public string tag
        {
            get => GameObjectRaw.Tag;
            set => GameObjectRaw.Tag = value;
        }

        public T GetComponent<T>() => GameObjectRaw.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() => GameObjectRaw.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => GameObjectRaw.GetComponentsInChildren<T>(includeInactive);

        internal T GetComponentInParent<T>() => GameObjectRaw.GetComponentInParent<T>();
    }
}
