// Stand-in for the DeltaDNA SDK's singleton base (DeltaDNA.Singleton<T>): one instance per type,
// made on first use and dropped when the driver resets.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DeltaDNA
{
    public class Singleton<T> where T : Singleton<T>
    {
        internal Singleton()
        {
        }

        public static T Instance => (T)Singletons.Get(typeof(T));
    }

    internal static class Singletons
    {
        private static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();

        internal static object Get(Type type)
        {
            if (!s_instances.TryGetValue(type, out object instance))
            {
                instance = Activator.CreateInstance(type, true);
                s_instances[type] = instance;
            }
            return instance;
        }

        [ModuleInitializer]
        internal static void RegisterReset()
        {
            EngineDriver.OnReset += s_instances.Clear;
        }
    }
}
