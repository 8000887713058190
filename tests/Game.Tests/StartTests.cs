/*
 * Boots the game scene in a test engine and checks that startup reaches the main menu, creating a
 * player ID, a data file and the expected log lines without errors.
 */
using System.IO;
using System.Linq;
using Balancity.Host;
using DeltaDNA;
using PlayFab;
using UnityEngine;
using Xunit;

namespace Balancity.Tests
{
    public class StartTests : EngineTest
    {
        [Fact]
        public void BootStartsTheServicesAndLoadsTheMainMenuThroughTheEmptyScene()
        {
            BootScene.Build();

            Assert.True(EngineDriver.RunUntil(Program.MainMenuLoaded, 30.0f));
            Assert.NotNull(PlayFabStandIn.PlayerId);
            Assert.True(File.Exists(Path.Combine(m_dataPath, "ldcopy.bin")));
            Assert.True(LogIndex("DeltaDNA started") >= 0);
            Assert.True(LogIndex("DeltaDNA_OnDidRegisterForRewardedAds") >= 0);
            Assert.True(LogIndex("No Invite or Deep Link received") >= 0);
            // Passing requires the empty-scene log line to exist and to come no later than the
            // main-menu line.
            Assert.InRange(LogIndex("Scene loaded: Scenes/Empty"), 0, LogIndex("Scene loaded: Scenes/MainMenu"));
            Assert.Empty(Errors());
        }
    }
}
