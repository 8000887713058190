// Stand-in for the Facebook SDK entry point (Facebook.Unity.FB): init succeeds, login answers
// cancelled, graph calls answer an error; no network.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => false;

        /// <summary>
        /// The stub ignores onHideUnity and authResponse, and it calls onInitComplete before Init
        /// returns. The real SDK calls onInitComplete only once initialisation finishes.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            callback?.Invoke(new Result(null));
        }

        public static void LogOut()
        {
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null,
            IDictionary<string, string> formData = null)
        {
            callback?.Invoke(new Result("Graph API is not available: not logged in"));
        }

        [ModuleInitializer]
        internal static void RegisterReset()
        {
            EngineDriver.OnReset += () => IsInitialized = false;
        }
    }
}
