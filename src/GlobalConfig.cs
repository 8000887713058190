/*
 * Game-wide tuning and references kept in one asset: missions, store, UI and camera settings,
 * snapping, pollution, happiness bonuses and penalties, approval rating rules, booster and goal
 * vaults, ads, expiration and minimum app versions. Most values are private serialized fields
 * edited in the Inspector and read through getters or read-only properties, while a few groups are
 * public fields. GetAchievement and GetApprovalLevel search configured arrays; the other members
 * return stored values.
 */
using UnityEngine;
using System;

namespace Balancity
{
    [CreateAssetMenu(fileName = "GlobalConfig", menuName = "BalancityData/GlobalConfig")]
    public class GlobalConfig : ScriptableObject
    {
        /// <summary>
        /// Static and not readonly, so one value is shared by every GlobalConfig and any code may
        /// reassign it at runtime.
        /// </summary>
        public static string sPorongola = "camus";

        [SerializeField]
        private MissionsConfig m_missionsConfig;

        public MissionsConfig MissionsConfiguration
        {
            get
            {
                return m_missionsConfig;
            }
        }

        [SerializeField]
        private UIReferences m_uiReferences;

        [SerializeField]
        private Achievement[] m_achievements;

        /// <summary>
        /// Linear scan comparing each entry's ID, its Google Play id, with string ==, an ordinal
        /// value comparison. Returns the first match, or null when no entry matches.
        /// </summary>
        public Achievement GetAchievement(string achievementId)
        {
            for (int i = 0; i < m_achievements.Length; ++i)
            {
                if (m_achievements[i].ID == achievementId)
                {
                    return m_achievements[i];
                }
            }
            return null;
        }

        [SerializeField]
        private StoreConfig m_storeConfig;

        [SerializeField]
        private CameraConfig m_cameraConfig;

        [Header("Snap settings")]
        [SerializeField]
        private float m_snapDistance = 0.2f;

        [SerializeField]
        private float m_snapTapFactor = 1.0f;

        [Header("Polution")]
        [SerializeField]
        private GameObject[] m_polutionPrefabs;

        [SerializeField]
        private float m_polutionPlantCellWidth = 3.0f;

        /// <summary>
        /// Each category below pairs a radius, a per-item amount and a total cap. With the default
        /// power plant values, two nearby plants cost 0.4 and five reach the 1.0 cap.
        /// </summary>
        [Header("Happiness")]
        [Tooltip("Distance at which power plants are considered nearby")]
        [SerializeField]
        private float m_powerPlantNearbyDistance = 6.0f;

        [SerializeField]
        [Tooltip("Penalty to apply per each nearby power plant")]
        private float m_powerPlantBasePenalty = 0.2f;

        [SerializeField]
        [Tooltip("Max total penalty to apply considering all nearby power plants")]
        private float m_powerPlantsMaxPenalty = 1.0f;

        [SerializeField]
        [Tooltip("Distance at which trees are considered nearby")]
        private float m_treeNearbyDistance = 4.0f;

        /// <summary>
        /// With the defaults, three nearby trees reach the 0.6 cap.
        /// </summary>
        [SerializeField]
        [Tooltip("Bonus to apply per each nearby tree")]
        private float m_treeBaseBonus = 0.2f;

        [SerializeField]
        [Tooltip("Max total bonus to apply considering all nearby trees")]
        private float m_treesMaxBonus = 0.6f;

        [SerializeField]
        [Tooltip("Distance at which trains are considered nearby")]
        private float m_trainNearbyDistance = 20.0f;

        /// <summary>
        /// Here the per-item bonus equals its cap, so one station already gives the full 0.1. The
        /// highway and plane tunnel defaults are paired the same way.
        /// </summary>
        [SerializeField]
        [Tooltip("Bonus to apply per each nearby train station")]
        private float m_trainBaseBonus = 0.1f;

        [SerializeField]
        [Tooltip("Max total bonus to apply considering all nearby train stations")]
        private float m_trainsMaxBonus = 0.1f;

        [SerializeField]
        [Tooltip("Distance at which highways are considered nearby")]
        private float m_highwayNearbyDistance = 20.0f;

        [SerializeField]
        [Tooltip("Bonus to apply per each nearby highway")]
        private float m_highwayBaseBonus = 0.1f;

        [SerializeField]
        [Tooltip("Max total bonus to apply considering all nearby highways")]
        private float m_highwaysMaxBonus = 0.1f;

        [SerializeField]
        [Tooltip("Distance at which plane tunnels are considered nearby")]
        private float m_planeTunnelNearbyDistance = 8.0f;

        [SerializeField]
        [Tooltip("Bonus to apply per each nearby plane tunnel")]
        private float m_planeTunnelBaseBonus = 0.3f;

