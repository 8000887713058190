using System;
using System.Globalization;
using System.IO;
using System.Linq;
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
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            m_dataPath = Path.Combine(Path.GetTempPath(), "balancity-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_dataPath);
            EngineDriver.Reset();
        }

        public void Dispose()
        {
            EngineDriver.Reset();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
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
            return EngineDriver.Log.Where(line => line.StartsWith("[Error]")).ToArray();
        }
    }
}
