/*
 * Collects the store and economy settings set in the inspector as one asset. It holds the UI
 * prefabs, powerup prices, store offers with their product ids, credits and rewards. Two methods
 * turn this data into values. The booster unlock cost grows in a straight line with the current
 * level, and a challenge's coin prize is looked up by its level UID.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "StoreConfig", menuName = "BalancityData/StoreConfig")]
    public class StoreConfig : ScriptableObject
    {
        #region data-structures

        public enum EItemType
        {
            Coins,
            Powerup,
            MayorTip
        }

        public enum EOfferCategory
        {
            CoinsStore,
            Donation
        }

        [Serializable]
        public class ChallengesPrizes
        {
            public string m_levelUID;
            public int m_coinsToWin;
        }

        [Serializable]
        public class StorePowerup
        {
            public Powerup.EPowerupType m_type;
            public int m_coinsValue;
            public int m_amount;
            public string m_nameKey;
            public string m_descriptionKey;
            public Sprite m_sprite;
        }

        /// <summary>
        /// One item granted by a store offer; an offer can bundle several of these in m_items.
        /// </summary>
        [Serializable]
        public class StoreOfferItem
        {
            public EItemType m_type;
            public Sprite m_icon;
            public int m_amount;
            public Powerup.EPowerupType m_powerupType;
        }

        [Serializable]
        public class StoreOffer
        {
            public EOfferCategory m_category;
            public string m_nameKey;
            public Sprite m_sprite;
            public GameObject m_cardPrefab;
            public StoreOfferItem[] m_items;
            public string m_productId;
            public string m_productTitle;
            public string m_productDescription;
            public string m_productPriceString;
            public bool m_showBestValue;
        }

        #endregion

        [Header("UI prefabs")]
        public GameObject m_storeMenuPanelPrefab;
        public GameObject m_purchaseScenarioPanelPrefab;
        public GameObject m_majorTipsPanelPrefab;

        [Header("Powerups")]
        public StorePowerup[] m_powerups;

        [Header("End Game Rewind")]
        public int m_rewindCost;

        [Header("Booster Slots Cost Ecuation")]
        public int m_boosterBaseCost;

        [Header("Store Offers")]
        public StoreOffer[] m_storeOffers;

        [Header("Height Credits")]
        public int m_heightCreditsToWin;

        [Header("Start conditions")]
        public int m_startFreeCredits;

        [Header("Height Milestone Multipliers")]
        public int[] m_heightCreditsMultiplier;

        [Header("Challenges prizes")]
        public ChallengesPrizes[] m_challengesPrizes;

        [Header("Major tips")]
        public int m_showMayorTipsGameOverCount = 3;
        public int m_boosterLevelCostFactor1 = 1000;

        [Header("Scenarios")]
        public int m_defaultScenarioCoinsValue = 1100;

        [Header("Google Play")]
        public string m_googlePlayUpdateUrl = "market://details?id=com.example.balancityapp";

        /// <summary>
        /// With a base cost of 500 and the default factor of 1000, level 0 costs 500 and level 2
        /// costs 2500.
        /// </summary>
        public int GetUnlockBoosterCost(int currentlevel)
        {
            return m_boosterBaseCost + m_boosterLevelCostFactor1 * (currentlevel);
        }

        /// <summary>
        /// Returns the first entry whose UID matches, and 0 coins when the challenge has no prize
        /// entry.
        /// </summary>
        public int GetMainPrizeForChallenge(string levelUID)
        {
            foreach (var prize in m_challengesPrizes)
            {
                if (string.Equals(prize.m_levelUID, levelUID))
                {
                    return prize.m_coinsToWin;
                }
            }
            return 0;
        }
    }
}
