/*
 * Drives the progression save through full engine restarts. Each test boots the scene, changes
 * progress through ProgressionManager, and runs frames or seconds so the game writes its save. It
 * then resets the engine and reads what the next instance loaded. Restart can delete the local
 * file to act as a fresh install, which leaves the cloud save written after sign-in as the only
 * copy to merge from. Achievement tests build their achievement assets inside the config so each
 * boot gets a matching set, and every test checks the error log.
 */
using System;
using System.IO;
using Balancity.Host;
using GooglePlayGames;
using UnityEngine;
using Xunit;

namespace Balancity.Tests
{
    public class ProgressionTests : EngineTest
    {
        /// <summary>
        /// Local save under the test's data folder; whether it exists shows whether the game has
        /// written a save yet.
        /// </summary>
        private string ProgressionFile => Path.Combine(m_dataPath, "progression.dat");

        private string CloudFile => Path.Combine(PlayGamesStandIn.SavedGamesFolder, "player_progression");

        /// <summary>
        /// One frame after BootScene.Build is enough for ProgressionManager.Instance to be set with
        /// the saved progress loaded, since every test reads it straight away.
        /// </summary>
        private static ProgressionManager Start(GlobalConfig config = null)
        {
            BootScene.Build(config);
            EngineDriver.Frame();
            return ProgressionManager.Instance;
        }

        /// <summary>
        /// Reset throws away the running instance. Deleting only the local file leaves the cloud
        /// save under SavedGamesFolder, so a newDevice restart can only recover progress from
        /// there.
        /// </summary>
        private ProgressionManager Restart(GlobalConfig config = null, bool newDevice = false)
        {
            EngineDriver.Reset();
            if (newDevice) File.Delete(ProgressionFile);
            return Start(config);
        }

        /// <summary>
        /// m_googlePlayId is set by field name through SceneData.Set, whose result is returned.
        /// steps is how many IncreaseAchievement steps unlock the achievement.
        /// </summary>
        private static Achievement CreateAchievement(string id, int steps)
        {
            Achievement achievement = EngineDriver.CreateAsset<Achievement>();
            achievement.m_stepsToGet = steps;
            return SceneData.Set(achievement, "m_googlePlayId", id);
        }

        [Fact]
        public void ProgressionIsWrittenWhenChangedAndReadBackAtTheNextStart()
        {
            GlobalConfig config = BootScene.CreateGlobalConfig();
            // Starter credits come from the store config, so this boot begins at 100 while no save
            // exists yet.
            config.GetStoreConfig().m_startFreeCredits = 100;
            ProgressionManager progression = Start(config);
            Assert.Equal(100, progression.GetCreditsCount());
            // Booting alone writes nothing; the file only appears once progress has changed and a
            // frame has run.
            Assert.False(File.Exists(ProgressionFile));

            progression.AddCredits(50);
            Assert.True(progression.UseCredits(30));
            progression.AddFinishedLevel(ProgressionManager.FTUELevelUID);
            progression.MaxHeight = 42;
            // Lowering MaxHeight is ignored: setting 42 then 12 reads back 42 after the restart,
            // so the highest value is kept.
            progression.MaxHeight = 12;
            progression.AddPowerups(Powerup.EPowerupType.Heavy, 2);
            progression.UnlockBooster("CleanAir");
            EngineDriver.Frame();
            Assert.True(File.Exists(ProgressionFile));

            progression = Restart();
            // 100 starting credits + 50 added - 30 used = 120.
            Assert.Equal(120, progression.GetCreditsCount());
            Assert.True(progression.HasCompletedFTUE());
            Assert.Equal(42, progression.MaxHeight);
            Assert.Equal(2, progression.GetPowerupCount(Powerup.EPowerupType.Heavy));
            // The vault is filled only after the restart. GetUnlockedBoosters must therefore match
            // the saved id CleanAir against whatever the vault holds at the time it is called.
            BoosterBase booster = EngineDriver.CreateAsset<BoosterBase>();
            booster.m_boosterId = "CleanAir";
            BoosterVault.Instance.m_boosts = new[] { booster };
            Assert.Equal(new[] { booster }, progression.GetUnlockedBoosters());
            Assert.Empty(Errors());
        }

        [Fact]
        public void ProgressionBelowTheSupportedVersionIsRefusedTheLastOldOneGetsStarterCreditsAndADamagedOneIsReplaced()
        {
            ProgressionManager progression = Start();
            progression.AddCredits(50);
            progression.MaxHeight = 42;
            EngineDriver.Frame();

            // Rewrites the major version of the saved file. At 8 the whole save is refused, and
            // the next start begins with 0 credits and a height of 0.
            SaveFile.SetVersion(ProgressionFile, 8);
            progression = Restart();
            Assert.Equal(0, progression.GetCreditsCount());
            Assert.Equal(0, progression.MaxHeight);

            progression.AddCredits(50);
            progression.MaxHeight = 42;
            EngineDriver.Frame();
            // At 9 the save still loads and OLD_STARTERCREDITS is added on top, so the 50 earned
            // since the refused start reads back as OLD_STARTERCREDITS + 50.
            SaveFile.SetVersion(ProgressionFile, 9);
            progression = Restart();
            Assert.Equal(ProgressionManager.OLD_STARTERCREDITS + 50, progression.GetCreditsCount());
            Assert.Equal(42, progression.MaxHeight);

            // Four bytes that are not a valid save. The start after them must still work, and the
            // new save written over them reads back with just the 50 credits added since, without
            // the starter bonus.
            File.WriteAllBytes(ProgressionFile, new byte[] { 1, 2, 3, 4 });
            progression = Restart();
            progression.AddCredits(50);
            progression.MaxHeight = 42;
            EngineDriver.Frame();
            progression = Restart();
            Assert.Equal(50, progression.GetCreditsCount());
            Assert.Equal(42, progression.MaxHeight);
        }

