// Driver part for the stand-in UI event system: says whether a pointer is over UI.
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class EngineDriver
    {
        /// <summary>What EventSystem.IsPointerOverGameObject answers; false by default and after Reset.</summary>
        public static bool PointerOverUI { get; set; }

        [ModuleInitializer]
        internal static void HookEventSystemsReset()
        {
            OnReset += () =>
            {
                PointerOverUI = false;
                EventSystem.current = null;
            };
        }
    }
}
