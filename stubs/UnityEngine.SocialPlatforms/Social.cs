// Stand-in for the engine's social platform entry point (UnityEngine.Social): the local user of the
// active platform; until a platform is activated, no platform signs anyone in.
using System;
using System.Runtime.CompilerServices;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static readonly ILocalUser s_noPlatformUser = new NoPlatformUser();

        public static ILocalUser localUser => ActiveUser ?? s_noPlatformUser;

        /// <summary>Local user of the activated platform; null while none is activated.</summary>
        internal static ILocalUser ActiveUser { get; set; }

        [ModuleInitializer]
        internal static void RegisterReset()
        {
            EngineDriver.OnReset += () => ActiveUser = null;
        }

        private sealed class NoPlatformUser : ILocalUser
        {
            public string userName => string.Empty;

            public bool authenticated => false;

            public void Authenticate(Action<bool> callback)
            {
                callback?.Invoke(false);
            }
        }
    }
}
