using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// A generic singleton (T) for components. The instance is the one whose Awake ran first; it is
    /// never created on demand, so Instance is null while none lives. Subclasses put their set-up in
    /// SingletonAwake and their clean-up in SingletonDestroy instead of Awake and OnDestroy.
    /// </summary>
    public class MonoSingleton<T> : MonoBehaviour
        where T : MonoSingleton<T>
    {
        private static T s_instance;

        public static T Instance
        {
            get
            {
                return s_instance;
            }
        }

        public static bool HasInstance()
        {
            return s_instance != null;
        }

        /// <summary>
        /// A second instance while one lives destroys its object without running SingletonAwake:
        /// the persistent managers come back with every load of the boot scene.
        /// </summary>
        protected void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                Destroy(gameObject);
                return;
            }

            s_instance = (T)this;
            SingletonAwake();
        }

        protected void OnDestroy()
        {
            SingletonDestroy();

            if (s_instance == this)
            {
                s_instance = null;
            }
        }

        protected virtual void SingletonAwake()
        {
        }

        protected virtual void SingletonDestroy()
        {
        }
    }
}
