/*
 * Builds a level scene entirely in code and plays it the way a user would. Start boots the game,
 * registers a builder under the scene name with EngineDriver and asks Loading for that name, so
 * the builder runs inside the engine's own scene load. The builder makes every root inactive,
 * wires fields, block prefabs and the HUD prefab, runs the caller's hook and only then activates
 * the roots. Once the level plays, static helpers reach the live singletons. Build, Select and
 * Touch tap a tool button and press a point through GameInput's test input, and Blocks lists what
 * MainLoop holds so the new block can be picked out.
 */
using System;
using System.Collections.Generic;
using Balancity.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Balancity.Tests
{
    /// <summary>
    /// What a level scene holds, built the way the engine would load it: the objects, their
    /// serialized fields and the prefabs they name. Blocks are 1x1 blank sprites with their pivot
    /// at the bottom centre, on layer BlocksLayer; the platform's top is at y = 0; the camera looks
    /// at (0, 5) with size 7. Setup hooks run on the built objects before they wake.
    /// </summary>
    public sealed class LevelScene
    {
        /// <summary>
        /// Scene name used for registration and as the level UID; the menu test checks that Loading
        /// reports it after a resume.
        /// </summary>
        public const string FreeBuild = "FreeBuild";
        /// <summary>
        /// Every block prefab gets layer 8, and it is the only layer in the build buttons' blocks
        /// mask.
        /// </summary>
        public const int BlocksLayer = 8;
        /// <summary>
        /// Tree canopies sit on this layer, which is set to collide only with itself.
        /// </summary>
        public const int TreeOverlapLayer = 9;

        /// <summary>
        /// Filled by Block&lt;T&gt; as the block setups are made, and cleared at the start of every
        /// build, so Prefab returns objects from the latest load.
        /// </summary>
        private readonly Dictionary<(BlockType, int), GameObject> m_prefabs = new Dictionary<(BlockType, int), GameObject>();

        public GameObject Level { get; private set; }
        public LevelConfig Config { get; private set; }
        public MilestoneSetup Milestones { get; private set; }
        public ScenarioBasics Basics { get; private set; }
        public GameObject HudPrefab { get; private set; }
        public GameObject Managers { get; private set; }
        public Platform Platform { get; private set; }
        public Camera Camera { get; private set; }
        public GameOverTrigger GameOverTrigger { get; private set; }

        public static MainLoop MainLoop => MainLoop.Instance;

        /// <summary>
        /// A hard cast: it gives null while there is no menu manager and throws
        /// InvalidCastException if the current one is not the HUD.
        /// </summary>
        public static HudMenuManager Hud => (HudMenuManager)BaseMenuManager.Instance;

        /// <summary>
        /// Boots, loads the level registered under name through Loading and runs until it plays.
        /// </summary>
        public static LevelScene Start(Action<LevelScene> setup = null, string name = FreeBuild)
        {
            // Boot comes first because it builds the global config the level reads and leaves the
            // main menu loaded; the builder is registered before LoadScene asks for the scene.
            Boot();
            LevelScene scene = Register(name, setup);
            Loading.Instance.LoadScene(name);
            Assert.True(EngineDriver.RunUntil(() => IsPlaying, 30.0f));
            return scene;
        }

        /// <summary>
        /// All three must hold: the loop exists, its state is Playing and Loading has finished.
        /// </summary>
        public static bool IsPlaying =>
            MainLoop != null && MainLoop.State == MainLoop.MainLoopState.Playing && !Loading.Instance.GetIsLoading();

        /// <summary>
        /// The boot scene with the global data a level reads, run until the main menu has loaded.
        /// </summary>
        public static void Boot()
        {
            BootScene.Build(CreateGlobalConfig());
            Assert.True(EngineDriver.RunUntil(Program.MainMenuLoaded, 30.0f));
        }

        /// <summary>
        /// The builder closure captures scene, so the object returned now gets Level, Config and
        /// the other properties filled when the engine later loads the scene; each load rebuilds
        /// into this same object.
        /// </summary>
        public static LevelScene Register(string name, Action<LevelScene> setup = null)
        {
            LevelScene scene = new LevelScene();
            EngineDriver.RegisterScene(name, () => scene.Build(name, setup));
            return scene;
        }

        public static GlobalConfig CreateGlobalConfig()
        {
            // Starts from BootScene's config and adds the UI prefabs and store values that a level
            // touches.
            GlobalConfig config = BootScene.CreateGlobalConfig();
            UIReferences ui = config.GetUIReferences();
            ui.m_alertNoPower = EngineDriver.CreatePrefab("AlertNoPower");
            ui.m_alertNoWork = EngineDriver.CreatePrefab("AlertNoWork");
            ui.m_alertNoElevator = EngineDriver.CreatePrefab("AlertNoElevator");
            ui.m_fireworksPrefab = EngineDriver.CreatePrefab("Fireworks");
            ui.m_solarPlantHeatingFx = EngineDriver.CreatePrefab("SolarHeatingFx");
            ui.m_dooberCoin = EngineDriver.CreatePrefab("DooberCoin");
            // The coin doober carries a text, an Animation that does not autoplay and a 0.5 s
            // pickup clip calling TerminateDoober at its end.
            Doober doober = ui.m_dooberCoin.AddComponent<Doober>();
            doober.m_textRef = Child(ui.m_dooberCoin, "Text").AddComponent<Text>();
            doober.m_animationController = ui.m_dooberCoin.AddComponent<Animation>();
            doober.m_animationController.playAutomatically = false;
            doober.m_OnPickupAnimation = EngineDriver.CreateClip("DooberPickup", 0.5f, (0.5f, "TerminateDoober"));
            EngineDriver.AddClip(doober.m_animationController, doober.m_OnPickupAnimation);
            StoreConfig store = config.GetStoreConfig();
            // GoalSetup resets this to 0 for the goal tests.
            store.m_heightCreditsToWin = 10;
            store.m_heightCreditsMultiplier = new[] { 1, 2, 3 };
            // Three approval levels at rating thresholds 0, 40 and 70, with riot-frequency factors
            // 2, 1 and 0.5.
            SceneData.Set(config, "m_approvalLevels", new[] { Approval(0, 2.0f), Approval(40, 1.0f), Approval(70, 0.5f) });
            return config;
        }

        public GameObject Prefab(BlockType type, int level = 0)
        {
            // Throws KeyNotFoundException for a pair never set up, e.g. (Residential, 2); only
            // Residential and Office have level 1, and SpecialBuilding goes up to level 2.
            return m_prefabs[(type, level)];
        }

        public static HudToolButton Button(BlockType type)
        {
            // Each block type has exactly one build button, made in CreateHudPrefab.
            return HudBuildButtons.Instance.GetToolButton(HudBuildButtons.ToolMode.BuildBlock, type);
        }

        /// <summary>
        /// The destroy tool is registered under BlockType.Basic.
        /// </summary>
        public static HudToolButton DestroyButton =>
            HudBuildButtons.Instance.GetToolButton(HudBuildButtons.ToolMode.DestroyBlock, BlockType.Basic);

        public static Vector2 ToScreen(Vector2 world)
        {
            // Projects onto the z = 0 plane; with the camera at its start of (0, 5), world (0, 5)
            // maps to the screen centre.
            return Camera.main.WorldToScreenPoint(new Vector3(world.x, world.y, 0.0f));
        }

        public static List<BaseBlock> Blocks()
        {
            // Collects every block MainLoop hands to ProcessBlock, in the order it hands them
            // over.
            BlockCollector collector = new BlockCollector();
            MainLoop.ProcessBlocks(collector);
            return collector.m_blocks;
        }

        /// <summary>
        /// Opens the toolbar, taps the block's tool button, then touches the spot: press, hold,
        /// release. Returns the block that was built once it has grown to full size, or null.
        /// </summary>
        public static BaseBlock Build(BlockType type, Vector2 world, int holdFrames = 2)
        {
            Select(Button(type));
            // Snapshot taken before the touch; the new block is the first one not in it, or null
            // if the touch built nothing.
            List<BaseBlock> before = Blocks();
            Touch(world, holdFrames);
            BaseBlock block = Blocks().Find(b => !before.Contains(b));
            // Waits up to 2 s for the block to leave smooth update; Unity's null check also ends
            // the wait if the block is destroyed meanwhile.
            EngineDriver.RunUntil(() => block == null || !block.IsRegisteredInSmoothUpdate, 2.0f);
            return block;
        }

        /// <summary>
        /// Opens the build toolbar if it is hidden (the build button's click), then taps the tool.
        /// </summary>
        public static void Select(HudToolButton tool)
        {
            // ToggleBuildButtons flips the toolbar, so it is called only while the toolbar is
            // hidden; calling it while open would close it.
            if (!HudBuildButtons.Instance.GetBuildButtonsToolbar().activeSelf)
            {
                HudBuildButtons.Instance.ToggleBuildButtons();
            }
            tool.Select();
        }

        /// <summary>
        /// One finger through GameInput's test input: pressed for 1 + holdFrames frames, then
        /// released, then one more frame so that what it made has started.
        /// </summary>
        public static void Touch(Vector2 world, int holdFrames = 2)
        {
            GameInput input = GameInput.Instance;
            // Switched on before every touch so that TestInput drives GameInput's pointer 0.
            input.SetTestInputMode(true);
            input.TestInput(0, true, ToScreen(world));
            // With the default holdFrames of 2 the finger is down for three frames; the two frames
            // after release let the tap's result start.
            EngineDriver.Frames(1 + holdFrames);
            input.TestInput(0, false, ToScreen(world));
            EngineDriver.Frames(2);
        }

        private void Build(string name, Action<LevelScene> setup)
        {
            // Clearing keeps prefabs from an earlier load of this scene out of Prefab's lookups.
            m_prefabs.Clear();
            // Canopies on TreeOverlapLayer then collide only with other canopies, not with blocks
            // or the platform.
            EngineDriver.SetLayerCollisionMask(TreeOverlapLayer, 1 << TreeOverlapLayer);
            List<GameObject> roots = new List<GameObject>();
            // Every root is created inactive and recorded, so no component wakes until the setup
            // hook has run and everything is wired.
            GameObject Root(string rootName)
            {
                GameObject go = new GameObject(rootName);
                go.SetActive(false);
                roots.Add(go);
                return go;
            }

            GameObject cameraObject = Root("Main Camera");
            // The MainCamera tag lets Camera.main, used by ToScreen, find this camera; it sits at
            // z = -10 looking at (0, 5).
            cameraObject.transform.tag = "MainCamera";
            cameraObject.transform.position = new Vector3(0.0f, 5.0f, -10.0f);
            CameraController cameraController = cameraObject.AddComponent<CameraController>();
            // Camera limits: x from -20 to 20, y from -2 to 20, zoom from 3 to 20.
            cameraController.m_horizontalLimits = new Vector2(-20.0f, 20.0f);
            cameraController.m_verticalLimits = new Vector2(-2.0f, 20.0f);
            cameraController.m_zoomLimits = new Vector2(3.0f, 20.0f);
            Camera = cameraObject.GetComponent<Camera>();

            Root("EventSystem").AddComponent<EventSystem>();

            Level = Root(name);
            Config = Level.AddComponent<LevelConfig>();
            // The UID equals the scene name, and autosave is on; the menu and goal tests rely on
            // that to resume the level.
            Config.m_levelUID = name;
            Config.m_autoSave = true;
            Config.m_isFreeBuildLevel = true;
            Config.m_cameraStartPos = new Vector2(0.0f, 5.0f);
            Config.m_blocksSetup = Level.AddComponent<BlocksSetup>();
            // Every block type and level from BlockSetups, written into the setup's field by name.
            SceneData.Set(Config.m_blocksSetup, "m_blockSetup", BlockSetups());
            Milestones = Level.AddComponent<MilestoneSetup>();
            // Each milestone pairs a max height with a max population: 100/20, 200/60 and
            // 300/1000.
            Milestones.m_milestones = new[] { Milestone(100, 20), Milestone(200, 60), Milestone(300, 1000) };
            Config.m_milestoneSetup = Milestones;

            Root("MainLoop").AddComponent<MainLoop>();

            GameObject basics = Root("ScenarioBasics");
            Basics = basics.AddComponent<ScenarioBasics>();
            HudPrefab = CreateHudPrefab();
            // The HUD prefab is handed to ScenarioBasics; tests that change the HUD change this
            // prefab in their setup hook.
            SceneData.Set(Basics, "m_hudPrefab", HudPrefab);
            GameObject explosion = EngineDriver.CreatePrefab("BlockExplosion");
            explosion.AddComponent<ParticleSystem>();
            explosion.AddComponent<ParticleSystemRenderer>();
            SceneData.Set(Basics, "m_blockExplosionFX", explosion);
            SceneData.Set(Basics, "m_heightLimit", Child(basics, "HeightLimit"));
            SceneData.Set(Basics, "m_heightMaxBar", Child(basics, "HeightMaxBar"));

            Root("GameInput").AddComponent<GameInput>();

            Managers = Root("Managers");
            FireMgr fires = Managers.AddComponent<FireMgr>();
            fires.m_fireTimerRange = new Vector2(300.0f, 600.0f);
            fires.m_fireSpreadingTimerRange = new Vector2(30.0f, 60.0f);
            SceneData.Set(Managers.AddComponent<RiotManager>(), "m_riotTimerRange", new Vector2(300.0f, 600.0f));
            Managers.AddComponent<RobberyManager>().m_robberyTimerRange = new Vector2(300.0f, 600.0f);
            Managers.AddComponent<FallenCitizenManager>();
            Managers.AddComponent<EarthquakeManager>().m_earthquakeWaitTime = new Vector2(300.0f, 600.0f);
            Managers.AddComponent<ApprovalRatingManager>();
            Managers.AddComponent<ChopperManager>();
            Managers.AddComponent<PowerupMgr>();

            GameObject platform = Root("Platform");
            platform.transform.tag = "Platform";
            // The 12 × 1 box centred at y = -0.5 puts the platform's top at y = 0 and its edges at
            // x = -6 and 6.
            platform.transform.position = new Vector3(0.0f, -0.5f, 0.0f);
            platform.AddComponent<BoxCollider2D>().size = new Vector2(12.0f, 1.0f);
            platform.AddComponent<Rigidbody2D>();
            Platform = platform.AddComponent<Platform>();

            GameObject trigger = Root("GameOverTrigger");
            // A 200 × 2 trigger centred 30 below the platform, spanning x -100 to 100 and y -31 to
            // -29.
            trigger.transform.position = new Vector3(0.0f, -30.0f, 0.0f);
            BoxCollider2D triggerCollider = trigger.AddComponent<BoxCollider2D>();
            triggerCollider.size = new Vector2(200.0f, 2.0f);
            triggerCollider.isTrigger = true;
            GameOverTrigger = trigger.AddComponent<GameOverTrigger>();

            // The hook sees every object built but none awake; only after it returns are the roots
            // activated, in creation order.
            setup?.Invoke(this);
            foreach (GameObject root in roots)
            {
                root.SetActive(true);
            }
        }

        private GameObject CreateHudPrefab()
        {
            GameObject hud = EngineDriver.CreatePrefab("Hud");
            HudMenuManager menu = hud.AddComponent<HudMenuManager>();
            menu.m_powerupButtons = Child(hud, "PowerupButtons");
            menu.m_creditsInfo = Child(hud, "CreditsInfo");
            menu.m_hudCreditsText = menu.m_creditsInfo.AddComponent<Text>();
            menu.m_hudCreditsText.text = "[CREDITS]";
            menu.m_alertFire = Alert(hud, "AlertFire");
            menu.m_alertCrime = Alert(hud, "AlertCrime");
            menu.m_alertHealth = Alert(hud, "AlertHealth");
            menu.m_alertRiot = Alert(hud, "AlertRiot");
            menu.m_dooberCanvas = Child(hud, "DooberCanvas");
            // The goals container that GoalSetup fills with panels.
            menu.m_hudGoalsContainer = Child(hud, "Goals").AddComponent<HudGoalsContainer>();
            menu.m_milestoneCelebrationPrefab = CreateCelebrationPrefab();

            GameObject build = Child(hud, "BuildButtons");
            HudBuildButtons buttons = build.AddComponent<HudBuildButtons>();
            GameObject toolbar = Child(build, "Toolbar");
            GameObject panel = Child(toolbar, "Panel");
            // Enum values 1 through SpecialBuilding each get a build button, value 0 gets none,
            // and the destroy tool is added after them.
            for (int i = 1; i <= (int)BlockType.SpecialBuilding; i++)
            {
                ToolButton(panel, HudBuildButtons.ToolMode.BuildBlock, (BlockType)i);
            }
            ToolButton(panel, HudBuildButtons.ToolMode.DestroyBlock, BlockType.Basic);
            GameObject buildButton = Child(build, "BuildButton");
            SceneData.Set(buttons, "m_buildButtonsToolbar", toolbar);
            SceneData.Set(buttons, "m_buildPanelArrow", Child(build, "Arrow"));
            SceneData.Set(buttons, "m_buildButtonImage", buildButton.AddComponent<Image>());
            SceneData.Set(buttons, "m_buildButton", buildButton.AddComponent<Button>());
            SceneData.Set(buttons, "m_buildDeniedPrefab", EngineDriver.CreatePrefab("BuildDenied"));
            SceneData.Set(buttons, "m_buildAreaPrefab", EngineDriver.CreatePrefab("BuildArea"));
            GameObject highlight = EngineDriver.CreatePrefab("NewHighlight");
            highlight.AddComponent<RectTransform>();
            SceneData.Set(buttons, "m_buttonNewHighlight", highlight);
            // 1 << 8 = 256, the blocks layer alone.
            SceneData.Set(buttons, "m_blocksLayerMask", new LayerMask { value = 1 << BlocksLayer });

            GameObject info = Child(hud, "Info");
            GameObject coinIcon = Child(info, "CoinIcon");
            coinIcon.transform.position = new Vector3(100.0f, 1850.0f, 0.0f);
            SceneData.Set(info.AddComponent<HudInfo>(), "m_coinIcon", coinIcon.transform);
            Child(hud, "MainButtons").AddComponent<HudMainButtons>();

            GameObject advisorObject = Child(hud, "Advisor");
            Advisor advisor = advisorObject.AddComponent<Advisor>();
            advisor.m_advisorPanel = Child(advisorObject, "Panel");
            // Starts hidden; the balloon test waits for it to hide again after the prize wait.
            advisor.m_advisorPanel.SetActive(false);
            advisor.m_advisorTextNoImage = Child(advisor.m_advisorPanel, "Text").AddComponent<Text>();
            advisor.m_advisorTextImage = Child(advisor.m_advisorPanel, "TextImage").AddComponent<Text>();
            advisor.m_advisorImage = Child(advisor.m_advisorPanel, "Image").AddComponent<Image>();
            advisor.m_advisorAnimation = advisorObject.AddComponent<Animation>();
            advisor.m_advisorAnimation.playAutomatically = false;
            advisor.m_advisorAnimation.clip = EngineDriver.CreateClip("AdvisorShow", 0.3f);
            advisor.m_textBipSound = EngineDriver.CreateAudioClip("Bip", 0.1f);
            return hud;
        }

        private static GameObject CreateCelebrationPrefab()
        {
            GameObject prefab = EngineDriver.CreatePrefab("MilestoneCelebration");
            MilestoneCelebration celebration = prefab.AddComponent<MilestoneCelebration>();
            SceneData.Set(celebration, "m_textNewHeightLimit", Child(prefab, "HeightLimit").AddComponent<Text>());
            SceneData.Set(celebration, "m_textNextTarget", Child(prefab, "NextTarget").AddComponent<Text>());
            GameObject icons = Child(prefab, "Icons");
            SceneData.Set(celebration, "m_imageNewMilestone", Child(icons, "New").AddComponent<Image>());
            SceneData.Set(celebration, "m_imageLockedMilestone", Child(icons, "Locked").AddComponent<Image>());
            celebration.m_currentMilestoneIcon = Child(prefab, "Current").AddComponent<Image>();
            return prefab;
        }

        private static void ToolButton(GameObject panel, HudBuildButtons.ToolMode mode, BlockType type)
        {
            // Button objects are named like "BuildBlock_Residential" and "DestroyBlock_Basic".
            GameObject go = Child(panel, mode + "_" + type);
            HudToolButton button = go.AddComponent<HudToolButton>();
            SceneData.Set(button, "m_toolMode", mode);
            SceneData.Set(button, "m_blockType", type);
            SceneData.Set(button, "m_button", go.AddComponent<Button>());
            SceneData.Set(button, "m_image", go.AddComponent<Image>());
        }

        private BlocksSetup.BlockTypeSetup[] BlockSetups()
        {
            Vector2[] right = { new Vector2(1.0f, 0.0f) };
            // Residential and Office have a mergeable level 0 and a level 1 two units wide,
            // SpecialBuilding has three levels with no merge checks, and every other type has a
            // single level.
            return new[]
            {
                Setup(BlockType.Basic, Block<BaseBlock>(BlockType.Basic, 0)),
                Setup(BlockType.Residential, Mergeable(Block<Residential>(BlockType.Residential, 0, Consumer), right),
                    LevelOf(Block<Residential>(BlockType.Residential, 1, Consumer, 2.0f))),
                Setup(BlockType.Office, Mergeable(Block<Office>(BlockType.Office, 0, Employer), right),
                    LevelOf(Block<Office>(BlockType.Office, 1, Employer, 2.0f))),
                Setup(BlockType.Terrace, Block<Terrace>(BlockType.Terrace, 0)),
                Setup(BlockType.PowerPlant, Block<PowerPlant>(BlockType.PowerPlant, 0, p => p.m_powerOutput = 10)),
                Setup(BlockType.Windmill, Block<Windmill>(BlockType.Windmill, 0, w =>
                {
                    w.m_powerOutput = 4;
                    w.m_wheelRotationSpeed = 90.0f;
                    w.m_wheelTransform = Child(w.gameObject, "Wheel").transform;
                    // The wheel child sits one unit above the windmill's pivot, at its top.
                    w.m_wheelTransform.localPosition = new Vector3(0.0f, 1.0f, 0.0f);
                })),
                Setup(BlockType.SolarPlant, Block<SolarPlant>(BlockType.SolarPlant, 0, s => s.m_powerOutput = 4)),
                Setup(BlockType.Tree, Block<ParkTree>(BlockType.Tree, 0, t =>
                {
                    GameObject overlap = Child(t.gameObject, "Overlap");
                    overlap.layer = TreeOverlapLayer;
                    BoxCollider2D canopy = overlap.AddComponent<BoxCollider2D>();
                    // The canopy is a 1.5 × 1 trigger centred 0.5 above the pivot, so it covers
                    // the tree and reaches 0.25 past it on each side.
                    canopy.size = new Vector2(1.5f, 1.0f);
                    canopy.offset = new Vector2(0.0f, 0.5f);
                    canopy.isTrigger = true;
                    overlap.AddComponent<ParkTreeOverlap>();
                })),
                Setup(BlockType.Elevator, Block<Elevator>(BlockType.Elevator, 0, e =>
                {
                    e.m_elevatorBoxPrefab = Vehicle("ElevatorBox");
                    // The elevator box moves between (0, 0) and (0, 1).
                    e.m_movementWaypoints = new[] { new Vector2(0.0f, 0.0f), new Vector2(0.0f, 1.0f) };
                })),
                Setup(BlockType.FireStation, Block<FireStation>(BlockType.FireStation, 0, s => s.m_chopperPrefab = Chopper(ChopperTarget.Type.Fire))),
                Setup(BlockType.PoliceStation, Block<PoliceStation>(BlockType.PoliceStation, 0,
                    s => s.m_chopperPrefab = Chopper(ChopperTarget.Type.Robbery, ChopperTarget.Type.Riot))),
                Setup(BlockType.Hospital, Block<Hospital>(BlockType.Hospital, 0, s => s.m_chopperPrefab = Chopper(ChopperTarget.Type.FallenCitizen))),
                Setup(BlockType.ControlTower, Block<ControlTower>(BlockType.ControlTower, 0)),
                Setup(BlockType.TrainStation, Block<TrainStation>(BlockType.TrainStation, 0, t => t.m_trainPrefabs = new[] { Vehicle("Train") })),
                Setup(BlockType.Highway, Block<Highway>(BlockType.Highway, 0, h =>
                {
                    h.m_carPrefabs = new[] { Vehicle("Car") };
                    // Cars travel between (-0.5, 0.2) and (0.5, 0.2).
                    h.m_movementWaypoints = new[] { new Vector2(-0.5f, 0.2f), new Vector2(0.5f, 0.2f) };
                })),
                Setup(BlockType.PlaneTunnel, Block<PlaneTunnel>(BlockType.PlaneTunnel, 0)),
                Setup(BlockType.SpecialBuilding, Block<SpecialBuilding>(BlockType.SpecialBuilding, 0),
                    Block<SpecialBuilding>(BlockType.SpecialBuilding, 1), Block<SpecialBuilding>(BlockType.SpecialBuilding, 2)),
            };
        }

        private static void Consumer(BaseBlock block)
        {
            // Each home uses 1 power and 1 work.
            block.m_powerConsumption = 1;
            block.m_workConsumption = 1;
        }

        private static void Employer(Office office)
        {
            office.m_powerConsumption = 1;
            // An office uses 1 power and supplies 4 work.
            office.m_workOutput = 4;
        }

        private GameObject Block<T>(BlockType type, int level, Action<T> configure = null, float width = 1.0f) where T : BaseBlock
        {
            // Prefab names follow type_level, e.g. "Residential_1".
            GameObject prefab = EngineDriver.CreatePrefab(type + "_" + level);
            prefab.layer = BlocksLayer;
            prefab.transform.tag = "Block";
            // BlankSprite makes the block width × 1 units with its pivot at the bottom centre, so
            // a block's position is the middle of its base.
            prefab.AddComponent<SpriteRenderer>().sprite = BlankSprite(width, 1.0f);
            prefab.AddComponent<BoxCollider2D>();
            prefab.AddComponent<Rigidbody2D>();
            T block = prefab.AddComponent<T>();
            // Each block refers back to its own prefab.
            block.m_prefabReference = prefab;
            SceneData.Set(block, "m_blockLevel", level);
            // configure runs after the shared fields, so it can override them.
            configure?.Invoke(block);
            // Stored under (type, level), replacing any earlier prefab for the same pair.
            m_prefabs[(type, level)] = prefab;
            return prefab;
        }

        private static GameObject Vehicle(string name)
        {
            GameObject prefab = EngineDriver.CreatePrefab(name);
            // Vehicles are 0.5 × 0.3 sprites.
            prefab.AddComponent<SpriteRenderer>().sprite = BlankSprite(0.5f, 0.3f);
            return prefab;
        }

        private static GameObject Chopper(params ChopperTarget.Type[] targets)
        {
            GameObject prefab = Vehicle("Chopper");
            Chopper chopper = prefab.AddComponent<Chopper>();
            chopper.m_wanderingAreaSize = new Vector2(4.0f, 2.0f);
            chopper.m_idleWaitTimeRange = new Vector2(1.0f, 2.0f);
            // One target definition per type, with its other fields left at their defaults.
            chopper.m_targetTypeDefs = Array.ConvertAll(targets, t => new Chopper.TargetTypeDef { m_targetType = t });
            return chopper.gameObject;
        }

        private static BlocksSetup.BlockTypeSetup Setup(BlockType type, params object[] levels)
        {
            // Levels may be given as ready BlockSetupLevels or as bare prefabs, which LevelOf
            // wraps; any other object makes the cast throw.
            return new BlocksSetup.BlockTypeSetup
            {
                m_type = type,
                m_levels = Array.ConvertAll(levels, l => l as BlocksSetup.BlockSetupLevels ?? LevelOf((GameObject)l)),
            };
        }

        private static BlocksSetup.BlockSetupLevels LevelOf(GameObject prefab)
        {
            // An empty array rather than null leaves the level with no next-state check points.
            return new BlocksSetup.BlockSetupLevels { m_prefab = prefab, m_nextStateChecks = new BlocksSetup.NextStateCheckPoints[0] };
        }

        /// <summary>
        /// Merges with the same block beside it (the check points are offsets from the collider
        /// centre) into one next-level block standing on the same ground between them.
        /// </summary>
        private static BlocksSetup.BlockSetupLevels Mergeable(GameObject prefab, params Vector2[] checks)
        {
            BlocksSetup.BlockSetupLevels level = LevelOf(prefab);
            // Example: a home at x = 0 has its collider centre at (0, 0.5), so it checks (1, 0.5),
            // inside a home at x = 1. The level-1 block goes to (0.5, 0), on the ground between
            // them, and its width of 2 covers both.
            level.m_nextStateOffset = new Vector2(0.5f, -0.5f);
            level.m_nextStateChecks = new[] { new BlocksSetup.NextStateCheckPoints { m_checkCoord = checks } };
            return level;
        }

        private static MilestoneSetup.MilestoneConfig Milestone(int maxHeight, int maxPopulation)
        {
            return new MilestoneSetup.MilestoneConfig { m_maxHeight = maxHeight, m_maxPopulation = maxPopulation };
        }

        private static ApprovalRatingManager.ApprovalLevel Approval(int threshold, float riotsFactor)
        {
            return new ApprovalRatingManager.ApprovalLevel { m_ratingThreshold = threshold, m_riotsFrequencyFactor = riotsFactor };
        }

        public static Sprite BlankSprite(float width, float height)
        {
            // Sprite.Create's default of 100 pixels per unit makes a texture of width × 100 pixels
            // exactly width units wide. For example, 2.0 gives 200 px and 2 units; the pivot (0.5,
            // 0) is the bottom centre.
            Texture2D texture = new Texture2D((int)(width * 100), (int)(height * 100));
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.0f));
        }

        private static GameObject Alert(GameObject parent, string name)
        {
            GameObject alert = Child(parent, name);
            // Alerts start hidden.
            alert.SetActive(false);
            return alert;
        }

        /// <summary>
        /// A child made before its components, so that a prefab's children stay assets.
        /// </summary>
        /// <summary>
        /// A windmill and an office that power and employ the homes built within 5 units of x = 0.
        /// </summary>
        public static void PowerAndJobs()
        {
            // The windmill at x = -2 and the office at x = -4 both stand on the platform, which
            // spans x -6 to 6, left of the homes the tests build from x = 0.
            Build(BlockType.Windmill, new Vector2(-2.0f, 0.0f));
            Build(BlockType.Office, new Vector2(-4.0f, 0.0f));
        }

        public static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            // Parented after creation and zeroed locally, so the child sits at its parent's origin
            // wherever the parent is.
            go.transform.SetParent(parent.transform);
            go.transform.localPosition = Vector3.zero;
            return go;
        }

        /// <summary>
        /// Gathers the blocks MainLoop.ProcessBlocks visits, in visiting order, for Blocks().
        /// </summary>
        private sealed class BlockCollector : MainLoop.CustomBlockProcess
        {
            public readonly List<BaseBlock> m_blocks = new List<BaseBlock>();

            public override bool ProcessBlock(BaseBlock b)
            {
                m_blocks.Add(b);
                return true;
            }
        }
    }
}
