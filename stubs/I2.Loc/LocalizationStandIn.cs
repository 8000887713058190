// Control surface of the I2 Localization stand-in: the term table, empty by default, for tests to fill.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationStandIn
    {
        internal const string DefaultLanguageCode = "en";

        /// <summary>Translations by term.</summary>
        public static Dictionary<string, string> Terms { get; } = new Dictionary<string, string>();

        [ModuleInitializer]
        internal static void RegisterReset()
        {
            EngineDriver.OnReset += () =>
            {
                Terms.Clear();
                LocalizationManager.CurrentLanguageCode = DefaultLanguageCode;
            };
        }
    }
}
