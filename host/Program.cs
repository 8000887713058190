using System.Globalization;
using UnityEngine;

namespace Balancity.Host
{
    /// <summary>
    /// The start: builds the first scene, then runs frames at 30 a second until Loading has
    /// finished loading the main menu, or a minute has passed.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            EngineDriver.EchoLog = true;

            BootScene.Build();
            bool loaded = EngineDriver.RunUntil(MainMenuLoaded, 60.0f);
            System.Console.WriteLine(loaded ? "MainMenu loaded" : "MainMenu not loaded");
            return loaded ? 0 : 1;
        }

        public static bool MainMenuLoaded()
        {
            Loading loading = Loading.Instance;
            return loading != null && !loading.GetIsLoading() && loading.GetLastLoadedSceneName() == "MainMenu";
        }
    }
}
