/*
 * Snapshots the whole city and reads it back through BinaryFormatter. Setup gathers block,
 * platform, chopper and manager state into this object. Save writes a version header followed by
 * every section in a fixed order. Load reads the sections in that same order and uses the saved
 * major version to default or convert sections that older formats lack. Blocks and platforms are
 * written as individual objects whose counts travel in the extended info, so the counts and the
 * records must agree. Load appends to the block and platform lists without clearing them, so
 * loading into an instance that already holds data keeps the old entries.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Balancity
{
    public class GameState
    {
        /// <summary>
        /// First object in every file; Load compares only mayor against the version thresholds,
        /// while minor is just logged.
        /// </summary>
        [System.Serializable]
        private struct SaveGameInfo
        {
            public int mayor;
            public int minor;
        }

        /// <summary>
        /// Written second; blockCount and platformsCount drive the per-record read loops in Load.
        /// </summary>
        [System.Serializable]
        public struct SaveGameExtendedInfo
        {
            public string sceneFileName;
            public float maxHeight;
            public int blockCount;
            public int platformsCount;
            public int currentMilestone;
            public float playedTime;
            public int creditsWon;
            public int powerupsUsed;
        }

        /// <summary>
        /// Captures both transform values and Rigidbody2D state; the rigidbody fields stay at their
        /// defaults for a block without a Rigidbody2D.
        /// </summary>
        [System.Serializable]
        public struct BlockSaveData
        { 
            public Balancity.BlockType blockType;
            public int level;
            public int blockID;

            public V3Serializable pos;
            public V3Serializable scale;
            public V3Serializable orientation;

            public V2Serializable pos2;
            public float rotation;
            public V2Serializable centerofMass;
            public bool isKinematic;
            public float drag;
            public float angularDrag;
            public float angularVelocity;
            public bool freezeRotation;
            public float inertia;
            public bool sleeping;
            public V2Serializable velocity;

            public int energyBlockID;
            public int officeBlockID;
        }

        /// <summary>
        /// Recorded only for blocks registered in smooth update and matched back to their block by
        /// blockID.
        /// </summary>
        [System.Serializable]
        public struct BlockSmoothData
        {
            public int blockID;
            public V3Serializable desiredScale;
            public V3Serializable scaleGrowSpeed;
        }

        /// <summary>
        /// bodyType holds the integer from RigidbodyType2D_2_Int, or -1 for platforms loaded from
        /// older saves.
        /// </summary>
        [System.Serializable]
        public struct PlatformSaveData
        {
            public string name;
            public V3Serializable pos;
            public V3Serializable scale;
            public V3Serializable orientation;
            public float angularDrag;
            public float angularVelocity;
            public bool freezeRotation;
            public float inertia;
            public bool sleeping;
            public V2Serializable velocity;

            public int bodyType;
        }

        /// <summary>
        /// Record layout without bodyType, read back for saves whose major version is below
        /// MinTemporaryPowerups and converted into PlatformSaveData.
        /// </summary>
        [System.Serializable]
        public struct PlatformSaveData1
        {
            public string name;
            public V3Serializable pos;
            public V3Serializable scale;
            public V3Serializable orientation;
            public float angularDrag;
            public float angularVelocity;
            public bool freezeRotation;
            public float inertia;
            public bool sleeping;
            public V2Serializable velocity;
        }

        public GameState.SaveGameExtendedInfo m_sgei;

        public List<BlockSaveData> m_blocks;
        public List<PlatformSaveData> m_platforms;

        public FireMgr.SavingData m_fires;
        public RiotManager.SavingData m_riots;
        public RobberyManager.SavingData m_robberies;
        public FallenCitizenManager.SavingData m_fallenCitizens;
        public EarthquakeManager.SavingData m_earthquake;
        public List<ChopperSaveData> m_choppers;

        public ApprovalRatingSavingData m_appRating;
        public CameraController.SavingData m_camera;
        public LevelConfig.SavingData m_levelState;
        public List<BlockSmoothData> m_blocksSmoothData;

        /// <summary>
        /// Replaced wholesale by Setup from the ProgressionManager clone and serialized as one
        /// object.
        /// </summary>
        public Dictionary<int, ProgressionManager.PowerupData> m_temporalPowerupData;

        /// <summary>
        /// Major is written into every save; the Min constants are the first major versions that
        /// contain the matching section or layout.
        /// </summary>
        private class Version
        {
            public const int Major = 18;
            public const int Minor = 1;

            public const int MinSupported = 13;
            public const int MinBlockSmoothData = 14;
            public const int MinLevelConfig = 14;
            public const int MinEarthquake = 15;
            public const int MinLevelConfig2 = 16;
            public const int MinTemporaryPowerups = 17;
            public const int MinBodyTypeFix = 18;
        }

        /// <summary>
        /// Resolved under Application.persistentDataPath like every other save name.
        /// </summary>
        private const string AutoSaveName = "balance_autosave";

        public enum LoadResult
        {
            Sucessfull,
            FileNotFound,
            VersionNotSupported,
            OtherError
        };

        public GameState()
        {
            m_sgei = new SaveGameExtendedInfo();
            m_blocks = new List<BlockSaveData>();
            m_platforms = new List<PlatformSaveData>();
            m_choppers = new List<ChopperSaveData>();
            m_blocksSmoothData = new List<BlockSmoothData>();
            m_temporalPowerupData = new Dictionary<int, ProgressionManager.PowerupData>();
        }

        /// <summary>
        /// Any body type outside the three listed cases maps to -1.
        /// </summary>
        public static int RigidbodyType2D_2_Int(RigidbodyType2D i)
        {
            switch (i)
            {
                case RigidbodyType2D.Dynamic: return 0;
                case RigidbodyType2D.Kinematic: return 1;
                case RigidbodyType2D.Static: return 2;
            }

            return -1;
        }


        /// <summary>
        /// Every value other than 0, 1 or 2, including the -1 of converted old platforms, maps to
        /// Static.
        /// </summary>
        public static RigidbodyType2D Int_2_RigidbodyType2D(int i)
        {
            switch (i)
            {
                case 0: return RigidbodyType2D.Dynamic;
                case 1: return RigidbodyType2D.Kinematic;
                case 2: return RigidbodyType2D.Static;
            }

            return RigidbodyType2D.Static;
        }

        /// <summary>
        /// Clears all lists first, so repeated calls rebuild the snapshot instead of accumulating
        /// entries.
        /// </summary>
        public void Setup(LinkedList<BaseBlock> buildingBlocks, LinkedList<Platform> platforms, int currentMilestone, float maxHeight)
        {
            m_blocks.Clear();
            m_blocksSmoothData.Clear();
            m_platforms.Clear();
            m_choppers.Clear();

            foreach (BaseBlock block in buildingBlocks)
            {
                BlockSaveData bs;

                bs = new BlockSaveData();
                bs.blockType = block.GetBlockType();
                bs.level = block.BlockLevel;
                bs.blockID = block.BlockID;
                bs.pos.Set(block.transform.position);
                bs.scale.Set(block.transform.localScale);
                bs.orientation.Set(block.transform.eulerAngles);
                Rigidbody2D rb2d = block.GetComponent<Rigidbody2D>();
                // Without a Rigidbody2D, the physics fields keep their default values.
                if (rb2d)
                {
                    bs.centerofMass.Set(rb2d.centerOfMass);
                    bs.drag = rb2d.drag;
                    bs.isKinematic = rb2d.isKinematic;
                    bs.pos2.Set(rb2d.position);
                    bs.rotation = rb2d.rotation;
                    bs.angularDrag = rb2d.angularDrag;
                    bs.angularVelocity = rb2d.angularVelocity;
                    bs.freezeRotation = rb2d.freezeRotation;
                    bs.inertia = rb2d.inertia;
                    bs.sleeping = rb2d.IsSleeping();
                    bs.velocity.Set(rb2d.velocity);
                }
                bs.officeBlockID = block.GetOfficeBlockID();
                bs.energyBlockID = block.GetEnergyBlockID();
                m_blocks.Add(bs);

                // Only blocks still growing toward a target scale get a smooth record.
                if (block.IsRegisteredInSmoothUpdate)
                {
                    BlockSmoothData bsd;
                    bsd = new BlockSmoothData();
                    bsd.blockID = block.BlockID;
                    bsd.desiredScale.Set(block.DesiredScale);
                    bsd.scaleGrowSpeed.Set(block.ScaleGrowSpeed);
                    m_blocksSmoothData.Add(bsd);
                }
            }

            m_fires = MonoSingleton<FireMgr>.Instance.Save();
            m_riots = MonoSingleton<RiotManager>.Instance.Save();
            m_robberies = MonoSingleton<RobberyManager>.Instance.Save();
            m_fallenCitizens = MonoSingleton<FallenCitizenManager>.Instance.Save();
            m_earthquake = MonoSingleton<EarthquakeManager>.Instance.Save();

            m_appRating = MonoSingleton<ApprovalRatingManager>.Instance.Save();
            m_camera = MonoSingleton<CameraController>.Instance.Save();
            m_levelState = MonoSingleton<LevelConfig>.Instance.Save();

            // The process appends to the same list object as m_choppers, so choppers from all
            // three station types land directly in this snapshot.
            ChoppersSaveProcess saveProcess = new ChoppersSaveProcess();
            saveProcess.m_choppers = m_choppers;
            MonoSingleton<MainLoop>.Instance.ProcessBlocksByType(BlockType.FireStation, saveProcess);
            MonoSingleton<MainLoop>.Instance.ProcessBlocksByType(BlockType.PoliceStation, saveProcess);
            MonoSingleton<MainLoop>.Instance.ProcessBlocksByType(BlockType.Hospital, saveProcess);

            foreach (Platform platform in platforms)
            {
                PlatformSaveData psd;

                psd = new PlatformSaveData();

                psd.name = platform.gameObject.name;
                psd.pos.Set(platform.transform.position);
                psd.scale.Set(platform.transform.localScale);
                psd.orientation.Set(platform.transform.eulerAngles);
                Rigidbody2D rb2d = platform.GetComponent<Rigidbody2D>();
                if (rb2d)
                {
                    psd.angularDrag = rb2d.angularDrag;
                    psd.angularVelocity = rb2d.angularVelocity;
                    psd.freezeRotation = rb2d.freezeRotation;
                    psd.inertia = rb2d.inertia;
                    psd.sleeping = rb2d.IsSleeping();
                    psd.velocity.Set(rb2d.velocity);

                    psd.bodyType = RigidbodyType2D_2_Int(rb2d.bodyType);
                }

                m_platforms.Add(psd);
            }

            // Counts are taken after the lists are filled, so they match what Save writes.
            m_sgei.sceneFileName = MonoSingleton<Loading>.Instance.GetLastLoadedSceneName();
            m_sgei.blockCount = m_blocks.Count;
            m_sgei.platformsCount = m_platforms.Count;
            m_sgei.maxHeight = maxHeight;
            m_sgei.currentMilestone = currentMilestone;

            m_sgei.playedTime = MonoSingleton<MainLoop>.Instance.PlayedTime;
            m_sgei.creditsWon = MonoSingleton<MainLoop>.Instance.CreditsWon;
            m_sgei.powerupsUsed = MonoSingleton<MainLoop>.Instance.PowerupsUsed;

            m_temporalPowerupData = MonoSingleton<ProgressionManager>.Instance.CreateTemporalPowerupDataClone();
        }

        private class ChoppersSaveProcess : MainLoop.CustomBlockProcess
        {
            public List<ChopperSaveData> m_choppers;

            public override bool ProcessBlock(BaseBlock b)
            {
                // The direct cast relies on ProcessBlocksByType passing only station blocks; here
                // it is called only with FireStation, PoliceStation and Hospital.
                BasicStation bs = (BasicStation)b;
                Chopper chopper = bs.GetChopper();
                if (chopper != null)
                {
                    m_choppers.Add( chopper.Save() );
                }

                return true;
            }
        }


        public void Save(string filename)
        {
            // The write order below must match the read order in Load exactly, because
            // BinaryFormatter objects are read back sequentially with no tags.
            BinaryFormatter bf = new BinaryFormatter();

            string fullname = Application.persistentDataPath + "/" + filename;
            FileStream file = File.Open(fullname, FileMode.OpenOrCreate);

            Debug.Log("Saving GS to file:" + fullname);

            SaveGameInfo sgi;
            sgi.mayor = Version.Major;
            sgi.minor = Version.Minor;
            // Always stamps the current Major and Minor, whatever version the data was originally
            // loaded from.
            bf.Serialize(file, sgi);

            bf.Serialize(file, m_sgei);

            // Blocks go out one object each; Load reads exactly m_sgei.blockCount of them, which
            // was serialized just before.
            for (int i = 0; i < m_blocks.Count; i++)
            {
                bf.Serialize(file, m_blocks[i]);
            }

            bf.Serialize(file, m_fires);
            bf.Serialize(file, m_riots);
            bf.Serialize(file, m_robberies);
            bf.Serialize(file, m_fallenCitizens);
            bf.Serialize(file, m_earthquake);
            
            bf.Serialize(file, m_appRating);
            bf.Serialize(file, m_camera);

            bf.Serialize(file, m_levelState);

            // The chopper list is written as a single object, so it needs no count.
            bf.Serialize(file, m_choppers);

            // Platforms follow the choppers and are read back using m_sgei.platformsCount.
            for (int i = 0; i < m_platforms.Count; i++)
            {
                bf.Serialize(file, m_platforms[i]);
            }

            // The smooth data and the powerup dictionary come last, which lets older saves simply
            // stop before them.
            bf.Serialize(file, m_blocksSmoothData);
            bf.Serialize(file, m_temporalPowerupData);

            file.Close();
            Debug.Log("Game State Saved");
        }

        public LoadResult Load(string filename)
        {
            FileStream file = null;
            try
            {
                string fullname = Application.persistentDataPath + "/" + filename;
                if (!File.Exists(fullname))
                {
                    Debug.LogError("Coudnt find save file:" + fullname);
                    return LoadResult.FileNotFound;
                }
                else
                {
                    Debug.Log("Loading:" + fullname);
                }

                SaveGameInfo sgi;
                BinaryFormatter bf = new BinaryFormatter();
                file = File.Open(fullname, FileMode.Open);
                sgi = (SaveGameInfo)bf.Deserialize(file);

                Debug.Log("LOADED: " + sgi.mayor + "." + sgi.minor + "(" + Time.fixedTime + ")");

                // Only the major version is checked; a save with a newer major than this code is
                // still read.
                if (sgi.mayor < Version.MinSupported)
                {
                    Debug.LogError("Save not supported any more");
                    file.Close();
                    return LoadResult.VersionNotSupported;
                }

                m_sgei = (SaveGameExtendedInfo)bf.Deserialize(file);
                // Reads exactly blockCount records; a mismatch with the file shifts every later
                // read and usually ends in the catch below.
                for (int i = 0; i < m_sgei.blockCount; i++)
                {
                    BlockSaveData bs = (BlockSaveData)bf.Deserialize(file);
                    m_blocks.Add(bs);
                }

                m_fires = (FireMgr.SavingData)bf.Deserialize(file);
                m_riots = (RiotManager.SavingData)bf.Deserialize(file);
                m_robberies = (RobberyManager.SavingData)bf.Deserialize(file);
                m_fallenCitizens = (FallenCitizenManager.SavingData)bf.Deserialize(file);
                // Pre-15 saves have no earthquake section, and the default SavingData carries -1
                // so EarthquakeManager.Load schedules a new quake.
                if (sgi.mayor >= Version.MinEarthquake)
                {
                    m_earthquake = (EarthquakeManager.SavingData)bf.Deserialize(file);
                }
                else
                {
                    m_earthquake = new EarthquakeManager.SavingData();
                }

                m_appRating = (ApprovalRatingSavingData)bf.Deserialize(file);
                m_camera = (CameraController.SavingData)bf.Deserialize(file);

                // Pre-14 saves have no level config section and get a default one.
                if (sgi.mayor >= Version.MinLevelConfig)
                {
                    m_levelState = (LevelConfig.SavingData)bf.Deserialize(file);
                }
                else
                {
                    m_levelState = new LevelConfig.SavingData();
                }

                m_choppers = (List<ChopperSaveData>)bf.Deserialize(file);

                for (int i = 0; i < m_sgei.platformsCount; i++)
                {
                    PlatformSaveData psd;

                    // The record layout is chosen by MinTemporaryPowerups, so major 17 and later
                    // must be read as PlatformSaveData.
                    if (sgi.mayor >= Version.MinTemporaryPowerups)
                    {
                        psd = (PlatformSaveData)bf.Deserialize(file);
                    }
                    else
                    {
                        PlatformSaveData1 psd1 = (PlatformSaveData1)bf.Deserialize(file);
                        psd = new PlatformSaveData();
                        psd.name = psd1.name;
                        psd.pos = psd1.pos;
                        psd.scale = psd1.scale;
                        psd.orientation = psd1.orientation;
                        psd.angularDrag = psd1.angularDrag;
                        psd.angularVelocity = psd1.angularVelocity;
                        psd.freezeRotation = psd1.freezeRotation;
                        psd.inertia = psd1.inertia;
                        psd.sleeping = psd1.sleeping;
                        psd.velocity = psd1.velocity;
                        // Marks the body type as unknown; Int_2_RigidbodyType2D turns -1 into
                        // Static.
                        psd.bodyType = -1;                        
                    }

                    m_platforms.Add(psd);
                }

                // Pre-14 saves get an empty smooth list, so no block resumes growing.
                if (sgi.mayor >= Version.MinBlockSmoothData)
                {
                    m_blocksSmoothData = (List <BlockSmoothData> )bf.Deserialize(file);
                }
                else
                {
                    m_blocksSmoothData = new List<BlockSmoothData>();
                }

                // Saves older than 17 get an empty powerup dictionary.
                if (sgi.mayor >= Version.MinTemporaryPowerups)
                {
                    m_temporalPowerupData = (Dictionary<int, ProgressionManager.PowerupData>)bf.Deserialize(file);
                }
                else
                {
                    m_temporalPowerupData = new Dictionary<int, ProgressionManager.PowerupData>();
                }     

                file.Close();

                return LoadResult.Sucessfull;
            }
            catch
            {
                // Any exception during the read ends here; fields already read keep their partly
                // loaded values.
                if (file != null) file.Close();
                Debug.LogError("Fatal error loading file:" + filename);

                return LoadResult.OtherError;
            }
           
        }

        /// <summary>
        /// The path is built the same way as in Save and Load, so a name passed to either can be
        /// deleted here.
        /// </summary>
        public static void DeleteSaveGame(string filename)
        {
            string fullname = Application.persistentDataPath + "/" + filename;
            File.Delete(fullname);
            Debug.Log("Deleting savegame:" + fullname);
        }

        /// <summary>
        /// Reports only whether the autosave file exists; it does not check whether it loads.
        /// </summary>
        public static bool CheckForAutoSave()
        {
            string fullname = Application.persistentDataPath + "/" + AutoSaveName;
            return File.Exists(fullname);
        }

        public GameState.LoadResult LoadAutoSave()
        {
            return Load(AutoSaveName);
        }

        public void SaveAutoSave()
        {
            Save(AutoSaveName);
        }

        public static void DeleteAutoSave()
        {
            DeleteSaveGame(AutoSaveName);
        }

    }
}
