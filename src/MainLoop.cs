/*
 * Runs one level's play session as a singleton component. It keeps the registries of platforms,
 * building blocks (one list of all blocks and one list per type), energy blocks, offices and
 * special buildings, and it moves the session between None, WaitingForStarts, LoadingGameState,
 * Playing and GameOver. Update runs the per-frame work: time scale, autosave, rewind snapshots,
 * the height-limit ruler, the max-height bar and its coin rewards, input, and block smooth
 * updates. FixedUpdate switches to Playing after a few steps, adds up played time, runs
 * CheckBlocks about once per second and turns physics back on after a load. Placing and removing
 * special buildings moves the current milestone, which sets the ruler height. GetNewGameState
 * captures the session, and LoadGameState rebuilds it from saved data in several passes.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Balancity
{
    /// <summary>
    /// Singleton that owns the block and platform registries and the session state machine. The
    /// other game systems reach it through MonoSingleton&lt;MainLoop&gt;.Instance.
    /// </summary>
    public class MainLoop : MonoSingleton<MainLoop>
    {
        #region Private Members
        /// <summary>
        /// Changed only through SetMainLoopState, including its expiration branch. Update and
        /// FixedUpdate read it to decide what work runs.
        /// </summary>
        private MainLoop.MainLoopState m_mainLoopState = MainLoop.MainLoopState.None;

        /// <summary>
        /// GetNewBlockID hands out this value and then increments it. LoadGameState raises it above
        /// every loaded ID, so a new block never reuses a saved ID.
        /// </summary>
        private int m_blockIDNext = 0;
        /// <summary>
        /// Counts FixedUpdate calls made outside GameOver. The switch from WaitingForStarts to
        /// Playing waits until this is above 2.
        /// </summary>
        private int m_steps = 0;
        /// <summary>
        /// Countdown in fixed steps. LoadGameState sets it to 2. When it reaches 0, RestorePhysics
        /// makes every block non-kinematic. Trace: 2 becomes 1 on the first step, then 0 on the
        /// second step, which triggers the restore.
        /// </summary>
        private int m_restorePhysics = 0;
        /// <summary>
        /// Seconds of fixed time left before the next CheckBlocks. Adding 1 instead of resetting
        /// keeps the overshoot, so checks stay about one second apart.
        /// </summary>
        private float m_nextBlockCheckTimer = 0;
        /// <summary>
        /// One list per BlockType, indexed by the enum's integer value. Each block stores its own
        /// node from this list and from m_buildingBlocks, so removing it needs no search.
        /// </summary>
        private LinkedList<BaseBlock>[] m_blockListByType;
        /// <summary>
        /// Game speed multiplier that becomes Time.timeScale whenever the game is not paused.
        /// </summary>
        private float m_sceneTimeFactor = 1.0f;
        /// <summary>
        /// Height the max-height bar moves toward, in game units (world y times 10). It is set
        /// through the MaxHeight setter.
        /// </summary>
        private float m_targetMaxHeight = 0;
        /// <summary>
        /// Animated height the bar currently shows. It climbs toward m_targetMaxHeight in
        /// UpdateMaxHeight.
        /// </summary>
        private float m_currentMaxHeight = 0;
        /// <summary>
        /// Height at which the last coin reward was given. A new reward comes when the shown height
        /// passes this value plus the height per credit.
        /// </summary>
        private int m_prevMaxHeight = 0;
        /// <summary>
        /// While true, UpdateHeightLimit leaves the ruler where it is. It is set after a free-build
        /// milestone celebration and cleared by UnblockHeightRuler or by entering Playing.
        /// </summary>
        private bool m_blockHeightRuler = false;
        private LinkedList<Platform> m_platforms = new LinkedList<Platform>();
        private LinkedList<BaseBlock> m_buildingBlocks = new LinkedList<BaseBlock>();
        /// <summary>
        /// Blocks whose SmoothUpdate is called every frame from BlocksSmoothUpdate.
        /// </summary>
        private LinkedList<BaseBlock> m_blocksSmoothUpdate = new LinkedList<BaseBlock>();

        private ScenarioBasics m_scenarioBasics;
        private Transform m_heightLimitTransform;
        private GlobalConfig m_globalConfig;
        /// <summary>
        /// Index of the current milestone. It stays -1 until Start calls SetCurrentMilestone(0),
        /// and GetMilestoneBuildingRequired treats a negative value as still initializing.
        /// </summary>
        public int m_currentMilestone = -1;
        private bool m_isMission;
        /// <summary>
        /// Highest milestone reached so far. It never goes down, so dropping back a milestone and
        /// reaching it again does not celebrate a second time.
        /// </summary>
        private int m_maxMilestone = 0;
        /// <summary>
        /// Scaled seconds since the last autosave attempt, added up in ProcessAutoSave.
        /// </summary>
        private float m_autoSaveTime = 0;
        /// <summary>
        /// Count of open LockStateSave calls. Any value above zero blocks autosaves and rewind
        /// snapshots.
        /// </summary>
        private int m_saveStateLocked = 0;
        /// <summary>
        /// Set when the last lock is released. ProcessAutoSave then saves on the next frame, and
        /// only a successful AutoSave clears it.
        /// </summary>
        private bool m_autoSaveQueued = false;
        private int m_creditsWon = 0;
        private int m_powerupsUsed = 0;
        /// <summary>
        /// Opacity of the max-height bar. It fades in while the height is rising and fades out
        /// otherwise.
        /// </summary>
        private float m_maxHeighBarAlpha = 0;
        /// <summary>
        /// Seconds left in the bar's scale animation after a coin reward. While it is positive, the
        /// shown height does not advance.
        /// </summary>
        private float m_maxHeightAnimTimer = 0;
        /// <summary>
        /// Speed at which the ruler rises, in world units per second. SetNewHeightLimit sets -1 to
        /// make the ruler jump straight to its target.
        /// </summary>
        private float m_heightLimitSpeed = 1;
        private LinkedList<EnergyBlock> m_energyBlocks = new LinkedList<EnergyBlock>();
        private LinkedList<Office> m_offices = new LinkedList<Office>();
        private GameStateRewind m_gsr = new GameStateRewind();
        /// <summary>
        /// Reused position for the scrolling ruler. Its x holds the scroll offset from one frame to
        /// the next.
        /// </summary>
        private Vector3 m_heightLimitPos = new Vector3();
        /// <summary>
        /// Horizontal scroll speed of the ruler, in world units per second.
        /// </summary>
        private const float m_heightLimitShiftSpeed = 2;
        private float m_playedTime = 0;
        /// <summary>
        /// Unscaled time of the previous played-time sample in FixedUpdate.
        /// </summary>
        private float m_lastUnscaledTimestamp = 0;
        /// <summary>
        /// Set by LoadGameState. When the session enters Playing, this flag is passed to
        /// GoalsManager.StartPlaying and decides whether the selected boosters start there.
        /// </summary>
        private bool m_loadedFromGameState = false;
        /// <summary>
        /// Physics2D velocity iterations. The value starts at 50 and drops by 4 per scaled second
        /// down to 12. Trace: after 5 seconds it is 50 - 20 = 30.
        /// </summary>
        private float m_velIterations = 50;
        private EPauseState m_pauseState = EPauseState.NotPaused;
        /// <summary>
        /// One slot per milestone holding the special building built for it, or null. Start sizes
        /// it from the level's milestone count.
        /// </summary>
        private SpecialBuilding[] m_currentSpecialBuildings;
        private int m_specialBuildingCount = 0;
        /// <summary>
        /// Blocks waiting to leave m_blocksSmoothUpdate. Removal is put off until the next
        /// BlocksSmoothUpdate, so a block can unregister itself during SmoothUpdate without
        /// changing the list being iterated.
        /// </summary>
        private LinkedList<BaseBlock> m_blocksToUnregisterFromSmoothUpdate = new LinkedList<BaseBlock>();
        /// <summary>
        /// Separate merge checkers for residential and office blocks, both run from CheckBlocks.
        /// </summary>
        private MergeBlocks m_mergeResidentialBlocks = new MergeBlocks();
        private MergeBlocks m_mergeOfficeBlocks = new MergeBlocks();
        #endregion

        #region Properties
        public MainLoop.MainLoopState State
        {
            get { return m_mainLoopState; }
        }

        /// <summary>
        /// Setting the factor takes effect at once through UpdateTimeScale. While paused, the time
        /// scale stays 0.
        /// </summary>
        public float SceneTimeFactor
        {
            get
            {
                return m_sceneTimeFactor;
            }
            set
            {
                m_sceneTimeFactor = value;
                UpdateTimeScale();
            }
        }
        public int CurrentMilestone { get { return m_currentMilestone; } }
        #endregion

        /// <summary>
        /// Returns the current value and then increments it, so the first ID is 0.
        /// </summary>
        public int GetNewBlockID()
        {
            return m_blockIDNext++;
        }

        /// <summary>
        /// Gives each platform to the iterator in registration order and stops at the first
        /// platform for which Process returns true.
        /// </summary>
        public void ProcessPlatforms(IPlatformIterator pi)
        {
            foreach (var p in m_platforms)
            {
                if (pi.Process(p)) break;
            }
        }
        public void RegisterPlatform(Platform p)
        {
            m_platforms.AddLast(p);
        }
        public void UnRegisterPlatform(Platform p)
        {
            m_platforms.Remove(p);
        }
        /// <summary>
        /// Picks a random position in the linked list and walks to it. The integer Range excludes
        /// its upper end. With no platforms, the loop never runs, so the method logs an error and
        /// returns null.
        /// </summary>
        public Platform GetRandomPlatform()
        {
            int index = UnityEngine.Random.Range(0, m_platforms.Count);
            foreach (var p in m_platforms)
            {
                if (index == 0) return p;
                index--;
            }
            Debug.LogError("No platforms!");
            return null;
        }
        public Bounds GetPlatformsBounds()
        {
            // The first platform's box is the start, so the origin is included only when a
            // platform covers it; with no platforms the result is a zero-size box at the origin.
            var bounds = new Bounds(Vector3.zero, Vector3.zero);
            foreach (var p in m_platforms)
            {
                // Relies on every registered platform having a Collider2D; reading bounds from a
                // missing one would throw.
                var c2D = p.gameObject.GetComponent<Collider2D>();
                var bb = c2D.bounds;
                if (p == m_platforms.First.Value) bounds = bb;
                else bounds.Encapsulate(bb);
            }
            return bounds;
        }

        /// <summary>
        /// Among the platforms whose horizontal span contains pos.x, returns the one with the
        /// smallest dist, or null if none qualifies. The sign of gravity picks which side of pos
        /// counts as under it.
        /// </summary>
        public Platform GetPlatformUnderPos(Vector3 pos)
        {
            // Large starting value, so any platform that passes the span test can win.
            float closest = 100000000.0f;
            Platform ret = null;
            foreach (var p in m_platforms)
            {
                var c2D = p.gameObject.GetComponent<Collider2D>();
                var bb = c2D.bounds;
                if (pos.x < bb.min.x || pos.x > bb.max.x) continue;

                float dist;
                if (Physics2D.gravity.y > 0)
                {
                    if (bb.max.y < pos.y) continue;
                    dist = bb.max.y - pos.y;
                }
                else
                {
                    // With the usual downward gravity, platforms whose bottom is above pos are
                    // skipped, and dist is measured from pos down to the platform's top. Trace:
                    // for pos.y 5, tops at 2 and 4 give dist 3 and 1, so the top-at-4 platform
                    // wins. A pos inside a platform gives a negative dist, which beats any
                    // positive one.
                    if (bb.min.y > pos.y) continue;
                    dist = pos.y - bb.max.y;
                }
                if (dist < closest)
                {
                    closest = dist;
                    ret = p;
                }
            }
            return ret;
        }
        /// <summary>
        /// Applies an angular impulse to every platform, scaled by its body's mass. The sign of
        /// magnitude sets the direction of rotation.
        /// </summary>
        public void ApplyForceToPlatforms(float magnitude)
        {
            foreach (var p in m_platforms)
            {
                var rigidBody2D = p.GetComponent<UnityEngine.Rigidbody2D>();
                rigidBody2D.AddTorque(magnitude * rigidBody2D.mass, ForceMode2D.Impulse);
            }
        }

        /// <summary>
        /// Returns null when no block of that type is registered. Otherwise it walks the type list
        /// to a random index.
        /// </summary>
        public BaseBlock GetRandomBlock(BlockType blockType)
        {
            var lstBlocks = m_blockListByType[(int)blockType];
            var count = lstBlocks.Count;
            if (count == 0) return null;
            var index = UnityEngine.Random.Range(0, count);
            var item = lstBlocks.First;
            while (index > 0) { item = item.Next; index--; }
            return item.Value;
        }

        public int BlocksCount { get { return m_buildingBlocks.Count; } }
        /// <summary>
        /// Callback for ProcessBlocks and ProcessBlocksByType. Returning false stops the walk,
        /// which is the opposite of IPlatformIterator, where true stops.
        /// </summary>
        public abstract class CustomBlockProcess
        {
            public abstract bool ProcessBlock(BaseBlock b);
        }
        public void ProcessBlocks(CustomBlockProcess p)
        {
            foreach (var b in m_buildingBlocks)
            {
                if (p.ProcessBlock(b) == false) break;
            }
        }
        /// <summary>
        /// A residential block with a negative office ID has no office. With no residential blocks
        /// at all, the method returns true.
        /// </summary>
        public bool AllResidencesHaveWork()
        {
            foreach (var b in m_buildingBlocks)
            {
                if (b.GetBlockType() == BlockType.Residential && b.GetOfficeBlockID() < 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void ProcessBlocksByType(BlockType bt, CustomBlockProcess p)
        {
            foreach (var b in m_blockListByType[(int)bt])
            {
                if (p.ProcessBlock(b) == false) break;
            }
        }
        /// <summary>
        /// Linear search over all building blocks. Any negative ID returns null at once.
        /// LoadGameState uses this to find chopper base stations.
        /// </summary>
        public BaseBlock GetBlockByID(int id)
        {
            if (id > -1)
            {
                foreach (var b in m_buildingBlocks)
                {
                    if (b.BlockID == id) return b;
                }
            }
            return null;
        }

        /// <summary>
        /// Determines if the game is currently in a safe state for us to make a snapshot for rewinding
        /// </summary>
        /// <returns>True if it is safe to save</returns>
        private bool IsSafeToTakeSnapshot()
        {
            // A lock taken for a minigame blocks snapshots before the platforms are checked.
            if (IsStateSaveLocked()) return false;

            foreach (var p in m_platforms)
            {
                // Any platform rotated more than 0.5, in Platform's own measure, blocks the
                // snapshot.
                if (p.IsMoreRotatedThan(0.5f)) return false;
            }
            return true;
        }

        /// <summary>
        /// Wrapper for GameStateRewind.CanRewind
        /// </summary>
        /// <returns>True if we can rewind to an older snapshot</returns>
        public bool CanRewind()
        {
            return m_gsr.CanRewind();
        }

        /// <summary>
        /// Makes a new snapshot for rewinding during a checkpoint
        /// </summary>
        public void SaveRewindSnapshot()
        {
            m_gsr.SaveSnapshot();
        }

        /// <summary>
        /// Takes an automated snapshot if needed by this game.
        /// This doesn't check if it is safe to save a snapshot
        /// The snapshot save logic must do that.
        /// </summary>
        private void ProcessGameStateRewind()
        {
            // Levels with manual checkpoints get snapshots only through SaveRewindSnapshot calls.
            if (!MonoSingleton<LevelConfig>.Instance.m_manualRewindCheckpoints &&
                m_gsr.CheckAutomaticSnapshot())
            {
                SaveRewindSnapshot();
            }
        }

        /// <summary>
        /// Restore the game to its last rewind snapshot if possible.
        /// </summary>
        /// <returns></returns>
        public bool RestoreRewind()
        {
            // Fails when there is no snapshot or the oldest one is under 5 seconds old.
            if (!m_gsr.CanRewind())
            {
                Debug.LogError("not enough snapshots to rewind");
                return false;
            }
            return m_gsr.RestoreSnapshot();
        }

        #region Rewind snapshot
        /// <summary>
        /// Keeps rewind snapshots from oldest to newest, adding each new one at the end. It trims
        /// old entries only as far as restore would never pick them.
        /// </summary>
        private class GameStateRewind
        {
            /// <summary>
            /// We save rewind snapshots while playing
            /// When rewinding we load these snapshots.
            /// </summary>
            private class RewindSnapshot
            {
                private GameState m_gameState;
                private float m_timeStamp;

                public RewindSnapshot()
                {
                    // Captures a full GameState when the snapshot is made. The timestamp uses
                    // scaled Time.time, so snapshots do not age while the time scale is 0.
                    m_gameState = MonoSingleton<MainLoop>.Instance.GetNewGameState();
                    m_timeStamp = Time.time;
                }
                public float GetAge() { return Time.time - m_timeStamp; }
                public void Restore()
                {
                    // Restoring reloads the scene from the captured state instead of patching the
                    // running scene.
                    MonoSingleton<Loading>.Instance.LoadSceneForGameState(m_gameState, true);
                }
            }
            private LinkedList<RewindSnapshot> m_snapshots = new LinkedList<RewindSnapshot>();
            private const float m_minRewindTime = 5.0f;   // Minimum time window for rewind
            private const float m_optimalRewindTime = 10.0f; // Optimal time to go back
            private const float m_rewindSnapshotInterval = 1.0f; // Interval between automated rewind snapshots
            private float m_lastSavedTime = 0;

            public GameStateRewind()
            {
            }

            public bool CanRewind()
            {
                // The oldest snapshot must be at least 5 seconds old, which is the shortest rewind
                // allowed.
                return m_snapshots.Count > 0 && m_snapshots.First.Value.GetAge() >= m_minRewindTime;
            }

            /// <summary>
            /// Saves a snapshot. This method assumes it its safe to save state, 
            /// it is up to the caller to determine it. 
            /// It also assumes enough time has passed depending if we are checpointing or
            /// taking an interval save
            /// </summary>
            public void SaveSnapshot()
            {
                // Returning here leaves m_lastSavedTime unchanged, so the automatic check asks
                // again on the next frame.
                if (!MonoSingleton<MainLoop>.Instance.IsSafeToTakeSnapshot())
                {
                    Debug.Log("Skipping rewind snapshot, not safe state");
                    return;
                }
                Debug.Log("NEW REWIND snapshot! time=" + Time.time);
                // Get rid of old snapshots that are not usable
                // If the second one is also not usable we are the ones that are not usable
                if (m_snapshots.Count > 1)
                {
                    // Restore always passes over the first snapshot once the second one is 10
                    // seconds old, so the first can go. Only one entry is dropped per save. With
                    // saves 1 second apart, the list settles at roughly eleven snapshots.
                    if (m_snapshots.First.Next.Value.GetAge() >= m_optimalRewindTime)
                        m_snapshots.RemoveFirst();
                }

                m_lastSavedTime = Time.time;
                m_snapshots.AddLast(new RewindSnapshot());
                Debug.Log("rewind snapshots count = " + m_snapshots.Count);
            }

            public bool RestoreSnapshot()
            {
                if (!CanRewind()) return false;

                // We have at least one snapshot and it is old enough. Check if there is an even
                // older one that is also old enough
                var best = m_snapshots.First.Value;
                var next = m_snapshots.First.Next;
                while (next != null && next.Value.GetAge() >= m_optimalRewindTime)
                {
                    best = next.Value;
                    next = next.Next;
                }

                Debug.Log("snapshot to rewind = " + best.GetAge());
                best.Restore();
                return true;
            }

            public bool CheckAutomaticSnapshot()
            {
                // True once 1 scaled second has passed since the last saved snapshot.
                return Time.time - m_lastSavedTime >= m_rewindSnapshotInterval;
            }
        }

        #endregion

        #region Block Register
        /// <summary>
        /// The getter rounds the animated height. System.Math.Round uses banker's rounding, so 2.5
        /// gives 2 and 3.5 gives 4. The setter changes only the target, and UpdateMaxHeight moves
        /// the shown height toward it.
        /// </summary>
        public int MaxHeight { 
            get { return (int)System.Math.Round(m_currentMaxHeight); } 
            set { m_targetMaxHeight = value;  }
        }

        /// <summary>
        /// Creates a list for every BlockType value. Any enum value of 18 or more would fall
        /// outside the array. It then adds to this object the manager components that Update and
        /// CheckBlocks call.
        /// </summary>
        protected override void SingletonAwake()
        {
            // Initialize the lists for each type of platform
            m_blockListByType = new LinkedList<BaseBlock>[18];
            foreach (BlockType val in System.Enum.GetValues(typeof(BlockType)))
            {
                m_blockListByType[(int)val] = new LinkedList<BaseBlock>();
            }

            gameObject.AddComponent<ResidentialManager>();
            gameObject.AddComponent<OfficeManager>();
            gameObject.AddComponent<WindmillManager>();
            gameObject.AddComponent<GroundTransportationManager>();
            gameObject.AddComponent<SolarPlantManager>();
            gameObject.AddComponent<ParkTreeManager>();
            gameObject.AddComponent<PolutionManager>();
        }

        protected override void SingletonDestroy()
        {
        }
        public void UnblockHeightRuler()
        {
            m_blockHeightRuler = false;
        }

        /// <summary>
        /// If the target is more than 0.1 above the ruler, the speed is set so the rise takes 0.5
        /// seconds. Otherwise -1 makes UpdateHeightLimit jump there. Trace: ruler at 2 and target 5
        /// give 6 units per second.
        /// </summary>
        private void SetNewHeightLimit(float target)
        {
            var heightDiff = target - m_heightLimitTransform.position.y;
            if (heightDiff > 0.1f)
            {
                m_heightLimitSpeed = heightDiff / 0.5f;
            }
            else
            {
                m_heightLimitSpeed = -1.0f;
            }
        }
        /// <summary>
        /// Called only while playing, unpaused and not loading. The ruler rises at
        /// m_heightLimitSpeed, capped at HeightLimit. In every other case, including moving down,
        /// it jumps straight to HeightLimit.
        /// </summary>
        private void UpdateHeightLimit(float dt)
        {
            if (m_blockHeightRuler == false)
            {
                var pos = m_heightLimitTransform.position;
                if (pos.y < HeightLimit && m_heightLimitSpeed > 0.0f)
                {
                    pos.y += m_heightLimitSpeed * dt;
                    if (pos.y > HeightLimit) pos.y = HeightLimit;
                }
                else
                {
                    pos.y = HeightLimit;
                }
                m_heightLimitTransform.position = pos;
            }
        }
        /// <summary>
        /// Looks up the scene singletons, enters WaitingForStarts and sets milestone 0. FixedUpdate
        /// later switches to Playing.
        /// </summary>
        private void Start()
        {
            m_scenarioBasics = MonoSingleton<ScenarioBasics>.Instance;
            m_heightLimitTransform = m_scenarioBasics.GetHeightLimit().transform;

            m_globalConfig = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig();

            SetMainLoopState(MainLoop.MainLoopState.WaitingForStarts);
            MonoSingleton<AudioManager>.Instance.PlayMusic(MonoSingleton<LevelConfig>.Instance.m_music);

            // One slot per configured milestone. RegisterSpecialBuilding and
            // GetSpecialBuildingLevelToBuild index it by milestone.
            m_currentSpecialBuildings = new SpecialBuilding[MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones.Length];
            m_isMission = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().MissionsConfiguration.IsMission(MonoSingleton<LevelConfig>.Instance.m_levelUID);
            // The state is not Playing yet, and 0 is not above m_maxMilestone, so this sets up the
            // ruler and camera without celebrating.
            SetCurrentMilestone(0);

            Services.Telemetry.StartLevel(Loading.Instance.GetLastLoadedSceneName());
        }

        public bool IsMission { get { return m_isMission; } }

        public int MaxMilestone
        {
            get { return m_maxMilestone; }
        }

        /// <summary>
        /// Points the ruler and the camera's vertical limit, 5 world units higher, at the
        /// milestone's height. Fireworks, progress records and end-of-level effects happen only
        /// when a new highest milestone is reached during play.
        /// </summary>
        private void SetCurrentMilestone(int milestone)
        {
            Debug.Log("New current milestone: " + milestone);
            m_currentMilestone = milestone;
            SetNewHeightLimit(HeightLimit);
            Camera.main.GetComponent<CameraController>().ExtendVerticalLimit(HeightLimit + 5);
            if (milestone > m_maxMilestone)
            {
                m_maxMilestone = milestone;
                if (m_mainLoopState == MainLoopState.Playing)
                {
                    // Fireworks appear at the target max height, converted from game units to
                    // world units.
                    Instantiate(m_globalConfig.GetUIReferences().m_fireworksPrefab, new Vector3(0, GameHeightToWorldPos(m_targetMaxHeight), 0), Quaternion.identity);

                    string t = GetMilestoneToken(milestone);
                    // Progression records each milestone token once, and telemetry reports only
                    // that first unlock.
                    if (!MonoSingleton<ProgressionManager>.Instance.HasFinishedLevel(t))
                    {
                        MonoSingleton<ProgressionManager>.Instance.AddFinishedLevel(t);
                        Services.Telemetry.UnlockMilestone(t);
                    }

                    MilestoneSetup.MilestoneConfig[] _milestones = MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones;
                    // Reaching the last configured milestone shows the advisor's end-of-level
                    // text.
                    if (milestone == _milestones.Length - 1)
                    {
                        MonoSingleton<Advisor>.Instance.ShowLevelEndText();
                    }

                    if (MonoSingleton<LevelConfig>.Instance.m_isFreeBuildLevel)
                    {
                        // Free-build levels freeze the ruler during the celebration until
                        // UnblockHeightRuler is called.
                        m_blockHeightRuler = true;
                        ((HudMenuManager)MonoSingleton<BaseMenuManager>.Instance).ShowMilestoneCelebration();
                    }
                }
            }
        }

        /// <summary>
        /// Joins the scenario name and the milestone index. Trace: scenario "City" and milestone 2
        /// give "City_2".
        /// </summary>
        public static string GetMilestoneToken(int milestone)
        {
            return MonoSingleton<LevelConfig>.Instance.ScenarioName + "_" + milestone;
        }

        /// <summary>
        /// Saves every 60 scaled seconds, or at once when a save is queued. The timer resets even
        /// when AutoSave declines because saves are off or locked, while a queued request stays set
        /// and is retried every frame.
        /// </summary>
        private void ProcessAutoSave()
        {
            m_autoSaveTime += Time.deltaTime;
            if (m_autoSaveTime > 60.0f || m_autoSaveQueued)
            {
                AutoSave();
                m_autoSaveTime = 0;
            }
        }

        /// <summary>
        /// Don't allow the game to make save snapshots for rewind when in a minigame
        ///
        /// Locks and unlocks must be balanced
        /// </summary>
        public void LockStateSave()
        {
            // The save runs before the counter goes up because AutoSave refuses while locked. Only
            // the first of several nested locks saves.
            if (!IsStateSaveLocked())
            {
                // Make a snapshot when we start locking
                AutoSave();
            }
            m_saveStateLocked++;
        }

        /// <summary>
        /// Allow the game to make save snapshots for rewind again when the minigame ends
        /// Locks and unlocks must be balanced
        /// </summary>
        public void UnlockStateSave()
        {
            m_saveStateLocked--;
            // Dropping to zero queues a save that ProcessAutoSave performs on the next playing
            // frame.
            if (!IsStateSaveLocked()) m_autoSaveQueued = true;
        }

        /// <summary>
        /// Returns if the state save is locked. State save should be locked during 
        /// minigames because we don't want rewind to interfere with minigame progression
        /// </summary>
        /// <returns>True is save state is locked. False otherwise</returns>
        public bool IsStateSaveLocked()
        {
            return (m_saveStateLocked > 0);
        }
        /// <summary>
        /// Pause forces a time scale of 0. Otherwise the scene factor applies.
        /// </summary>
        private void UpdateTimeScale()
        {
            if (m_pauseState == EPauseState.Paused)
                Time.timeScale = 0.0f;
            else
                Time.timeScale = SceneTimeFactor;
        }
        private void Update()
        {
            // Nothing in this block runs after game over. Ground transport, windmills and goals
            // below still update then, and goals update only while playing.
            if (m_mainLoopState != MainLoopState.GameOver)
            {
                UpdateTimeScale();
                // Velocity iterations fall from 50 toward 12 as play goes on. The cast to int
                // truncates, so 30.7 becomes 30.
                m_velIterations = System.Math.Max(12.0f, m_velIterations - (Time.deltaTime * 4.0f));
                Physics2D.velocityIterations = (int)m_velIterations;
                if (m_pauseState == EPauseState.NotPaused)
                {
                    // A missing Loading singleton counts as not loading.
                    if (m_mainLoopState == MainLoopState.Playing && (MonoSingleton<Loading>.Instance == null || MonoSingleton<Loading>.Instance.GetIsLoading() == false))
                    {
                        ProcessAutoSave();
                        ProcessGameStateRewind();
                        UpdateHeightLimit(Time.deltaTime);
                    }
                }
                // The ruler keeps scrolling while paused, but with a time scale of 0 its delta is
                // 0, so it does not move.
                ScrollHeightLimit();
                UpdateMaxHeight();
                MonoSingleton<GameInput>.Instance.UpdateInput();
                MonoSingleton<HudBuildButtons>.Instance.CheckToolAction();
                BlocksSmoothUpdate();
                MonoSingleton<ParkTreeManager>.Instance.RemoveOverlappingTrees();
                MonoSingleton<SolarPlantManager>.Instance.UpdateBurningBlocks();
            }

            MonoSingleton<GroundTransportationManager>.Instance.UpdateGroundTransportationState();
            MonoSingleton<WindmillManager>.Instance.UpdateWindmillState(m_blockListByType[(int)BlockType.Wind]);
            if(m_mainLoopState == MainLoopState.Playing)
            {
                GoalsManager.Instance.Update();
            }
        }

        /// <summary>
        /// Adds the test bot only if one is not already attached.
        /// </summary>
        public void StartTestBot()
        {
            if (!GetComponent<TestBot>())
            {
                gameObject.AddComponent<TestBot>();
            }
        }

        /// <summary>
        /// Stops the bot's coroutines before destroying it and always turns test input mode off,
        /// even when no bot was attached.
        /// </summary>
        public void StopTestBot()
        {
            TestBot _testBot = GetComponent<TestBot>();
            if (_testBot)
            {
                _testBot.StopAllCoroutines();
                Destroy(_testBot);
            }
            MonoSingleton<GameInput>.Instance.SetTestInputMode(false);
        }

        public int CreditsWon { get { return m_creditsWon; } }

        public void AddCredits(int amount)
        {
            m_creditsWon += amount;
        }

        public int PowerupsUsed { get { return m_powerupsUsed; } }
        public void IncrementPowerupsUsed()
        {
            ++m_powerupsUsed;
        }
        /// <summary>
        /// Works in three branches. While a reward animation runs, only the bar scale changes.
        /// While the target is above the shown height, the shown height climbs, may award coins,
        /// and the bar fades in. Otherwise the bar fades out. Every branch then pushes the bar's
        /// position, scale and alpha to ScenarioBasics.
        /// </summary>
        private void UpdateMaxHeight()
        {
            float _maxHeightAnimScale = 1.0f;

            if(m_maxHeightAnimTimer > 0.0f)
            {
                m_maxHeightAnimTimer -= Time.deltaTime;
                // Turns the remaining time into progress from 0 to 1 for the scale curve. Trace: a
                // 0.5 second step with 0.125 seconds left gives 1 - 0.25 = 0.75.
                float _timeLeft = m_maxHeightAnimTimer / m_scenarioBasics.m_maxHeightReachStepDuration;
                _timeLeft = 1.0f - _timeLeft;
                _maxHeightAnimScale = m_scenarioBasics.m_maxHeightAnimScale.Evaluate(_timeLeft);                
            }
            else if (m_targetMaxHeight > m_currentMaxHeight)
            {
                m_currentMaxHeight += m_scenarioBasics.m_maxHeightSpeed * Time.deltaTime;
                if (m_currentMaxHeight > m_targetMaxHeight)
                    m_currentMaxHeight = m_targetMaxHeight;

                // Heights below the level's coin base give no coins. The shown height jumps
                // straight to the base and the reward counter starts from there.
                if(MonoSingleton<LevelConfig>.Instance.m_useHeightBaseForCoins
                    && m_currentMaxHeight < MonoSingleton<LevelConfig>.Instance.m_heighBaseForCoins)
                {
                    m_prevMaxHeight
                        = (int)MonoSingleton<LevelConfig>.Instance.m_heighBaseForCoins;
                    m_currentMaxHeight
                        = MonoSingleton<LevelConfig>.Instance.m_heighBaseForCoins;
                }
                // At most one reward step per frame. Trace: with 10 height per credit and a
                // previous reward at 20, passing 30 sets the reward height to 30, snaps the bar
                // there and starts the animation.
                if (m_currentMaxHeight > m_prevMaxHeight + m_scenarioBasics.m_heightPerCredit)
                {
                    m_prevMaxHeight += m_scenarioBasics.m_heightPerCredit;
                    m_currentMaxHeight = m_prevMaxHeight;
                    m_maxHeightAnimTimer = m_scenarioBasics.m_maxHeightReachStepDuration;

                    var _credits = m_globalConfig.GetStoreConfig().m_heightCreditsToWin;

                    // The milestone multiplier scales the reward, and the cast truncates. Trace: 5
                    // credits times 1.5 gives 7.
                    _credits = (int)(_credits * HeightCreditsMultiplier);
                    // The coin appears at a random x between -1 and 1, at the height of the reward
                    // in world units.
                    var _pos = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), GameHeightToWorldPos(m_prevMaxHeight), 0);
                    HudMenuManager _hudManager = (HudMenuManager)MonoSingleton<BaseMenuManager>.Instance;
                    GameObject _go = Instantiate(m_globalConfig.GetUIReferences().m_dooberCoin, _pos, Quaternion.identity, _hudManager.m_dooberCanvas.transform);

                    if (_go)
                    {
                        Doober _doober = _go.GetComponent<Doober>();
                        if (_doober != null)
                        {
                            _doober.Set(_pos, MonoSingleton<HudInfo>.Instance.CoinUIPos, _credits);
                        }
                    }
                }

                // Fades in at 8 per second, so the bar is fully visible in about 0.125 seconds. It
                // fades out at 1 per second.
                m_maxHeighBarAlpha += Time.deltaTime * 8.0f;
                m_maxHeighBarAlpha = System.Math.Min(m_maxHeighBarAlpha, 1.0f);
            }
            else
            {
                m_maxHeighBarAlpha -= Time.deltaTime;
                m_maxHeighBarAlpha = System.Math.Max(m_maxHeighBarAlpha, 0.0f);
            }

            // Progression receives the truncated target height, not the animated height.
            if (MonoSingleton<LevelConfig>.Instance.m_useMaxHeight)
            {
                MonoSingleton<ProgressionManager>.Instance.MaxHeight = (int)m_targetMaxHeight;
            }

            m_scenarioBasics.UpdateHeightMaxBar(new Vector3(0, GameHeightToWorldPos(m_currentMaxHeight), 0), new Vector3(1, _maxHeightAnimScale, 1), new Color(1, 1, 1, m_maxHeighBarAlpha));
        }

        /// <summary>
        /// Moves the ruler sideways and wraps the offset by one unit once it passes 0.5, keeping it
        /// between -0.5 and 0.5. Trace: 0.48 plus 0.04 gives 0.52, which wraps to -0.48. The
        /// ruler's y is kept, so height changes made by UpdateHeightLimit survive.
        /// </summary>
        private void ScrollHeightLimit()
        {
            float _xOffset = m_heightLimitPos.x + (Time.deltaTime * m_heightLimitShiftSpeed);
            if (_xOffset > 0.5f)
                _xOffset -= 1.0f;

            m_heightLimitPos.Set(_xOffset, m_heightLimitTransform.position.y, 0);
            m_heightLimitTransform.position = m_heightLimitPos;
        }

        private void BlocksSmoothUpdate()
        {
            // Deferred removals are applied first, so blocks unregistered during the last pass are
            // not updated again.
            foreach (var _baseBlock in m_blocksToUnregisterFromSmoothUpdate)
            {
                m_blocksSmoothUpdate.Remove(_baseBlock);
            }
            m_blocksToUnregisterFromSmoothUpdate.Clear();

            foreach (var _baseBlock in m_blocksSmoothUpdate)
            {
                _baseBlock.SmoothUpdate();
            }
        }

        public float PlayedTime { get { return m_playedTime; } }

        /// <summary>
        /// Does nothing after game over. Played time is based on unscaled time, and each sample is
        /// clamped to 0.1 seconds. The first playing step therefore adds at most 0.1 seconds even
        /// though the previous timestamp starts at 0.
        /// </summary>
        private void FixedUpdate()
        {
            if (m_mainLoopState == MainLoop.MainLoopState.GameOver) return;
            m_steps++;
            // Waits until the third fixed step, and only while not loading, so that scene setup
            // finishes first.
            if (m_steps > 2 && m_mainLoopState == MainLoopState.WaitingForStarts && MonoSingleton<Loading>.Instance.GetIsLoading() == false)
            {
                SetMainLoopState(MainLoop.MainLoopState.Playing);
            }

            if (m_mainLoopState == MainLoopState.Playing)
            {
                var _timeNow = Time.unscaledTime;
                var _deltaTime = _timeNow - m_lastUnscaledTimestamp;
                _deltaTime = Mathf.Clamp(_deltaTime, 0, 0.1f);
                m_playedTime += _deltaTime;
                m_lastUnscaledTimestamp = Time.unscaledTime;
            }

            // Uses fixed delta time, so block checks follow simulated time rather than frame rate.
            m_nextBlockCheckTimer -= Time.fixedDeltaTime;
            if (m_nextBlockCheckTimer < 0)
            {
                m_nextBlockCheckTimer += 1;
                CheckBlocks();
            }

            // After a load, blocks stay as restored for two fixed steps before RestorePhysics
            // runs.
            if (m_restorePhysics > 0)
            {
                m_restorePhysics--;
                if (m_restorePhysics < 1)
                {
                    RestorePhysics();
                }
            }
        }

        /// <summary>
        /// Sets every block's body to non-kinematic, including blocks whose saved state was
        /// kinematic.
        /// </summary>
        private void RestorePhysics()
        {
            Debug.Log("Restoring physics");
            foreach (var b in m_buildingBlocks)
            {
                var rb2d = b.GetComponent<UnityEngine.Rigidbody2D>();
                if (rb2d) rb2d.isKinematic = false;
            }
        }

        /// <summary>
        /// The milestone's maximum height in game units, converted to world units. Trace: 150 gives
        /// 15. Milestone indexes past the end are clamped by FixToMaxMilestone.
        /// </summary>
        public float HeightLimit
        {
            get { return GameHeightToWorldPos(MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones[FixToMaxMilestone(m_currentMilestone)].m_maxHeight); }
        }

        /// <summary>
        /// Returns the last milestone index when m_currentMilestone is at or past the end of the
        /// array. Otherwise it returns the argument. Every caller here passes m_currentMilestone.
        /// </summary>
        private int FixToMaxMilestone(int desiredMileston)
        {
            if (MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones.Length <= m_currentMilestone) return MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones.Length - 1;
            return desiredMileston;
        }

        public void RegisterBlock(BaseBlock go)
        {
            // Adds the block to its type list and to the list of all blocks, and stores both nodes
            // on the block for UnRegisterBlock.
            go.SetBlockTypeListNode(m_blockListByType[(int)go.GetBlockType()].AddLast(go));
            go.SetBasicBlockListNode(m_buildingBlocks.AddLast(go));
        }

        /// <summary>
        /// Removes the block through its stored nodes and skips a list whose node was never set.
        /// The type list is chosen by the block's current type, which must still match the type it
        /// had when registered.
        /// </summary>
        public void UnRegisterBlock(BaseBlock go)
        {
            if (go.GetBasicBlockListNode() != null)
                m_buildingBlocks.Remove(go.GetBasicBlockListNode());

            if (go.GetBlockTypeListNode() != null)
                m_blockListByType[(int)go.GetBlockType()].Remove(go.GetBlockTypeListNode());
        }

        public void RegisterBlockSmoothUpdate(BaseBlock go)
        {
            m_blocksSmoothUpdate.AddLast(go);
        }

        public void UnregisterBlockSmoothUpdate(BaseBlock go)
        {
            // Only queues the block. BlocksSmoothUpdate removes it before its next pass.
            m_blocksToUnregisterFromSmoothUpdate.AddLast(go);
        }

        /// <summary>
        /// The caller keeps the returned node and later passes it to RemoveEnergyBlock.
        /// </summary>
        public LinkedListNode<EnergyBlock> RegisterEnergyBlock(EnergyBlock pp)
        {
            return m_energyBlocks.AddLast(pp);
        }
        /// <summary>
        /// Every building block drops its reference to this energy block before the node leaves the
        /// list.
        /// </summary>
        public void RemoveEnergyBlock(LinkedListNode<EnergyBlock> llnPP)
        {
            var pp = llnPP.Value;
            foreach (var block in m_buildingBlocks)
            {
                block.RemoveFromToBeDestroyedEnergyBlock(pp);
            }
            m_energyBlocks.Remove(llnPP);
        }
        public LinkedListNode<Office> RegisterOffice(Office pp)
        {
            Debug.Log("Register office block");
            return m_offices.AddLast(pp);
        }
        /// <summary>
        /// Works like RemoveEnergyBlock: each building block drops its reference to the office
        /// before the office node is removed.
        /// </summary>
        public void RemoveOffice(LinkedListNode<Office> llnPP)
        {
            var pp = llnPP.Value;
            foreach (var block in m_buildingBlocks)
            {
                block.RemoveFromToBeDestroyedOffice(pp);
            }
            m_offices.Remove(llnPP);
        }

        /// <summary>
        /// Game height is ten times world y. Trace: world 3.2 gives 32, and GameHeightToWorldPos
        /// turns it back.
        /// </summary>
        public static float WorldPosToGameHeight(float worldPosY)
        {
            return worldPosY * 10;
        }

        public static float GameHeightToWorldPos(float gameHeight)
        {
            return gameHeight / 10;
        }

        /// <summary>
        /// Validates every block's dependencies before any block updates them. It then runs
        /// residential and office state updates and merge checks, and sets the visual state after
        /// merging, so visuals reflect the merges. Pollution is recalculated last.
        /// </summary>
        public void CheckBlocks()
        {
            foreach (var block in m_buildingBlocks)
            {
                block.ValidateDependencies();
            }

            foreach (var block in m_buildingBlocks)
            {
                block.UpdateDependencies();
            }

            MonoSingleton<ResidentialManager>.Instance.UpdateResidentialState(m_blockListByType[(int)BlockType.Residential]);
            MonoSingleton<OfficeManager>.Instance.UpdateOfficeState(m_blockListByType[(int)BlockType.Office]);

            m_mergeResidentialBlocks.CheckBlocksThatCanMerge(m_blockListByType[(int)BlockType.Residential]);
            m_mergeOfficeBlocks.CheckBlocksThatCanMerge(m_blockListByType[(int)BlockType.Office]);

            MonoSingleton<ResidentialManager>.Instance.UpdateVisualState(m_blockListByType[(int)BlockType.Residential]);
            MonoSingleton<OfficeManager>.Instance.UpdateVisualState(m_blockListByType[(int)BlockType.Office]);

            MonoSingleton<PolutionManager>.Instance.RecalculatePolution();
        }

        /// <summary>
        /// Counts only the blocks of that type at exactly that level, with level 0 by default.
        /// </summary>
        public int GetBlockCount(BlockType type, int level = 0)
        {
            int _count = 0;
            foreach (var b in m_blockListByType[(int)type])
            {
                if (b.BlockLevel == level) _count++;
            }
            return _count;
        }

        #endregion

        /// <summary>
        /// Asks energy blocks in registration order. The first one whose RegisterBlock accepts the
        /// request takes the consumer and is returned. Returns null when none accepts.
        /// </summary>
        public EnergyBlock FindAEnergyBlock(float xPos, float yPos, float objectRadius, int powerConsumtion)
        {
            foreach (var pp in m_energyBlocks)
            {
                if (pp.RegisterBlock(xPos, yPos, objectRadius, powerConsumtion))
                {
                    return pp;
                }
            }
            return null;
        }

        /// <summary>
        /// Same pattern as FindAEnergyBlock: the first office that accepts the work demand
        /// registers the block and is returned.
        /// </summary>
        public Office FindAOffice(float xPos, float yPos, float objectRadius, int workConsumption)
        {
            foreach (var pp in m_offices)
            {
                if (pp.RegisterBlock(xPos, yPos, objectRadius, workConsumption))
                {
                    return pp;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares squared distances to avoid a square root. Trace: distance 3 is tested as 9.
        /// When considerMovingBlocks is false, moving blocks are left out.
        /// </summary>
        public int GetCountOfNearbyBlocksByType(BlockType t, float xPos, float yPos, float distance, bool considerMovingBlocks = true)
        {
            int _count = 0;
            float sqrDist = distance * distance;
            foreach (var pp in m_blockListByType[(int)t])
            {
                var pivot = pp.GetWorldPivot();
                if (Math.GetIsInDistance2(pivot.x, pivot.y, xPos, yPos, sqrDist))
                {
                    if (considerMovingBlocks || !pp.IsMoving())
                        _count++;
                }
            }
            return _count;
        }

        /// <summary>
        /// Finds the first block of the given type within distance from the xPos and yPos.
        /// </summary>
        /// <param name="t">block type.</param>
        /// <param name="xPos">The x position.</param>
        /// <param name="yPos">The y position.</param>
        /// <param name="distance">Maximum distance from the block to the desired position.</param>
        /// <param name="considerMovingBlocks">Determines if we should consider moving blocks as a possibility of detecting or not</param>
        /// <returns>
        /// Returns the block found, or null. 
        /// </returns>
        public BaseBlock FindFirstBlockByType(BlockType t, float xPos, float yPos, float distance, bool considerMovingBlocks = true)
        {
            float sqrDist = distance * distance;

            foreach (var pp in m_blockListByType[(int)t])
            {
                var pivot = pp.GetWorldPivot();
                if (Math.GetIsInDistance2(pivot.x, pivot.y, xPos, yPos, sqrDist))
                {
                    if (considerMovingBlocks || !pp.IsMoving())
                    {
                        return pp;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the random block in an area selected. Returns null if the list is empty
        /// </summary>
        /// <param name="pos">Position of the explosion/effect.</param>
        /// <param name="radius">Minimum distance that would indicate the block is within the distance specified</param>
        /// <returns>Returns the random block</returns>
        public BaseBlock FindABlockForFire(Vector3 pos = default(Vector3), float radius = 0.0f)
        {
            if (m_buildingBlocks.Count > 0)
            {
                var blockList = new List<BaseBlock>();
                float radiusSquared = radius * radius;
                foreach (var block in m_buildingBlocks)
                {
                    if (block.IsInFireHazard())
                    {
                        if (radius > 0)
                        {
                            var distance = pos - block.transform.position;
                            var distSquared = distance.sqrMagnitude;
                            if (distSquared > radiusSquared) continue;
                        }
                        blockList.Add(block);
                    }
                }

                if (blockList.Count > 0)
                {
                    var selected = UnityEngine.Random.Range(0, blockList.Count);
                    return blockList[selected];
                }
            }
            return null;
        }

        /// <summary>
        /// Clears temporary powerups and reapplies powerup values for a session with no saved
        /// state.
        /// </summary>
        public void StartWithCleanState()
        {
            MonoSingleton<ProgressionManager>.Instance.ResetTemporalPowerups();
            MonoSingleton<PowerupMgr>.Instance.UpdatePowerupValues();
        }

        /// <summary>
        /// Rebuilds the session from a saved GameState. Steps: clear the current blocks, recreate
        /// each block with its physics and growth state, resolve links by ID, attach choppers,
        /// update matching platforms, load optional subsystem data, restore counters, and return to
        /// WaitingForStarts so FixedUpdate switches to Playing again.
        /// </summary>
        public void LoadGameState(GameState gs)
        {
            SetMainLoopState(MainLoopState.LoadingGameState);
            m_loadedFromGameState = true;

            // Hide all existing blocks we are not going to need
            foreach (var baseBlock in m_buildingBlocks)
            {
                // Unity's Destroy takes effect at the end of the frame, so the list being walked
                // here still holds these blocks.
                Destroy(baseBlock.gameObject);
            }

            // LoadingGameState is active, so resetting to milestone 0 does not celebrate.
            SetCurrentMilestone(0);

            var dictNewBlocks = new Dictionary<int, BaseBlock>();
            Debug.Log("LOADING Blocks:" + gs.m_sgei.blockCount);
            foreach (var blockData in gs.m_blocks)
            {
                Debug.Log("LOADING Block Type:" + blockData.blockType + " ID: " + blockData.blockID);
                var rot = Quaternion.Euler(blockData.orientation.Get());
                var newBlock = BaseBlock.CreateBlock(blockData.blockType, blockData.pos.Get(),
                    rot, blockData.level, blockData.blockID);
                // A block that cannot be created is skipped, and links that point to it stay unset
                // in the second pass.
                if (newBlock == null) continue;
                dictNewBlocks.Add(newBlock.BlockID, newBlock);

                // Make sure no one else gets my ID
                m_blockIDNext = System.Math.Max(blockData.blockID + 1, m_blockIDNext);

                var newBlockGo = newBlock.gameObject;
                newBlockGo.transform.localScale = blockData.scale.Get();

                var rb = newBlockGo.GetComponent<Rigidbody2D>();
                if (rb)
                {
                    rb.position = blockData.pos2.Get();
                    rb.centerOfMass = blockData.centerofMass.Get();
                    rb.drag = blockData.drag;
                    rb.isKinematic = blockData.isKinematic;
                    rb.position = blockData.pos2.Get();
                    rb.rotation = blockData.rotation;
                    rb.angularDrag = blockData.angularDrag;
                    rb.angularVelocity = blockData.angularVelocity;
                    rb.freezeRotation = blockData.freezeRotation;
                    rb.inertia = blockData.inertia;
                    rb.velocity = blockData.velocity.Get();
                    // Restores the saved sleep state so saved resting blocks start at rest.
                    if (blockData.sleeping)
                    {
                        rb.sleepMode = RigidbodySleepMode2D.StartAsleep;
                        rb.Sleep();
                    }
                    else
                    {
                        rb.sleepMode = RigidbodySleepMode2D.StartAwake;
                        rb.WakeUp();
                    }
                }

                // Check if the block was growing so we should continue doing it in the newly created block
                var currentSpawnTargetScale = Vector3.one;
                var currentSpawnGrowthDelta = Vector3.one;
                var isEnabled = false;
                // Linear search over the saved growth records. A block with no record starts at
                // its final size.
                foreach (var smoothData in gs.m_blocksSmoothData)
                {
                    if (blockData.blockID == smoothData.blockID)
                    {
                        isEnabled = true;
                        currentSpawnTargetScale = smoothData.desiredScale.Get();
                        currentSpawnGrowthDelta = smoothData.scaleGrowSpeed.Get();
                        break;
                    }
                }

                if (isEnabled)
                    newBlock.ResumeSmoothlyGrowing(blockData.scale.Get(), currentSpawnTargetScale, currentSpawnGrowthDelta);
                else
                    newBlock.DontSpawnSmoothlyGrowing();

                Debug.Log("Loaded block:");
            }
            Debug.Log("Loaded all blocks+++++++++");

            // This is a second pass because energy and office links refer to other blocks by ID. A
            // link can only be resolved once every block in the save exists. A saved ID that is
            // missing from the dictionary (its block could not be created) leaves the link unset.
            foreach (var blockData in gs.m_blocks)
            {
                BaseBlock newBlock;
                dictNewBlocks.TryGetValue(blockData.blockID, out newBlock);
                if (newBlock != null)
                {
                    BaseBlock linkedBlock;
                    if (blockData.energyBlockID > -1 && dictNewBlocks.TryGetValue(blockData.energyBlockID, out linkedBlock))
                    {
                        newBlock.EnergyBlock = (EnergyBlock)linkedBlock;
                    }
                    if (blockData.officeBlockID > -1 && dictNewBlocks.TryGetValue(blockData.officeBlockID, out linkedBlock))
                    {
                        newBlock.OfficeBlock = (Office)linkedBlock;
                    }
                }
            }

            // Each chopper attaches to the base station block that has its saved base ID. A
            // missing base is logged and skipped.
            foreach (var chopperData in gs.m_choppers)
            {
                Debug.Log("Loading Chopper");
                var baseBlockData = GetBlockByID(chopperData.baseID);
                if (!baseBlockData)
                {
                    Debug.LogError("Block not found:" + chopperData.baseID);
                    continue;
                }
                var baseBlock = (BasicStation)baseBlockData;
                if (baseBlock != null)
                {
                    var chopper = baseBlock.CreateChopper();
                    chopper.Load(chopperData);
                    Debug.Log("Chopper was loaded");
                }
                else
                {
                    Debug.LogError("Base station not found:" + chopperData.baseID);
                }
            }

            foreach (var platformData in gs.m_platforms)
            {
                foreach (var platform in m_platforms)
                {
                    // Platforms are matched by name, and every registered platform with that name
                    // receives the saved data.
                    if (platform.name.Equals(platformData.name))
                    {
                        Debug.Log("Filling data for platform:" + platform.name);
                        platform.transform.position = platformData.pos.Get();
                        platform.transform.rotation = Quaternion.Euler(platformData.orientation.Get());
                        platform.transform.localScale = platformData.scale.Get();

                        var rb = platform.gameObject.GetComponent<UnityEngine.Rigidbody2D>();
                        if (rb)
                        {
                            rb.angularDrag = platformData.angularDrag;
                            rb.angularVelocity = platformData.angularVelocity;
                            rb.freezeRotation = platformData.freezeRotation;
                            rb.inertia = platformData.inertia;
                            rb.velocity = platformData.velocity.Get();

                            // Legacy support. Old save states may have bodyType set to -1.
                            // In that case set isKinematic only. Let the platform set the bodyType.

                            if (platformData.bodyType < 0)
                            {
                                rb.isKinematic = (rb.bodyType == RigidbodyType2D.Kinematic);
                            }
                            else
                            {
                                // Newer saves store the body type as an integer. isKinematic is
                                // then set to match it.
                                rb.bodyType = GameState.Int_2_RigidbodyType2D(platformData.bodyType);
                                rb.isKinematic = (rb.bodyType == RigidbodyType2D.Kinematic);
                            }

                            if (platformData.sleeping)
                            {
                                rb.sleepMode = RigidbodySleepMode2D.StartAsleep;
                                rb.Sleep();
                            }
                            else
                            {
                                rb.sleepMode = RigidbodySleepMode2D.StartAwake;
                                rb.WakeUp();
                            }
                        }
                    }
                }
            }

            // Optional sections are skipped when absent, which leaves those systems as they are.
            if (gs.m_fires != null)
            {
                MonoSingleton<FireMgr>.Instance.Load(gs.m_fires);
            }

            if (gs.m_riots != null)
            {
                MonoSingleton<RiotManager>.Instance.Load(gs.m_riots);
            }

            if (gs.m_robberies != null)
            {
                MonoSingleton<RobberyManager>.Instance.Load(gs.m_robberies);
            }

            if (gs.m_fallenCitizens != null)
            {
                MonoSingleton<FallenCitizenManager>.Instance.Load(gs.m_fallenCitizens);
            }

            if (gs.m_earthquake != null)
            {
                MonoSingleton<EarthquakeManager>.Instance.Load(gs.m_earthquake);
            }

            if (gs.m_appRating != null)
            {
                MonoSingleton<ApprovalRatingManager>.Instance.Load(gs.m_appRating);
            }

            if (gs.m_camera != null)
            {
                MonoSingleton<CameraController>.Instance.Load(gs.m_camera);
            }

            if (gs.m_levelState != null)
            {
                MonoSingleton<LevelConfig>.Instance.Load(gs.m_levelState);
            }

            // Previous reward, shown and target heights all get the saved value, so the bar
            // neither animates nor pays coins for the height already reached.
            m_prevMaxHeight = (int)gs.m_sgei.maxHeight;
            m_currentMaxHeight = m_prevMaxHeight;
            m_targetMaxHeight = m_prevMaxHeight;

            // Physics comes back two fixed steps later through RestorePhysics.
            m_restorePhysics = 2;
            m_playedTime = gs.m_sgei.playedTime;
            m_creditsWon = gs.m_sgei.creditsWon;
            m_powerupsUsed = gs.m_sgei.powerupsUsed;
            MonoSingleton<ProgressionManager>.Instance.LoadTemporalPowerupDataClone(gs.m_temporalPowerupData);
            MonoSingleton<PowerupMgr>.Instance.UpdatePowerupValues();

            // FixedUpdate will switch back to Playing, which runs the playing setup with
            // m_loadedFromGameState set.
            SetMainLoopState(MainLoopState.WaitingForStarts);
        }

        private GameState GetNewGameState()
        {
            var gs = new GameState();

            // Captures all blocks, platforms, the current milestone and the target max height.
            gs.Setup(m_buildingBlocks, m_platforms, m_currentMilestone, m_targetMaxHeight);
            return gs;
        }
        /// <summary>
        /// Returns null without saving when the level turns autosave off or a lock is held. A
        /// successful save also backs up goal progress and clears the queued flag.
        /// </summary>
        public GameState AutoSave()
        {
            if (MonoSingleton<LevelConfig>.Instance.m_autoSave && IsStateSaveLocked() == false)
            {
                Debug.Log("Autosaving...");
                var gs = GetNewGameState();
                gs.SaveAutoSave();
                GoalsManager.Instance.BackupProgress();
                m_autoSaveQueued = false;
                return gs;
            }
            return null;
        }

        /// <summary>
        /// Gets the new game state and saves the data in the slot (file) specified
        /// </summary>
        /// <param name="slot">slot number</param>
        public void SaveSlot(int slot)
        {
            var gs = GetNewGameState();
            // Slot numbers are padded to two digits. Trace: slot 3 becomes "balance_03" and slot
            // 123 becomes "balance_123".
            gs.Save("balance_" + slot.ToString("00"));
        }

        /// <summary>
        /// Check if a saved game state at the specified slot was corrupted or empty and loads it
        /// </summary>
        /// <param name="slot">slot number</param>
        public void LoadSlot(int slot)
        {
            // Kept in a static field for the scene load. The game is unpaused first because
            // pausing sets the time scale to 0.
            m_debugGS = new GameState();
            if (m_debugGS.Load("balance_" + slot.ToString("00")) == GameState.LoadResult.Sucessfull)
            {
                if (IsPaused()) UnPauseGame();
                Debug.Log("Load Scene from game state!");
                Loading.Instance.LoadSceneForGameState(m_debugGS, true);
            }
        }

        private static GameState m_debugGS = null;
        public void QuitToMainMenu()
        {
            Loading.Instance.LoadScene("MainMenu");
        }

        private HudMenuManager HudMenuManagerInstance
        {
            get { return (HudMenuManager)MonoSingleton<BaseMenuManager>.Instance; }
        }

        /// <summary>
        /// Setting the same state again does nothing. Entering Playing starts the event managers,
        /// goals, boosters for loaded games, an autosave and the level script. Entering GameOver
        /// ends the powerup and goal session and starts pollution's game-over handling.
        /// </summary>
        public void SetMainLoopState(MainLoop.MainLoopState state)
        {
            if (m_mainLoopState != state)
            {
                switch (state)
                {
                    case MainLoopState.Playing:
                        MonoSingleton<FireMgr>.Instance.Init();
                        MonoSingleton<RiotManager>.Instance.Init();
                        MonoSingleton<RobberyManager>.Instance.Init();
                        MonoSingleton<FallenCitizenManager>.Instance.Init();
                        MonoSingleton<EarthquakeManager>.Instance.Init();
                        GoalsManager.Instance.StartPlaying(m_loadedFromGameState);
                        // A level loaded from a game state has no start screen: the saved
                        // boosters start here.
                        if (m_loadedFromGameState)
                        {
                            // The null-conditional skips the loop when no booster list is
                            // selected.
                            PlayerProfile.GetSelectedBoostersList()?.ForEach(booster => booster.onStartGame());
                        }
                        AutoSave();
                        MonoSingleton<LevelConfig>.Instance.RunLevelScript();

                        // When the expiration check fails, the state is set, the game paused and
                        // the expired screen shown. Returning here skips the ruler setup and
                        // costume buttons below.
                        if (!m_globalConfig.CheckExpirationDate())
                        {
                            m_mainLoopState = state;
                            Debug.LogError("NOOOOOOO!");
                            PauseGame();

                            Instantiate(m_globalConfig.m_expiredScreen);
                            return;
                        }
                        // The ruler jumps straight to the current limit instead of rising there.
                        Vector3 _newPos = m_heightLimitTransform.position;
                        _newPos.y = HeightLimit;
                        m_heightLimitTransform.position = _newPos;

                        m_blockHeightRuler = false;

                        break;

                    case MainLoopState.GameOver:
                        MonoSingleton<PowerupMgr>.Instance.EndOfGameSession();
                        ((HudMenuManager)MonoSingleton<BaseMenuManager>.Instance).m_hudGoalsContainer.EndOfGameSession();
                        MonoSingleton<PolutionManager>.Instance.StartGameOver();
                        break;
                }
                m_mainLoopState = state;

                // Runs after the state is stored, so the buttons see Playing.
                if (state == MainLoopState.Playing)
                {
                    Debug.Log("ACTIVATING COSTUME BUTTONS");
                    MonoSingleton<HudBuildButtons>.Instance.ActivateCostumeButtons();
                    Debug.Log("Done");
                }
            }
        }

        public void PauseGame()
        {
            SetPauseState(EPauseState.Paused);
        }

        public void UnPauseGame()
        {
            SetPauseState(EPauseState.NotPaused);
        }

        public bool CanBePaused()
        {
            // Pausing needs an unpaused game in Playing with no load in progress.
            return (IsPaused() == false) && (m_mainLoopState == MainLoopState.Playing) && (MonoSingleton<Loading>.Instance.GetIsLoading() == false);
        }

        public bool IsPaused()
        {
            return (m_pauseState == EPauseState.Paused);
        }

        /// <summary>
        /// When the app goes to the background, this only opens the pause menu. The pause itself is
        /// left to that menu.
        /// </summary>
        private void OnApplicationPause(bool appIsPaused)
        {
            if (appIsPaused)
            {
                if (CanBePaused())
                {
                    ((HudMenuManager)MonoSingleton<BaseMenuManager>.Instance).ShowPauseMenu();
                }
            }
        }

        /// <summary>
        /// Pausing works only from Playing while not already paused, sets the time scale to 0 and
        /// autosaves. Unpausing restores the scene factor.
        /// </summary>
        private void SetPauseState(EPauseState pauseState)
        {
            switch (pauseState)
            {
                case EPauseState.Paused:
                    if (m_mainLoopState == MainLoopState.Playing && m_pauseState == EPauseState.NotPaused)
                    {
                        Debug.Log("Pausing the game");
                        m_pauseState = EPauseState.Paused;
                        Time.timeScale = 0;
                        AutoSave();
                    }
                    break;

                case EPauseState.NotPaused:
                    if (m_pauseState == EPauseState.Paused)
                    {
                        Debug.Log("UNPausing the game");
                        m_pauseState = EPauseState.NotPaused;
                        Time.timeScale = SceneTimeFactor;
                    }
                    break;
            }
        }

        public int PopulationTarget
        {
            get
            {
                // Population goal of the current milestone, with indexes past the end clamped to
                // the last milestone.
                return MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones[FixToMaxMilestone(m_currentMilestone)].m_maxPopulation;
            }
        }

        public float HeightCreditsMultiplier
        {
            // One multiplier per milestone, read at the clamped milestone index.
            get { return m_globalConfig.GetStoreConfig().m_heightCreditsMultiplier[FixToMaxMilestone(m_currentMilestone)]; }
        }
        /// <summary>
        /// Returns the first empty special-building slot up to and including the current milestone.
        /// If every slot is filled, it logs an error, clears the build tool and returns 0.
        /// </summary>
        public int GetSpecialBuildingLevelToBuild()
        {
            for (int i = 0; i <= m_currentMilestone; ++i)
            {
                if (m_currentSpecialBuildings[i] == null)
                {
                    return i;
                }
            }
            Debug.LogError("No special building to build! current milestone = " + m_currentMilestone);
            MonoSingleton<HudBuildButtons>.Instance.SelectTool(HudBuildButtons.ToolMode.None, BlockType.Basic, 0);
            return 0;
        }

        /// <summary>
        /// Finds which milestone's special building uses the same prefab, fills that slot, unlocks
        /// that milestone's achievement and moves to the first still-empty slot. Returns the
        /// matched milestone, or 0 with an error when the prefab matches none.
        /// </summary>
        public int RegisterSpecialBuilding(SpecialBuilding building)
        {
            var milestoneConfig = MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones;
            // Register a new special building, update next special building

            BlocksSetup blocksSetup = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup();
            for (int i = 0; i < milestoneConfig.Length; ++i)
            {
                BlocksSetup.BlockSetupLevels _specialBuildingInfo = blocksSetup.GetBlockSetupLevels(BlockType.SpecialBuilding, i);
                // Milestones with no special-building setup are logged and skipped.
                if (_specialBuildingInfo == null)
                {
                    Debug.LogError("null parameters - " + i);
                    continue;
                }
                if (building.BlockPrefab == _specialBuildingInfo.m_prefab)
                {
                    m_specialBuildingCount++;
                    m_currentSpecialBuildings[i] = building;
                    var _achievement = milestoneConfig[i].m_achievement;

                    if(_achievement != null)
                    {
                        MonoSingleton<ProgressionManager>.Instance.UnlockAchievement(_achievement);
                    }

                    int _nextMilestone = 0;

                    // With every slot filled, the next milestone equals the milestone count.
                    // HeightLimit and the other milestone reads clamp it to the last index. Trace:
                    // with 3 milestones, filling slot 2 last gives 3, which reads milestone 2.
                    for(; _nextMilestone < milestoneConfig.Length; ++_nextMilestone)
                    {
                        if(m_currentSpecialBuildings[_nextMilestone] == null)
                        {
                            break;
                        }
                    }

                    SetCurrentMilestone(_nextMilestone);
                    return i;
                }
            }

            Debug.LogError("Unrecognized new special building" + building.BlockPrefab.name);
            return 0;
        }

        /// <summary>
        /// Clears the slot. The current milestone falls back to the freed level only when that
        /// level is below it and the game is not over.
        /// </summary>
        public void UnregisterSpecialBuilding(int level)
        {
            if (m_currentSpecialBuildings[level] == null)
            {
                Debug.LogError("Unregistering a special building that was not registered! " + level);
                return;
            }
            m_specialBuildingCount--;
            m_currentSpecialBuildings[level] = null;
            Debug.Log("UnRegister special building " + level + " total = " + m_specialBuildingCount);

            if (level < m_currentMilestone && m_mainLoopState != MainLoopState.GameOver)
                SetCurrentMilestone(level);
        }

        /// <summary>
        /// Returns the milestone whose special building can be built now, or -1. When fewer
        /// buildings exist than the current milestone, the building count is returned. Trace:
        /// milestone 2 with one building gives 1. Otherwise, if a later milestone exists and
        /// population has reached the current goal, the current milestone is returned.
        /// </summary>
        public int GetMilestoneBuildingRequired()
        {
            if (MonoSingleton<LevelConfig>.Instance == null) return -1;

            if (m_currentMilestone < 0)
            {
                Debug.Log("Just initializing, special building NOT required");
                return -1;
            }
            if (m_specialBuildingCount < m_currentMilestone)
            {
                Debug.Log("special building can be built! building count = " + m_specialBuildingCount + " vs current milestone = " + m_currentMilestone);

                return m_specialBuildingCount;
            }
            int _totalPopulation = MonoSingleton<ResidentialManager>.Instance.TotalPopulationReal;
            var _milestoneConfig = MonoSingleton<LevelConfig>.Instance.m_milestoneSetup.m_milestones;

            if (m_currentMilestone < _milestoneConfig.Length - 1 && _totalPopulation >=_milestoneConfig[m_currentMilestone].m_maxPopulation)
            {
                Debug.Log("new special building can be built! total population = " + _totalPopulation);
                return m_currentMilestone;
            }

            return -1;
        }

        /// <summary>
        /// Holds pollution modifiers. The factor starts at 1.
        /// </summary>
        public class Perks
        {
            public Perks() { }

            float m_polutionFactor = 1.0f;

            public float PolutionFactor
            {
                get { return m_polutionFactor; }
                set { m_polutionFactor = value; }
            }
        }

        Perks m_perks = new Perks();

        public Perks CurrentPerks
        {
            get { return m_perks; }
        }

        public enum MainLoopState
        {
            None = 0,
            WaitingForStarts = 1,
            LoadingGameState = 2,
            Playing = 3,
            Celebration = 4,
            GameOver = 5
        }

        public bool CloseInGameImageMessage()
        {
            return false;
        }

        private enum EIngameImageStatus
        {
            None = 0,
            Requested = 1,
            Ready = 2,
            Displayed = 3,
            Dismissed = 4
        }
        enum EPauseState
        {
            NotPaused = 0,
            Paused = 1
        }

        /// <summary>
        /// Callback for ProcessPlatforms. Returning true stops the walk.
        /// </summary>
        public interface IPlatformIterator
        {
            bool Process(Platform p);
        }
    } // Balancity.MainLoop
} // Balancity