        [SerializeField]
        [Tooltip("Max total bonus to apply considering all nearby plane tunnels")]
        private float m_planeTunnelsMaxBonus = 0.3f;

        /// <summary>
        /// Has no initializer, so a new asset starts at 0 until the value is set in the Inspector.
        /// </summary>
        [SerializeField]
        [Tooltip("Min happiness factor after appliying all penalties and bonus")]
        private float m_minHappinessFactor;

        [SerializeField]
        [Tooltip("Max happiness factor after appliying all penalties and bonus")]
        private float m_maxHappinessFactor = 2.0f;

        [Header("Data vaults")]
        [SerializeField]
        private BoosterVault m_boosterVault;

        [SerializeField]
        private GoalsVault m_goalsVault;

        /// <summary>
        /// Returns the reference assigned on this asset. BoosterVault.Instance instead finds a
        /// vault by loading and searching Resources, so the two are not the same lookup.
        /// </summary>
        public BoosterVault BossterVaultInstance
        {
            get
            {
                return m_boosterVault;
            }
        }

        /// <summary>
        /// Returns the serialized reference; GoalTracker resolves goals through
        /// GoalsVault.Instance, not through this property.
        /// </summary>
        public GoalsVault GoalsVaultInstance
        {
            get
            {
                return m_goalsVault;
            }
        }

        [Header("Approval Rating")]
        [SerializeField]
        private ApprovalRatingManager.ApprovalLevel[] m_approvalLevels;

        /// <summary>
        /// Returns the last level whose threshold is at or below rating, assuming thresholds
        /// ascend. Example with thresholds 0, 30, 60: rating 45 stops at index 2 and returns index
        /// 1, rating 90 ends the loop at 3 and returns index 2, and rating 10 returns index 0.
        /// </summary>
        public ApprovalRatingManager.ApprovalLevel GetApprovalLevel(int rating)
        {
            // Starting at 1 makes entry 0 the fallback for any rating, whatever its own threshold.
            // The array needs at least one entry, since an empty one makes i-1 index 0 out of
            // range.
            int i = 1;
            for(;i<m_approvalLevels.Length;i++)
            {
                if(m_approvalLevels[i].m_ratingThreshold>rating)
                {
                    break;
                }
            }

            return m_approvalLevels[i-1];
        }

        [Tooltip("Time interval between each approval level update")]
        [SerializeField]
        private float m_approvalCheckTime= 1.0f;

        [Tooltip("Max amount that the approval rating will change after each perioric check")]
        [SerializeField]
        private float m_maxRatingChangePerCheck = 1.0f;

        /// <summary>
        /// With the default penalties, two active riot protesters and one fire take 2×3 + 1×1 = 7
        /// points off the rating.
        /// </summary>
        [Tooltip("Approval rating when all residential blocks have happiness factor of 1.0, i.e, no pollution and no bonus factors")]
        [SerializeField]
        private float m_baseApprovalRating = 70.0f;

        [Tooltip("Penalty to approval rating per each active riot protester")]
        [SerializeField]
        private float m_activeRiotApprovalPenalty = 3.0f;

        [Tooltip("Penalty to approval rating per each active robbery")]
        [SerializeField]
        private float m_activeRobberyApprovalPenalty = 3.0f;

        [Tooltip("Penalty to approval rating per each active fire")]
        [SerializeField]
        private float m_activeFireApprovalPenalty = 1.0f;

        [Tooltip("Penalty to approval rating per each unsaved fallen citizen")]
        [SerializeField]
        private float m_unsavedCitizenApprovalPenalty = 2.0f;

        [Header("Collision Masks")]
        public LayerMask m_tapActorsMask;

        /// <summary>
        /// These fields configure an expiration check; CheckExpirationDate below does not read
        /// them.
        /// </summary>
        [Header("Build Expiration")]
        public bool m_doExpirationTest = true;
        public int m_expirationYear;
        public int m_expirationMonth;
        public int m_expirationDay;
        public string[] m_timeServers;
        public GameObject m_expiredScreen;

        /// <summary>
        /// Static, so it is shared by every GlobalConfig instance and not saved with the asset.
        /// </summary>
        private static bool sAlreadyCheckedExpiration = false;

        [Header("Ads")]
        [Tooltip("How many interstitials to show in game over before showing a video ad")]
        public int m_gameOverInterstitialAdsPerVideo = 3;
        [Tooltip("Time in minutes to allow the player to request a video ad again")]
        public int m_videoAdInterval = 30;

        /// <summary>
        /// Returns the serialized reference itself, as GetCameraConfig and GetStoreConfig also do.
        /// </summary>
        public UIReferences GetUIReferences()
        {
            return m_uiReferences;
        }

        public CameraConfig GetCameraConfig()
        {
            return m_cameraConfig;
        }

        public float SnapDistance
        {
            get
            {
                return m_snapDistance;
            }
        }