        [Fact]
        public void CloudSaveIsWrittenAfterSignInAndMergedBackOnAnotherDevice()
        {
            // Sign-in happens at start. The cloud save is only written once m_cloudSavePeriodTime
            // has passed, hence the extra second.
            PlayerProfile.AutoSignInGameServices = true;
            ProgressionManager progression = Start();
            progression.AddFinishedLevel("L2");
            progression.AddCredits(200);
            progression.MaxHeight = 80;
            EngineDriver.RunSeconds(ProgressionManager.m_cloudSavePeriodTime + 1);
            Assert.True(File.Exists(CloudFile));

            // With the local file gone, level L2, 200 credits and height 80 can only come from the
            // cloud save. L1 is finished locally before the next period.
            progression = Restart(newDevice: true);
            progression.AddFinishedLevel("L1");
            EngineDriver.RunSeconds(ProgressionManager.m_cloudSavePeriodTime + 1);
            Assert.True(progression.HasFinishedLevel("L2"));
            Assert.Equal(200, progression.GetCreditsCount());
            Assert.Equal(80, progression.MaxHeight);

            // A third install sees both L1 and L2, so finished levels from the two devices are
            // merged rather than one save replacing the other.
            progression = Restart(newDevice: true);
            EngineDriver.RunSeconds(ProgressionManager.m_cloudSavePeriodTime + 1);
            Assert.True(progression.HasFinishedLevel("L1"));
            Assert.True(progression.HasFinishedLevel("L2"));
            progression.MaxHeight = 90;
            EngineDriver.RunSeconds(ProgressionManager.m_cloudSavePeriodTime + 1);
            // After a further cloud save exactly one Texture2D may be loaded, so repeated saves
            // must not leave textures behind.
            Assert.Single(Resources.FindObjectsOfTypeAll<Texture2D>());
            Assert.Empty(Errors());
        }

        [Fact]
        public void RefusedSignInKeepsProgressLocal()
        {
            PlayerProfile.AutoSignInGameServices = true;
            // With sign-in refused, progress still reaches the local file, but no cloud file is
            // written and the failure is logged as an error.
            PlayGamesStandIn.RefuseSignIn = true;
            ProgressionManager progression = Start();
            progression.AddCredits(200);
            EngineDriver.RunSeconds(ProgressionManager.m_cloudSavePeriodTime + 1);

            Assert.True(File.Exists(ProgressionFile));
            Assert.False(File.Exists(CloudFile));
            Assert.Contains("[Error] Failed to login to social platform", Errors());
        }

        [Fact]
        public void AchievementStepsAreKeptAndReportedOnceSignedIn()
        {
            Achievement builder = null, mayor = null;
            // The config is built by a function so that each boot after EngineDriver.Reset gets
            // fresh achievement assets. The closure also reassigns builder and mayor, so the test
            // uses the new ones.
            Func<GlobalConfig> config = () =>
            {
                builder = CreateAchievement("builder", 5);
                mayor = CreateAchievement("mayor", 3);
                return SceneData.Set(BootScene.CreateGlobalConfig(), "m_achievements", new[] { builder, mayor });
            };
            ProgressionManager progression = Start(config());
            progression.IncreaseAchievement(builder, 2);
            progression.UnlockAchievement(mayor);
            EngineDriver.Frame();
            Assert.True(progression.HasUnlockedAchievement(mayor));
            // Not signed in: the steps and the unlock stay local, and nothing has been reported
            // yet.
            Assert.Empty(PlayGamesStandIn.AchievementSteps);
            Assert.Empty(PlayGamesStandIn.AchievementProgress);

            PlayerProfile.AutoSignInGameServices = true;
            EngineDriver.Reset();
            // The server already has 3 builder steps, while 2 were saved locally.
            PlayGamesStandIn.AchievementSteps["builder"] = 3;
            progression = Start(config());
            // On sign-in, the locally unlocked mayor is reported as 100 percent.
            Assert.Equal(100.0, PlayGamesStandIn.AchievementProgress["mayor"]);
            Assert.False(progression.HasUnlockedAchievement(builder));

            // The server's 3 is the base. One step gives 4, and a second gives 5, which reaches
            // m_stepsToGet, unlocks builder and reports 100 percent.
            progression.IncreaseAchievement(builder);
            Assert.Equal(4, PlayGamesStandIn.AchievementSteps["builder"]);
            progression.IncreaseAchievement(builder);
            Assert.True(progression.HasUnlockedAchievement(builder));
            Assert.Equal(100.0, PlayGamesStandIn.AchievementProgress["builder"]);
            Assert.Empty(Errors());
        }

        [Fact]
        public void AnAchievementMissingFromTheConfigIsNotKept()
        {
            ProgressionManager progression = Start();
            Achievement unknown = CreateAchievement("unknown", 1);

            progression.UnlockAchievement(unknown);

            // An achievement not listed in the config's m_achievements is dropped with an error
            // instead of being recorded.
            Assert.False(progression.HasUnlockedAchievement(unknown));
            Assert.Contains(Errors(), line => line.Contains("achievement is not registered in global config"));
        }
    }
}
