/*
 * Base for the engine tests. xUnit creates one instance per test: the constructor points
 * persistent data at a fresh temp folder and resets the engine and the game's static fields, and
 * Dispose resets again and deletes the folder. The assembly attribute runs tests one at a time,
 * because the engine, the environment variable and the statics are shared by the whole process.
 * LogIndex and Errors read the engine log for assertions.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Balancity.LevelScript;
using Balancity.Services;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Balancity.Tests
{
    /// <summary>
    /// Each test starts on a clean stand-in engine, with its own save folder.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string m_dataPath;

        protected EngineTest()
        {
            // The invariant culture keeps number texts, such as the height and cost the tests
            // compare, the same on every machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // A new GUID folder per test keeps saves such as the autosave apart. It is set before
            // the engine reset.
            m_dataPath = Path.Combine(Path.GetTempPath(), "balancity-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_dataPath);
            EngineDriver.Reset();
            ClearGameStatics();
        }

        /// <summary>
        /// Each test is a fresh run of the app: the static state the game keeps for the whole run
        /// is cleared.
        /// </summary>
        private static void ClearGameStatics()
        {
            SetStatic(typeof(SplashProxyPanel), "m_shownSplash", false);
            SetStatic(typeof(SplashProxyPanel), "s_requestSplashMsg", null);
            SetStatic(typeof(SplashPanel), "sFirstTimeRun", true);
            SetStatic(typeof(SplashPanel), "s_displayedUpdateMenu", false);
            SetStatic(typeof(BoosterVault), "s_instance", null);
            SetStatic(typeof(BoosterVault), "s_loaded", false);
            SetStatic(typeof(GoalsManager), "s_instance", null);
            SetStatic(typeof(WaitCameraStep), "sReady", false);
            SetStatic(typeof(GameServices), "s_gameStore", new GameStore());
            ((LinkedList<BaseBlock.ICreateBlockCallBack>)GetStatic(typeof(BaseBlock), "s_createBlockCallback")).Clear();
            ((LinkedList<ChopperTarget.IChopperTargetDestroyedCallBack>)GetStatic(typeof(ChopperTarget), "s_targetDestroyCallbackLists")).Clear();
        }

        private static object GetStatic(Type type, string field)
        {
            return type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        private static void SetStatic(Type type, string field, object value)
        {
            // A wrong field name makes GetField return null, so SetValue throws and the test fails
            // at construction.
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        public void Dispose()
        {
            EngineDriver.Reset();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            // Passing true also deletes everything the test saved inside the folder.
            if (Directory.Exists(m_dataPath)) Directory.Delete(m_dataPath, true);
        }

        /// <summary>
        /// The index of the first log line that contains text, or -1.
        /// </summary>
        protected static int LogIndex(string text)
        {
            return EngineDriver.Log.ToList().FindIndex(line => line.Contains(text));
        }

        protected static string[] Errors()
        {
            // Only lines starting with "[Error]" count. Tests that assert Errors() is empty still
            // accept other logged lines.
            return EngineDriver.Log.Where(line => line.StartsWith("[Error]")).ToArray();
        }
    }
}