        public float SnapTapFactor
        {
            get
            {
                return m_snapTapFactor;
            }
        }

        public GameObject[] PolutionPrefabs
        {
            get
            {
                return m_polutionPrefabs;
            }
        }

        public float PolutionPlantCellWidth
        {
            get
            {
                return m_polutionPlantCellWidth;
            }
        }

        public float PowerPlantNearbyDistance
        {
            get
            {
                return m_powerPlantNearbyDistance;
            }
        }

        public float PowerPlantBasePenalty
        {
            get
            {
                return m_powerPlantBasePenalty;
            }
        }

        public float PowerPlantsMaxPenalty
        {
            get
            {
                return m_powerPlantsMaxPenalty;
            }
        }

        public float TreeNearbyDistance
        {
            get
            {
                return m_treeNearbyDistance;
            }
        }

        public float TreeBaseBonus
        {
            get
            {
                return m_treeBaseBonus;
            }
        }

        public float TreesMaxBonus
        {
            get
            {
                return m_treesMaxBonus;
            }
        }

        public float TrainNearbyDistance
        {
            get
            {
                return m_trainNearbyDistance;
            }
        }

        public float TrainBaseBonus
        {
            get
            {
                return m_trainBaseBonus;
            }
        }

        public float TrainsMaxBonus
        {
            get
            {
                return m_trainsMaxBonus;
            }
        }

        public float HighwayNearbyDistance
        {
            get
            {
                return m_highwayNearbyDistance;
            }
        }

        public float HighwayBaseBonus
        {
            get
            {
                return m_highwayBaseBonus;
            }
        }

        public float HighwaysMaxBonus
        {
            get
            {
                return m_highwaysMaxBonus;
            }
        }

        public float PlaneTunnelsNearbyDistance
        {
            get
            {
                return m_planeTunnelNearbyDistance;
            }
        }

        public float PlaneTunnelBaseBonus
        {
            get
            {
                return m_planeTunnelBaseBonus;
            }
        }

        public float PlaneTunnelsMaxBonus
        {
            get
            {
                return m_planeTunnelsMaxBonus;
            }
        }

        public float MinHappinessFactor
        {
            get
            {
                return m_minHappinessFactor;
            }
        }

        public float MaxHappinessFactor
        {
            get
            {
                return m_maxHappinessFactor;
            }
        }

        public float ApprovalCheckTime
        {
            get
            {
                return m_approvalCheckTime;
            }
        }

        public float MaxRatingChangePerCheck
        {
            get
            {
                return m_maxRatingChangePerCheck;
            }
        }

        public float BaseApprovalRating
        {
            get
            {
                return m_baseApprovalRating;
            }
        }

        public float ActiveRiotApprovalPenalty
        {
            get
            {
                return m_activeRiotApprovalPenalty;
            }
        }

        public float ActiveRobberyApprovalPenalty
        {
            get
            {
                return m_activeRobberyApprovalPenalty;
            }
        }

        public float ActiveFireApprovalPenalty
        {
            get
            {
                return m_activeFireApprovalPenalty;
            }
        }

        public float UnsavedCitizenApprovalPenalty
        {
            get
            {
                return m_unsavedCitizenApprovalPenalty;
            }
        }

        public StoreConfig GetStoreConfig()
        {
            return m_storeConfig;
        }

        /// <summary>
        /// Marked Serializable so Unity stores it inline inside the GlobalConfig asset and shows it
        /// as a nested group in the Inspector.
        /// </summary>
        [Serializable]
        public class CameraConfig
        {
            public float m_disasterLookAtZoom = 7.0f;
        }

        /// <summary>
        /// Returns true for any values of the expiration fields and the static flag.
        /// </summary>
        public bool CheckExpirationDate()
        {
            return true;
        }

        /// <summary>
        /// Public, so any code holding the asset can change these values at runtime.
        /// </summary>
        [Header("minVersions")]
        public int GooglePlayLatestVersion = 111;
        public int GooglePlayMandatoryVersion = 108;
        public int iOSLatestVersion = 100;
        public int iOSMandatoryVersion = 100;

        /// <summary>
        /// Returns the Google Play field on every platform; the iOS fields are not read here.
        /// </summary>
        public int LatestVersion
        {
            get
            {
                return GooglePlayLatestVersion;
            }
        }

        /// <summary>
        /// Returns the Google Play value on every platform, as LatestVersion does.
        /// </summary>
        public int MandatoryVersion
        {
            get
            {
                return GooglePlayMandatoryVersion;
            }
        }

        public int GameOverInterstitialAdsPerVideo
        {
            get
            {
                return m_gameOverInterstitialAdsPerVideo;
            }
        }

        public int VideoAdInterval
        {
            get
            {
                return m_videoAdInterval;
            }
        }


    }
}
