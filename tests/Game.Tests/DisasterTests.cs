/*
 * Drives fires, riots, robberies, fallen citizens, earthquakes and solar heat through the running
 * game, along with the station choppers that clear them. Each test sets its level up before start
 * through Arm, which wires the disaster prefabs, layers, achievements and chopper attacks. Step
 * adds level-script steps, and Kinds fills their private enum fields by reflection. The engine is
 * then advanced with RunSeconds and RunUntil, and the test checks counts, log lines, HUD alerts
 * and achievements. Live finds the spawned targets. Numbers flattens saved states so that a save
 * and its reload can be compared value by value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Balancity.Host;
using Balancity.LevelScript;
using UnityEngine;
using Xunit;

namespace Balancity.Tests
{
    public class DisasterTests : EngineTest
    {
        /// <summary>
        /// Layer numbers chosen for this test: targets sit on one layer and the chopper attack
        /// triggers on the other.
        /// </summary>
        private const int TargetLayer = 9;
        private const int AttackLayer = 10;

        /// <summary>
        /// What a level with disasters holds: the disaster prefabs (targets on TargetLayer, which
        /// collides only with the chopper attacks' layer), the managers' achievements, the
        /// stations' chopper attacks and the tap mask for targets.
        /// </summary>
        private static void Arm(LevelScene scene)
        {
            // The target layer collides only with the attack layer, so an attack trigger reaches a
            // target and nothing else.
            EngineDriver.SetLayerCollisionMask(TargetLayer, 1 << AttackLayer);
            // Each achievement needs one step, so a single success unlocks it; one test raises the
            // fire-fighter achievement to two.
            Achievement[] achievements = { Achievement("FireFighter"), Achievement("Repressor"), Achievement("CitizenSavior") };
            SceneData.Set(ProgressionManager.Instance.GetGlobalConfig(), "m_achievements", achievements);
            // The citizen prefab's root carries a Rigidbody2D, and the tappable FallenCitizen
            // target is its Body child.
            GameObject citizen = EngineDriver.CreatePrefab("Citizen");
            citizen.AddComponent<Rigidbody2D>();
            Target<FallenCitizen>(LevelScene.Child(citizen, "Body"));
            AudioClip help = EngineDriver.CreateAudioClip("Help", 0.5f);

            FireMgr fires = scene.Managers.GetComponent<FireMgr>();
            fires.m_fireVFX = Target<Fire>(EngineDriver.CreatePrefab("Fire")).gameObject;
            fires.m_fireFighterAchievement = achievements[0];
            fires.m_fireStationSafeRadius = 3.0f;
            RiotManager riots = scene.Managers.GetComponent<RiotManager>();
            Riot protester = Target<Riot>(EngineDriver.CreatePrefab("Protester"));
            // A range of (1, 1) fixes the protester's set-fire delay at exactly one second. The
            // riot test relies on this to expect a second fire within 1.2 seconds.
            protester.m_setFireTimeRange = new Vector2(1.0f, 1.0f);
            // When a riot is cleared, the chopper test expects this citizen prefab to appear as a
            // fallen protester.
            protester.m_fallenProtester = citizen;
            SceneData.Set(riots, "m_protesterPrefab", protester.gameObject);
            // A minimum population of 0 lets riots start without any homes; robberies get the same
            // setting below.
            SceneData.Set(riots, "m_minPopulationForRiots", 0);
            riots.m_repressorAchievement = achievements[1];
            RobberyManager robberies = scene.Managers.GetComponent<RobberyManager>();
            robberies.m_criminalPrefab = Target<Robbery>(EngineDriver.CreatePrefab("Criminal")).gameObject;
            robberies.m_citizenPrefab = new[] { EngineDriver.CreatePrefab("Victim") };
            robberies.m_helpMeSound = help;
            robberies.m_minPopulationForRobbery = 0;
            FallenCitizenManager citizens = scene.Managers.GetComponent<FallenCitizenManager>();
            citizens.m_citizenPrefab = new[] { citizen };
            citizens.m_helpMeSound = help;
            citizens.m_citizenSaviorAchievement = achievements[2];

            // The build buttons test taps against the target layer only, so taps hit disaster
            // targets and pass by blocks.
            SceneData.Set(scene.HudPrefab.GetComponentInChildren<HudBuildButtons>(), "m_chopperTargetLayerMask", new LayerMask { value = 1 << TargetLayer });
            GameObject signal = EngineDriver.CreatePrefab("Signal");
            // For every station type, each kind of target its chopper handles gets an attack
            // prefab. The prefab sits on the attack layer, carries a 1 x 1 trigger box, and has a
            // ChopperAttack of the matching type that lasts one second.
            foreach (BlockType station in new[] { BlockType.FireStation, BlockType.PoliceStation, BlockType.Hospital })
            {
                Chopper chopper = scene.Prefab(station).GetComponent<BasicStation>().m_chopperPrefab.GetComponent<Chopper>();
                chopper.m_targetSignalPrefab = signal;
                chopper.m_chopperSignalPrefab = signal;
                foreach (Chopper.TargetTypeDef def in chopper.m_targetTypeDefs)
                {
                    def.m_attackPrefab = EngineDriver.CreatePrefab("Attack" + def.m_targetType);
                    def.m_attackPrefab.layer = AttackLayer;
                    BoxCollider2D collider = def.m_attackPrefab.AddComponent<BoxCollider2D>();
                    collider.size = new Vector2(1.0f, 1.0f);
                    collider.isTrigger = true;
                    ChopperAttack attack = def.m_attackPrefab.AddComponent<ChopperAttack>();
                    attack.m_type = def.m_targetType;
                    attack.m_attackDuration = 1.0f;
                }
            }
        }

        private static Achievement Achievement(string id)
        {
            Achievement achievement = EngineDriver.CreateAsset<Achievement>();
            achievement.name = id;
            achievement.m_stepsToGet = 1;
            // Set hands the achievement back after writing its id into the private field, so the
            // achievement is returned ready to use.
            return SceneData.Set(achievement, "m_googlePlayId", id);
        }

        /// <summary>
        /// Marks a prefab as a chopper target: it goes on the target layer, gets a 0.5 x 0.5
        /// trigger box, and is hit out after 0.2 seconds.
        /// </summary>
        private static T Target<T>(GameObject go) where T : ChopperTarget
        {
            go.layer = TargetLayer;
            BoxCollider2D collider = go.AddComponent<BoxCollider2D>();
            collider.size = new Vector2(0.5f, 0.5f);
            collider.isTrigger = true;
            T target = go.AddComponent<T>();
            target.m_hitTime = 0.2f;
            return target;
        }

        private static T Step<T>(LevelScene scene) where T : BaseStep
        {
            // Adds the step to the level's child named after the step type.
            return LevelScene.Child(scene.Level, typeof(T).Name).AddComponent<T>();
        }

        /// <summary>
        /// Values of a step's private DisasterType enum, by name.
        /// </summary>
        private static Array Kinds(BaseStep step, params string[] names)
        {
            // DisasterType is private to each step class, so the step's own nested enum is looked
            // up by reflection. Enum.Parse throws on a name the enum lacks.
            Type type = step.GetType().GetNestedType("DisasterType", BindingFlags.NonPublic);
            // The array is typed as that enum, not as object, so it can be written straight into a
            // step's private array field. A single value is taken out with GetValue(0).
            Array kinds = Array.CreateInstance(type, names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                kinds.SetValue(Enum.Parse(type, names[i]), i);
            }
            return kinds;
        }

        private static Chopper[] Choppers(params BaseBlock[] stations)
        {
            // Casts each block to BasicStation, so passing a block that is not a station throws.
            return stations.Select(s => ((BasicStation)s).GetChopper()).ToArray();
        }

        [Fact]
        public void AFireStartsOnceTheLevelEnablesFiresSpreadsToTheNextBlockAndBurnsBothDown()
        {
            LevelScene.Start(scene =>
            {
                Arm(scene);
                // Fires start disabled. After two terraces, the level script's config step turns
                // them on, which is what lets the first fire wait for the city.
                scene.Config.m_firesEnabled = false;
                scene.Config.m_firesFrequencyFactor = 10.0f;
                FireMgr fires = scene.Managers.GetComponent<FireMgr>();
                fires.m_fireTimerRange = new Vector2(40.0f, 40.0f);
                fires.m_fireSpreadingTimerRange = new Vector2(1.0f, 1.0f);
                scene.Prefab(BlockType.Terrace).GetComponent<BaseBlock>().m_fireBurnTime = 3.0f;
                WaitBlockStep wait = Step<WaitBlockStep>(scene);
                wait.m_waitForBlockType = BlockType.Terrace;
                wait.m_blocksCount = 2;
                Step<LevelConfigStep>(scene).m_fires = LevelConfigStep.ConfigAction.Enable;
            });
            FireMgr fires = FireMgr.Instance;

            // After 4.5 seconds no fire has started, because fires are still disabled.
            EngineDriver.RunSeconds(4.5f);
            Assert.Equal(0, fires.GetFireCount());
            BaseBlock left = LevelScene.Build(BlockType.Terrace, new Vector2(-1.0f, 0.0f));
            BaseBlock right = LevelScene.Build(BlockType.Terrace, new Vector2(1.5f, 0.0f));

            // Within 1.5 seconds both terraces burn: the fire spreads to the neighbour after its
            // fixed one-second spreading timer.
            Assert.True(EngineDriver.RunUntil(() => fires.GetFireCount() == 2, 1.5f));
            Assert.True(left.IsInFire() && right.IsInFire());
            Assert.True(LevelScene.Hud.m_alertFire.activeSelf);
            // Both terraces burn down within 4 seconds, given their 3-second burn time.
            Assert.True(EngineDriver.RunUntil(() => LevelScene.Blocks().Count == 0, 4.0f));
            // One more frame lets the fire count and the HUD fire alert catch up with the
            // destroyed blocks.
            EngineDriver.Frame();
            Assert.Equal(0, fires.GetFireCount());
            Assert.False(LevelScene.Hud.m_alertFire.activeSelf);
            Assert.Empty(Errors());
        }

        [Fact]
        public void TappingATargetSendsTheNearestFreeChopperOfItsKindWhichClearsItAndCountsTheStationsAchievement()
        {
            LevelScene.Start(scene =>
            {
                Arm(scene);
                // The level's script hands the toolbar over, so the stations are not capped by
                // the milestone.
                ToolButtonsStep buttons = Step<ToolButtonsStep>(scene);
                SceneData.Set(buttons, "m_toolButtonsAction", Enum.Parse(typeof(ToolButtonsStep).GetNestedType("ActionType", BindingFlags.NonPublic), "AllEnabledExceptList"));
                WaitBlockStep wait = Step<WaitBlockStep>(scene);
                wait.m_waitForBlockType = BlockType.Terrace;
                wait.m_blocksCount = 2;
                // The script waits for two terraces, then forces a fire and a riot at once, then
                // one more fire. It then waits until fires are gone, which lets it finish.
                ForceMultipleDisasterStep force = Step<ForceMultipleDisasterStep>(scene);
                SceneData.Set(force, "m_types", Kinds(force, "Fire", "Riot"));
                ForceDisasterStep fire = Step<ForceDisasterStep>(scene);
                SceneData.Set(fire, "m_type", Kinds(fire, "Fire").GetValue(0));
                WaitDisasterStep fires = Step<WaitDisasterStep>(scene);
                SceneData.Set(fires, "m_type", Kinds(fires, "Fire").GetValue(0));
                // The water falls in two jets, each its own attack collider.
                GameObject water = scene.Prefab(BlockType.FireStation).GetComponent<BasicStation>().m_chopperPrefab.GetComponent<Chopper>().m_targetTypeDefs[0].m_attackPrefab;
                GameObject jet = LevelScene.Child(water, "Jet");
                jet.layer = AttackLayer;
                jet.AddComponent<BoxCollider2D>().isTrigger = true;
                jet.AddComponent<ChopperAttack>().m_type = ChopperTarget.Type.Fire;
                scene.Managers.GetComponent<FireMgr>().m_fireVFX.GetComponent<Fire>().m_hitTime = 0.21f;
            });
            // Two steps are needed, so the achievement unlocks only after both fires are put out.
            FireMgr.Instance.m_fireFighterAchievement.m_stepsToGet = 2;
            Chopper[] fireChoppers = Choppers(LevelScene.Build(BlockType.FireStation, new Vector2(-5.0f, 0.0f)),
                LevelScene.Build(BlockType.FireStation, new Vector2(5.0f, 0.0f)));
            Chopper police = Choppers(LevelScene.Build(BlockType.PoliceStation, new Vector2(-3.0f, 0.0f)))[0];
            BaseBlock[] terraces =
            {
                LevelScene.Build(BlockType.Terrace, new Vector2(2.0f, 4.0f)), LevelScene.Build(BlockType.Terrace, new Vector2(3.0f, 6.0f)),
            };
            // With no tool selected, a touch goes to targets rather than to building.
            HudBuildButtons.Instance.SelectTool(HudBuildButtons.ToolMode.None);
            // Two frames let the forced disasters spawn.
            EngineDriver.Frames(2);
            Riot riot = Live<Riot>().Single();
            Assert.True(terraces[0].IsInFire() && terraces[1].IsInFire());

            // A touch on empty ground sends no chopper at all.
            LevelScene.Touch(new Vector2(-3.0f, 6.0f));
            Assert.DoesNotContain(fireChoppers.Append(police), c => c.IsBusy());
            // The terrace at (2, 4) is 5 units from the station at (5, 0) and about 8.06 from the
            // one at (-5, 0), so the right-hand chopper goes.
            LevelScene.Touch(terraces[0].GetWorldPivot());
            Assert.False(fireChoppers[0].IsBusy());
            Assert.True(fireChoppers[1].IsBusy());
            // The terrace at (3, 6) is nearer the right-hand station (about 6.32 against 10), but
            // that chopper is busy. The free one from the left goes instead, and the police
            // chopper stays idle because fire is not its kind.
            LevelScene.Touch(terraces[1].GetWorldPivot());
            Assert.True(fireChoppers[0].IsBusy());
            Assert.False(police.IsBusy());
            Assert.Equal(-1, LogIndex("Finished Level Script!"));
            Assert.True(EngineDriver.RunUntil(() => LogIndex("Finished Level Script!") >= 0, 10.0f));
            Assert.Equal(0, FireMgr.Instance.GetFireCount());
            // Exactly two destroyed fires are logged, one per fire, even though each water drop
            // lands as two jet colliders.
            Assert.Equal(2, EngineDriver.Log.Count(l => l.Contains("Destroyed chopper target Fire")));
            Assert.True(ProgressionManager.Instance.HasUnlockedAchievement(FireMgr.Instance.m_fireFighterAchievement));
            // Both terraces still stand: the fires were put out before burning them down.
            Assert.Equal(2, LevelScene.MainLoop.GetBlockCount(BlockType.Terrace));

            // Touching the protester sends the police chopper.
            LevelScene.Touch(riot.transform.position);
            Assert.True(police.IsBusy());
            Assert.True(EngineDriver.RunUntil(() => RiotManager.Instance.GetProtesterCount() == 0, 10.0f));
            Assert.True(ProgressionManager.Instance.HasUnlockedAchievement(RiotManager.Instance.m_repressorAchievement));
            EngineDriver.Frame();
            // After the riot is cleared, one fallen protester is left lying.
            FallenCitizen protester = Live<FallenCitizen>().Single();
            Assert.Equal(1, FallenCitizenManager.Instance.GetCitizensCount());

            // A text is set for the missing-chopper term, so the advisor's message can be
            // recognised.
            I2.Loc.LocalizationStandIn.Terms[Advisor.ChopperMissingTermPrefix + "FallenCitizen"] = "No hospital!";
            Assert.True(EngineDriver.RunUntil(Advisor.Instance.IsIdle, 10.0f));
            // With no hospital built, touching the fallen protester makes the advisor say so, and
            // the citizen stays.
            LevelScene.Touch(protester.transform.position);
            Assert.True(EngineDriver.RunUntil(() => Advisor.Instance.m_advisorTextNoImage.text == "No hospital!", 3.0f));
            Assert.Equal(1, FallenCitizenManager.Instance.GetCitizensCount());
            Assert.Empty(Errors());
        }

        [Fact]
        public void ARiotIsScheduledOnlyOnceTheApprovalLevelAllowsRiotsAndItsProtesterSetsFiresAroundIt()
        {
            LevelScene level = LevelScene.Start(scene =>
            {
                Arm(scene);
                // At a rating of 70 or more the riot factor is 0, so no riot can be scheduled;
                // below 70, a factor of 4 applies.
                SceneData.Set(ProgressionManager.Instance.GetGlobalConfig(), "m_approvalLevels", new[]
                {
                    new ApprovalRatingManager.ApprovalLevel { m_ratingThreshold = 0, m_riotsFrequencyFactor = 4.0f },
                    new ApprovalRatingManager.ApprovalLevel { m_ratingThreshold = 70, m_riotsFrequencyFactor = 0.0f },
                });
                SceneData.Set(scene.Managers.GetComponent<RiotManager>(), "m_riotTimerRange", new Vector2(4.0f, 4.0f));
                WaitBlockStep wait = Step<WaitBlockStep>(scene);
                wait.m_waitForBlockType = BlockType.Terrace;
                wait.m_blocksCount = 6;
                ForceDisasterStep fire = Step<ForceDisasterStep>(scene);
                SceneData.Set(fire, "m_type", Kinds(fire, "Fire").GetValue(0));
            });
            // At start no riot is scheduled, which the test takes to mean the rating is in the
            // zero-factor band.
            Assert.True(LogIndex("No next riot scheduled!") >= 0);
            // The state goes through an autosave and reload, and still no riot is spawned from it.
            GameState autosave = LevelScene.MainLoop.AutoSave();
            Loading.Instance.LoadSceneForGameState(autosave, true);
            Assert.True(EngineDriver.RunUntil(() => LevelScene.IsPlaying, 30.0f));
            Assert.Equal(-1, LogIndex("Spawn new riot!"));
            RiotManager riots = RiotManager.Instance;
            // Five terraces stand at x = -5, -3, -1, 1 and 3. A riot must still be neither spawned
            // nor scheduled.
            for (int i = 0; i < 5; i++)
            {
                LevelScene.Build(BlockType.Terrace, new Vector2(-5.0f + 2.0f * i, 0.0f));
            }
            Assert.Equal(0, riots.GetProtesterCount());
            Assert.Equal(-1, LogIndex("Next riot scheduled at"));
            // The sixth terrace completes the wait step, so the script forces one fire.
            LevelScene.Build(BlockType.Terrace, new Vector2(5.0f, 0.0f));
            Assert.Equal(1, FireMgr.Instance.GetFireCount());

            // The fire pulls the rating into 66 to 69, below the 70 threshold, so a riot is
            // scheduled and a protester appears.
            Assert.True(EngineDriver.RunUntil(() => riots.GetProtesterCount() == 1, 3.0f));
            Assert.InRange(ApprovalRatingManager.Instance.GetRating(), 66, 69);
            Assert.True(LevelScene.Hud.m_alertRiot.activeSelf);
            Riot riot = Live<Riot>().Single();
            // The protester stands on the platform, at height 0 and parented to it.
            Assert.Equal(0.0f, riot.transform.position.y, 3);
            Assert.Same(level.Platform.transform, riot.transform.parent);
            // The protester's one-second set-fire delay adds a second fire, on a block within 3
            // units of it.
            Assert.True(EngineDriver.RunUntil(() => FireMgr.Instance.GetFireCount() == 2, 1.2f));
            Assert.Contains(LevelScene.Blocks(), b => b.IsInFire() && (b.transform.position - riot.transform.position).magnitude <= 3.0f);
            Assert.Empty(Errors());
        }

        [Fact]
        public void ADueRobberyWaitsForThePopulationThenACriminalAndTheCitizenItRobsAppearOnThePlatform()
        {
            LevelScene level = LevelScene.Start(scene =>
            {
                Arm(scene);
                RobberyManager robberies = scene.Managers.GetComponent<RobberyManager>();
                robberies.m_minPopulationForRobbery = 10;
                robberies.m_robberyTimerRange = new Vector2(4.0f, 4.0f);
                scene.Config.m_robberiesFrequencyFactor = 4.0f;
            });
            RobberyManager robberies = RobberyManager.Instance;

            // Two seconds without enough population bring no robbery.
            EngineDriver.RunSeconds(2.0f);
            Assert.Equal(0, robberies.GetRobberiesCount());
            // A home of ten people meets the minimum of 10, and a robbery follows within 2
            // seconds.
            PopulatedHome();
            Assert.True(EngineDriver.RunUntil(() => robberies.GetRobberiesCount() == 1, 2.0f));

            Robbery robbery = Live<Robbery>().Single();
            Assert.Same(level.Platform.transform, robbery.transform.parent);
            // The robbed citizen is a child of the criminal, placed 0.75 units to its right.
            Assert.Same(robbery.transform, robbery.m_citizen.transform.parent);
            Assert.Equal(0.0f, robbery.transform.position.y, 3);
            Assert.Equal(robbery.transform.position + new Vector3(0.75f, 0.0f, 0.0f), robbery.m_citizen.transform.position);
            Assert.True(LevelScene.Hud.m_alertCrime.activeSelf);
            // Two schedules are logged, one before the robbery and one after it.
            Assert.Equal(2, EngineDriver.Log.Count(l => l.Contains("Next robbery scheduled at")));
            Assert.Empty(Errors());
        }

        [Fact]
        public void AHomeFallingFastAndTiltedDropsACitizenThatTheHospitalChopperRescues()
        {
            LevelScene.Start(Arm);
            Residential home = PopulatedHome();
            Chopper ambulance = Choppers(LevelScene.Build(BlockType.Hospital, new Vector2(4.0f, 0.0f)))[0];
            HudBuildButtons.Instance.SelectTool(HudBuildButtons.ToolMode.None);
            Rigidbody2D body = home.GetComponent<Rigidbody2D>();

            // A 60-degree tilt held for 1.1 seconds drops no one.
            home.transform.rotation = Quaternion.Euler(0.0f, 0.0f, 60.0f);
            EngineDriver.RunSeconds(1.1f);
            Assert.Equal(0, FallenCitizenManager.Instance.GetCitizensCount());
            // Moving the home at 8 units per second while it is tilted drops a citizen within 1.1
            // seconds.
            body.velocity = new Vector2(8.0f, 0.0f);
            Assert.True(EngineDriver.RunUntil(() => FallenCitizenManager.Instance.GetCitizensCount() == 1, 1.1f));
            body.velocity = Vector2.zero;
            FallenCitizen citizen = Live<FallenCitizen>().Single();
            // The citizen's root body starts at half the home's speed, 4 of 8, from the home's
            // position.
            Assert.Equal(new Vector2(4.0f, 0.0f), citizen.transform.parent.GetComponent<Rigidbody2D>().velocity);
            Assert.Equal(home.transform.position, citizen.transform.position);
            Assert.True(LevelScene.Hud.m_alertHealth.activeSelf);

            // Touching the citizen sends the hospital chopper, and saving the citizen unlocks the
            // achievement.
            LevelScene.Touch(citizen.transform.position);
            Assert.True(ambulance.IsBusy());
            Assert.True(EngineDriver.RunUntil(() => FallenCitizenManager.Instance.GetCitizensCount() == 0, 10.0f));
            Assert.True(ProgressionManager.Instance.HasUnlockedAchievement(FallenCitizenManager.Instance.m_citizenSaviorAchievement));
            // One more frame lets the HUD health alert clear.
            EngineDriver.Frame();
            Assert.False(LevelScene.Hud.m_alertHealth.activeSelf);
            Assert.Empty(Errors());
        }

        [Fact]
        public void ADueEarthquakeWaitsForThePopulationThenWarnsShakesTurnsThePlatformBothWaysAndStartsFiresAndFallenCitizens()
        {
            LevelScene level = LevelScene.Start(scene =>
            {
                Arm(scene);
                EarthquakeManager quakes = scene.Managers.GetComponent<EarthquakeManager>();
                quakes.m_minPopulationForEarthquakes = 10;
                quakes.m_earthquakeWaitTime = new Vector2(24.0f, 24.0f);
                quakes.m_earthquakeWarmTime = 0.5f;
                quakes.m_waitTimeOverrideFactor = 2.0f;
                quakes.m_earthquakeDuration = new Vector2(4.0f, 4.0f);
                quakes.m_earthquakeIntensity = new Vector2(1.0f, 1.0f);
                scene.Config.m_earthquakesFrequencyFactor = 4.0f;
                scene.Config.m_earthquakesIntensityFactor = 2.0f;
            });
            EarthquakeManager quakes = EarthquakeManager.Instance;
            Rigidbody2D platform = level.Platform.GetComponent<Rigidbody2D>();
            I2.Loc.LocalizationStandIn.Terms[Advisor.EarthquakeWarningTerm] = "Earthquake coming!";

            // Seven seconds without population bring no earthquake, even though the 24-second wait
            // is scaled.
            EngineDriver.RunSeconds(7.0f);
            Assert.False(quakes.IsEarthquakeActive());
            PopulatedHome();
            Assert.True(EngineDriver.RunUntil(quakes.IsEarthquakeActive, 1.1f));
            // The logged intensity is the drawn intensity 1 times the level factor 2.
            Assert.True(LogIndex("EARTHQUAKE! duration=4 intensity=2") >= 0);
            Assert.Equal(0.0f, platform.angularVelocity);
            Assert.True(EngineDriver.RunUntil(() => platform.angularVelocity != 0.0f, 1.1f));
            float turn = platform.angularVelocity;
            // The shake gives the platform an angular velocity of intensity over inertia, turned
            // from radians to degrees. With an inertia of 1, that is 2 x 180 / pi, about 114.59.
            Assert.Equal(2.0f / platform.inertia * 180.0f / Mathf.PI, turn, 3);
            Assert.True(LogIndex("EarthquakeShake 2") >= 0);
            // The next change brings the angular velocity back to 0: an equal turn the other way.
            Assert.True(EngineDriver.RunUntil(() => platform.angularVelocity != turn, 1.1f));
            Assert.Equal(0.0f, platform.angularVelocity, 3);
            Assert.Equal("Earthquake coming!", Advisor.Instance.m_advisorTextNoImage.text);

            // During the quake two fires start and two citizens fall.
            Assert.True(EngineDriver.RunUntil(() => FireMgr.Instance.GetFireCount() == 2, 1.1f));
            Assert.Equal(2, FallenCitizenManager.Instance.GetCitizensCount());
            // The 4-second quake ends, and another starts within 1.5 seconds.
            Assert.True(EngineDriver.RunUntil(() => !quakes.IsEarthquakeActive(), 2.1f));
            Assert.True(EngineDriver.RunUntil(quakes.IsEarthquakeActive, 1.5f));
            int shakes = EngineDriver.Log.Count(l => l.StartsWith("EarthquakeShake"));
            // The new quake logs another shake.
            Assert.True(EngineDriver.RunUntil(() => EngineDriver.Log.Count(l => l.StartsWith("EarthquakeShake")) > shakes, 1.1f));
            Assert.Empty(Errors());
        }

        [Fact]
        public void ABlockTouchingASolarPlantHeatsUpThenCatchesFireWhileOneMovedAwayCoolsDown()
        {
            LevelScene.Start(scene =>
            {
                Arm(scene);
                // The solar plant's Heat child is a trigger on layer 11, 1.4 x 0.8 and half a unit
                // up. At 1.05 units it overlaps both side terraces, but not the one at 4.
                GameObject heat = LevelScene.Child(scene.Prefab(BlockType.SolarPlant), "Heat");
                heat.layer = 11;
                heat.transform.localPosition = new Vector3(0.0f, 0.5f, 0.0f);
                BoxCollider2D collider = heat.AddComponent<BoxCollider2D>();
                collider.size = new Vector2(1.4f, 0.8f);
                collider.isTrigger = true;
            });
            LevelScene.Build(BlockType.SolarPlant, new Vector2(0.0f, 0.0f));
            BaseBlock right = LevelScene.Build(BlockType.Terrace, new Vector2(1.05f, 0.0f));
            BaseBlock left = LevelScene.Build(BlockType.Terrace, new Vector2(-1.05f, 0.0f));
            BaseBlock far = LevelScene.Build(BlockType.Terrace, new Vector2(4.0f, 0.0f));

            EngineDriver.RunSeconds(1.5f);
            // A blue channel strictly between 0 and 1 shows the tint is part-way toward hot.
            Assert.InRange(right.GetComponent<SpriteRenderer>().color.b, 0.01f, 0.99f);
            Assert.InRange(left.GetComponent<SpriteRenderer>().color.b, 0.01f, 0.99f);
            Assert.Equal(Color.white, far.GetComponent<SpriteRenderer>().color);
            // A terrace moved away from the heat returns to white within two frames.
            left.transform.position = new Vector3(-4.0f, 0.0f, 0.0f);
            EngineDriver.Frames(2);
            Assert.Equal(Color.white, left.GetComponent<SpriteRenderer>().color);

            // The heated terrace catches fire within 2 more seconds, and its tint resets to white.
            Assert.True(EngineDriver.RunUntil(right.IsInFire, 2.0f));
            Assert.Equal(Color.white, right.GetComponent<SpriteRenderer>().color);
            Assert.False(left.IsInFire() || far.IsInFire());
            Assert.Empty(Errors());
        }

        [Fact]
        public void TheDisastersTheEarthquakeAndTheStationsChopperComeBackFromTheAutosaveAsTheyWereSaved()
        {
            LevelScene.Start(scene =>
            {
                Arm(scene);
                // The 30-second quake is still active at the save.
                scene.Managers.GetComponent<EarthquakeManager>().m_earthquakeDuration = new Vector2(30.0f, 30.0f);
                // A 5-second hit time outlasts the one-second attack, so the fire survives the
                // chopper.
                scene.Managers.GetComponent<FireMgr>().m_fireVFX.GetComponent<Fire>().m_hitTime = 5.0f;
                WaitBlockStep wait = Step<WaitBlockStep>(scene);
                wait.m_waitForBlockType = BlockType.Terrace;
                wait.m_blocksCount = 1;
                ForceMultipleDisasterStep force = Step<ForceMultipleDisasterStep>(scene);
                // One terrace triggers a fire, a riot, a robbery and a fallen citizen together,
                // and then an earthquake.
                SceneData.Set(force, "m_types", Kinds(force, "Fire", "Riot", "Robbery", "FallenCitizen"));
                ForceDisasterStep quake = Step<ForceDisasterStep>(scene);
                SceneData.Set(quake, "m_type", Kinds(quake, "Earthquake").GetValue(0));
            });
            int station = LevelScene.Build(BlockType.FireStation, new Vector2(-5.0f, 0.0f)).BlockID;
            int terrace = LevelScene.Build(BlockType.Terrace, new Vector2(3.0f, 3.0f)).BlockID;
            EngineDriver.RunSeconds(1.0f);
            HudBuildButtons.Instance.SelectTool(HudBuildButtons.ToolMode.None);
            LevelScene.Touch(Live<Fire>().Single().transform.position);
            Chopper chopper = Choppers(LevelScene.MainLoop.GetBlockByID(station))[0];
            // The save is taken while the chopper's attack is running, so the chopper's state is
            // saved mid-mission.
            Assert.True(EngineDriver.RunUntil(() => chopper.Save().state == Chopper.State.WaitAttackToFinish, 10.0f));
            GameState saved = LevelScene.MainLoop.AutoSave();
            Assert.Equal(terrace, saved.m_fires.m_firesArray.Single().m_blockInFireId);
            Assert.Single(saved.m_riots.m_protestersArray);
            Assert.Single(saved.m_robberies.m_robberiesArray);
            Assert.Single(saved.m_fallenCitizens.m_citizensArray);
            Assert.True(saved.m_earthquake.m_activeEarthquake);
            Assert.Single(saved.m_choppers);

            // The autosave is read back from disk. One more second of play moves the live game
            // past the saved state, so a match after loading must come from the file.
            GameState autosave = new GameState();
            Assert.Equal(GameState.LoadResult.Sucessfull, autosave.LoadAutoSave());
            EngineDriver.RunSeconds(1.0f);
            Loading.Instance.LoadSceneForGameState(autosave, true);
            Assert.True(EngineDriver.RunUntil(() => LogIndex("Chopper was loaded") >= 0, 30.0f));
            // A fresh save right after the load is compared, number by number to 3 decimals, with
            // the one before.
            GameState loaded = LevelScene.MainLoop.AutoSave();

            float[] before = Numbers(Disasters(saved)).ToArray();
            float[] after = Numbers(Disasters(loaded)).ToArray();
            Assert.Equal(before.Length, after.Length);
            Assert.All(before.Zip(after), pair => Assert.Equal(pair.First, pair.Second, 3));
            // The station block was recreated by the load, so its chopper is fetched again.
            chopper = Choppers(LevelScene.MainLoop.GetBlockByID(station))[0];
            EngineDriver.Frame();
            Assert.True(chopper.IsBusy());
            // The resumed attack lasts one second. The fire outlives it and the quake is still
            // active.
            Assert.True(EngineDriver.RunUntil(() => !chopper.IsBusy(), 1.1f));
            Assert.True(EngineDriver.RunUntil(() => LevelScene.IsPlaying, 5.0f));
            Assert.Equal(1, FireMgr.Instance.GetFireCount());
            Assert.True(EarthquakeManager.Instance.IsEarthquakeActive());
            Assert.Empty(Errors());
        }

        /// <summary>
        /// The order of these parts must match on both sides, because the numbers are paired in
        /// order.
        /// </summary>
        private static object[] Disasters(GameState state)
        {
            return new object[] { state.m_fires, state.m_riots, state.m_robberies, state.m_fallenCitizens, state.m_earthquake, state.m_choppers };
        }

        /// <summary>
        /// Every number a saved state holds, in field order through its arrays and records.
        /// </summary>
        private static IEnumerable<float> Numbers(object data)
        {
            // Floats are kept as they are; ints, bools and enums become floats, with true as 1.
            // Collections are flattened, and anything else is walked through its public and
            // private instance fields. Both states pass through the same types, so their values
            // line up pair by pair.
            switch (data)
            {
                case float number:
                    return new[] { number };
                case int or bool or Enum:
                    return new[] { Convert.ToSingle(data) };
                case IEnumerable items:
                    return items.Cast<object>().SelectMany(Numbers);
                default:
                    return data.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .SelectMany(f => Numbers(f.GetValue(data)));
            }
        }

        private static T[] Live<T>() where T : ChopperTarget
        {
            // FindObjectsOfTypeAll can also return objects that are not in play. Targets whose
            // type reads Max are dropped, and the tests expect the rest to be the spawned ones.
            return Resources.FindObjectsOfTypeAll<T>().Where(t => t.GetTargetType() != ChopperTarget.Type.Max).ToArray();
        }

        /// <summary>
        /// A windmill, an office and a home of 10 people, once the city has been checked.
        /// </summary>
        private static Residential PopulatedHome()
        {
            // The home's population must reach 10 within 1.1 seconds, which meets every minimum of
            // 10 set in these tests.
            LevelScene.PowerAndJobs();
            Residential home = (Residential)LevelScene.Build(BlockType.Residential, new Vector2(0.0f, 0.0f));
            Assert.True(EngineDriver.RunUntil(() => ResidentialManager.Instance.TotalPopulationReal == 10, 1.1f));
            return home;
        }
    }
}
