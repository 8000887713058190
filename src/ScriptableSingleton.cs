/*
 * Gives each ScriptableObject subclass T one shared instance, found the first time it is asked
 * for.
 */
using UnityEngine;

namespace Balancity
{

    /// <summary>
    /// A generic singleton (T) for scriptable objects.
    /// </summary>
    public class ScriptableSingleton<T> : ScriptableObject
        where T : ScriptableSingleton<T>
    {
        private static T s_instance;

        public static T Instance
        {
            get
            {
                // The search repeats on each access until an instance is found. If several are
                // loaded the first one returned is used, and if none is loaded the result is null.
                if (s_instance == null)
                {
                    T[] objs = Resources.FindObjectsOfTypeAll<T>();

                    if (objs.Length > 0)
                    {
                        s_instance = objs[0];
                    }
                }

                return s_instance;
            }
        }
    }

}
