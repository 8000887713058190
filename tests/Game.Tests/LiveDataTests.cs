/*
 * Checks that title data fetched at login overwrites global config fields addressed by dotted
 * keys, that the applied values are cached in a file under the data path, and that an offline
 * start reads them back from that cache. Boot seeds arrays for the keys to index into, builds the
 * host scene and runs one frame, after which the tests expect the live data to be applied. The
 * cache written by one boot must survive EngineDriver.Reset, because the next boot's assertions
 * rely on it. A minLiveDataVersion key makes a fresh download be refused and the cached values
 * applied instead.
 */
using System.IO;
using Balancity.Host;
using PlayFab;
using UnityEngine;
using Xunit;

namespace Balancity.Tests
{
    public class LiveDataTests : EngineTest
    {
        /// <summary>
        /// Seeds three multipliers, one available challenge and one time server, so that keys such
        /// as [1] and [0] have elements to land on. The config is returned after one frame.
        /// </summary>
        private static GlobalConfig Boot()
        {
            GlobalConfig config = BootScene.CreateGlobalConfig();
            config.GetStoreConfig().m_heightCreditsMultiplier = new[] { 1, 2, 3 };
            config.MissionsConfiguration.m_challenges = new[] { new MissionsConfig.ChallengeInfo { m_isAvailable = true } };
            config.GetStoreConfig().m_majorTipsPanelPrefab = null;
            config.m_timeServers = new[] { "time.example.org" };
            BootScene.Build(config);
            EngineDriver.Frame();
            return config;
        }

        [Fact]
        public void TitleDataOverwritesTheConfigAndIsCachedForAnOfflineStart()
        {
            // A key is the section, then the field, with an optional index and nested field. The
            // value "lots" does not parse as a number, and the test expects m_rewindCost to keep 0
            // with no error logged.
            PlayFabStandIn.TitleData["global.m_videoAdInterval"] = "45";
            PlayFabStandIn.TitleData["store.m_heightCreditsMultiplier[1]"] = "7";
            PlayFabStandIn.TitleData["missions.m_challenges[0].m_isAvailable"] = "False";
            PlayFabStandIn.TitleData["store.m_rewindCost"] = "lots";
            GlobalConfig config = Boot();
            Assert.Equal(45, config.m_videoAdInterval);
            // Only index 1 changes, so {1, 2, 3} becomes {1, 7, 3}.
            Assert.Equal(new[] { 1, 7, 3 }, config.GetStoreConfig().m_heightCreditsMultiplier);
            Assert.False(config.MissionsConfiguration.m_challenges[0].m_isAvailable);
            Assert.Equal(0, config.GetStoreConfig().m_rewindCost);
            Assert.True(File.Exists(Path.Combine(m_dataPath, "ldcopy.bin")));
            Assert.Empty(Errors());

            EngineDriver.Reset();
            // Offline, login fails with exactly one logged error, yet every value written above
            // comes back from ldcopy.bin.
            PlayFabStandIn.Offline = true;
            config = Boot();
            Assert.Equal(new[] { "[Error] Playfab login error: Cannot reach the server" }, Errors());
            Assert.Equal(45, config.m_videoAdInterval);
            Assert.Equal(new[] { 1, 7, 3 }, config.GetStoreConfig().m_heightCreditsMultiplier);
            Assert.False(config.MissionsConfiguration.m_challenges[0].m_isAvailable);

            // The export writes one tab-separated key and value per line, including fields that no
            // title data touched, such as the time server seeded by Boot.
            new GameObject("Cheats").AddComponent<CheatsMenuPanel>().TestLiveData();
            string[] export = File.ReadAllLines(Path.Combine(m_dataPath, "dataexport.txt"));
            Assert.Contains("global.m_videoAdInterval\t45", export);
            Assert.Contains("store.m_heightCreditsMultiplier[1]\t7", export);
            Assert.Contains("missions.m_challenges[0].m_isAvailable\tFalse", export);
            Assert.Contains("global.m_timeServers[0]\ttime.example.org", export);
        }

        [Fact]
        public void TitleDataForANewerBuildIsRefusedAndTheCacheApplied()
        {
            PlayFabStandIn.TitleData["global.m_videoAdInterval"] = "45";
            Boot();

            EngineDriver.Reset();
            // With this minimum version the test expects the download to be refused, so 99 is
            // dropped and the cached 45 stays.
            PlayFabStandIn.TitleData["minLiveDataVersion"] = "2";
            PlayFabStandIn.TitleData["global.m_videoAdInterval"] = "99";
            GlobalConfig config = Boot();
            Assert.Equal(45, config.m_videoAdInterval);

            EngineDriver.Reset();
            // The refused data must not have replaced the cache either, so offline still yields
            // 45.
            PlayFabStandIn.Offline = true;
            Assert.Equal(45, Boot().m_videoAdInterval);
        }
    }
}
