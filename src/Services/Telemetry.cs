/*
 * Sends game analytics to both Unity Analytics and the DeltaDNA SDK. Init must run first: it
 * starts DeltaDNA with OnlineServices.UserId and gives Unity Analytics the same id. Each public
 * method builds a small parameter dictionary and passes it to SendEvent, which posts it to both
 * services; priced purchases are also recorded as DeltaDNA transactions. Mission levels report
 * mission events keyed by LevelConfig's level UID, and other levels report game.* events with
 * milestone and height. SplashEvent reads vPorongon once, and FTUEProgress reuses it.
 */
using UnityEngine;
using UnityEngine.UI;
using Balancity.Services;
using DeltaDNA;
using System;
using Facebook.MiniJSON;
using System.Collections.Generic;
using UnityEngine.Analytics;

namespace Balancity.Services
{
    public class Telemetry
    {
        private const string environmentKey = "YOUR_DELTADNA_ENVIRONMENT_KEY";
        private const string collectURL = "https://collect-placeholder.deltadna.net/collect/api";
        private const string engageURL = "https://engage-placeholder.deltadna.net";

        static int vPorongon = 0;
        public static DDNA DnaInstance { get { return DDNA.Instance; } }
        public static void Init()
        {
            // ClientVersion is set before StartSDK so that events carry the application version
            // from the start.
            DDNA.Instance.ClientVersion = Application.version;
            DDNA.Instance.StartSDK(
                environmentKey,
                collectURL,
                engageURL,
                OnlineServices.UserId);
            DDNA.Instance.AndroidNotifications.RegisterForPushNotifications(false);

            Analytics.SetUserId(OnlineServices.UserId);
        }

        /// <summary>
        /// Records a coin spend as a DeltaDNA transaction, with the item as what is received and
        /// coinsAmount as the premium coins paid. Any exception is logged and does not reach the
        /// caller.
        /// </summary>
        private static void RecordPurchaseGameItem(string item_name, string item_type, int amount, int coinsAmount)
        {
            try
            {
                Transaction transaction = new Transaction(
                    "PurchaseGameItem",
                    "PURCHASE",
                    new Product().AddItem(item_name, item_type, amount),        // what you’re getting (>= 0)
                    new Product().AddVirtualCurrency("coins", "PREMIUM", coinsAmount)  // what you’re paying with (<= 0)
                );
                Debug.Log("RecordPurchaseGameItem event: " + item_name + "," + amount);
                DDNA.Instance.RecordEvent(transaction);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to send DeltaDNA analytics event: " + e.Message);
            }
        }


        /// <summary>
        /// Each service has its own try block, so a Unity Analytics failure still lets the DeltaDNA
        /// event go out.
        /// </summary>
        private static void SendEvent(string eventName, Dictionary<string, object> dict)
        {
            try
            {
                Analytics.CustomEvent(eventName, dict);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to send Unity analytics event: " + e.Message);
            }

            try
            {
                // Dots become underscores for DeltaDNA, so game.start is recorded there as
                // game_start, while Unity Analytics gets the name unchanged.
                var evt = new GameEvent(eventName.Replace('.','_'));

                foreach (var pair in dict)
                    evt.AddParam(pair.Key, pair.Value);

                DDNA.Instance.RecordEvent(evt);

            }
            catch (Exception e)
            {
                Debug.LogError("Failed to send DeltaDNA analytics event: " + e.Message);
            }
        }
			
		
	    
	    public static void StartLevel(string levelName)
	    {
            var dict = new Dictionary<string, object>();

            // Missions look up their challenge info by level UID to report the tutorial flag;
            // missionID and missionName both carry that same UID.
            if (MainLoop.Instance.IsMission)
            {
                var challengeInfo = ProgressionManager.Instance.GetGlobalConfig().MissionsConfiguration.GetChallengeInfo(LevelConfig.Instance.m_levelUID);
                dict.Add("isTutorial", challengeInfo.m_isTutorial);
                dict.Add("missionID", LevelConfig.Instance.m_levelUID);

                dict.Add("missionName", LevelConfig.Instance.m_levelUID);

                SendEvent("missionStarted", dict);
            }
            else
            {
                // Outside missions, the last loaded scene name is reported as missionName.
                dict.Add("missionName", Loading.Instance.GetLastLoadedSceneName());
                SendEvent("game.start", dict);    
            }
	    }

        public static void BuyPowerup(string powerupName, int amount, int coinsAmount)
        {
            var dict = new Dictionary<string, object>();
            dict.Add("powerupName", powerupName);
            SendEvent("game.buyPowerup", dict);

            // When coinsAmount is zero or less, only the game event is sent, with no transaction.
            if (coinsAmount > 0)
            {
                RecordPurchaseGameItem(powerupName, "powerup", amount, coinsAmount);
            }
        }
        public static void BuyScenario(string scenarioName, int coinsAmount)
        {
            var dict = new Dictionary<string, object>();
            dict.Add("scenarioName", scenarioName);
            SendEvent("game.buyScenario", dict);

            if (coinsAmount > 0)
            {
                RecordPurchaseGameItem(scenarioName, "scenario", 1, coinsAmount);
            }
        }
        public static void BuyMayorTip(string tipId, UnityEngine.Purchasing.Product product)
        {
            try {
                string currency_code = product.metadata.isoCurrencyCode;
                // ConvertCurrency turns the store's localized decimal price into the integer
                // amount the DeltaDNA transaction takes for that currency code.
                int price = Product<Product>.ConvertCurrency(currency_code, product.metadata.localizedPrice);
                var transaction = new Transaction("IAP - " + tipId, "PURCHASE",
                    new Product().AddItem(tipId, "mayortip", 1),        // what you’re getting
                    new Product().SetRealCurrency(currency_code, price)  // what you’re paying with
                );
                Debug.Log("transaction event: " + currency_code + "," + price);
                DDNA.Instance.RecordEvent(transaction);
            } catch (Exception e) {
                Debug.LogError("Failed to send DeltaDNA analytics event: " + e.Message);
            }

			            // This game event is sent even when the transaction above failed.
			            var dict = new Dictionary<string, object>();
            dict.Add("productID", tipId);
            SendEvent("game.buyMayorTip", dict);
        }
        public static void UnlockMilestone(string milestoneToken)
        {
            var dict = new Dictionary<string, object>();
            dict.Add("milestoneCode", milestoneToken);
            SendEvent("game.unlockMilestone", dict);
        }
        public static void BuyCoins(int amount, UnityEngine.Purchasing.Product product)
        {
            try {
                string currency_code = product.metadata.isoCurrencyCode;
                int price = Product<Product>.ConvertCurrency(currency_code, product.metadata.localizedPrice);
                // The transaction name includes the pack size, so 500 coins is recorded as IAP -
                // coins 500.
                var transaction = new Transaction("IAP - coins " + amount, "PURCHASE",
                    new Product().AddVirtualCurrency("coins", "PREMIUM", amount),        // what you’re getting
                    new Product().SetRealCurrency(currency_code, price)  // what you’re paying with
                );
                Debug.Log("transaction event: " + currency_code + "," + price);
                DDNA.Instance.RecordEvent(transaction);
            } catch (Exception e) {
                Debug.LogError("Failed to send DeltaDNA analytics event: " + e.Message);
            }

            var dict = new Dictionary<string, object>();
            dict.Add("itemAmount", amount);
            SendEvent("game.buyCoins", dict);
        }

	    public static void UsePowerup(string powerupName)
	    {
	        // This check, and the same one in the game-over, restart, exit, rewind and FTUE
	        // methods, logs an error and sends nothing when there is no MainLoop.
	        if (MainLoop.Instance == null)
	        {
	            Debug.LogError("can't log UsePowerup this event if not ingame");
	            return;
	        }

	        var dict = new Dictionary<string, object>();
	        dict.Add("powerupName", powerupName);
	        SendEvent("game.usePowerup", dict);
	    }

	    public static void GameOver()
	    {
	        if (MainLoop.Instance == null)
	        {
	            Debug.LogError("can't log GameOver event if not ingame");
	            return;
	        }
            var dict = new Dictionary<string, object>();
            if (MainLoop.Instance.IsMission)
            {
                var challengeInfo = ProgressionManager.Instance.GetGlobalConfig().MissionsConfiguration.GetChallengeInfo(LevelConfig.Instance.m_levelUID);
                dict.Add("isTutorial", challengeInfo.m_isTutorial);
                dict.Add("missionID", LevelConfig.Instance.m_levelUID);
                dict.Add("missionName", LevelConfig.Instance.m_levelUID);

                // terminationReason tells the mission endings apart: lost here, restart in
                // RestartGame and exit in ExitGame, where the last two share the missionAbandoned
                // event name.
                dict.Add("terminationReason", "lost");
                SendEvent("missionFailed", dict);
            }
            else
            {
                // Non-mission runs send the token of the highest milestone reached, together with
                // MaxHeight.
                dict.Add("milestoneCode", MainLoop.GetMilestoneToken(MainLoop.Instance.MaxMilestone));
                dict.Add("maxHeight", MainLoop.Instance.MaxHeight);
                SendEvent("game.gameOver", dict);
            }
	    }

	    public static void RestartGame()
	    {
	        if (MainLoop.Instance == null)
	        {
	            Debug.LogError("can't log RestartGame event if not ingame");
	            return;
	        }

            var dict = new Dictionary<string, object>();

            if (MainLoop.Instance.IsMission)
            {
                var challengeInfo = ProgressionManager.Instance.GetGlobalConfig().MissionsConfiguration.GetChallengeInfo(LevelConfig.Instance.m_levelUID);
                dict.Add("isTutorial", challengeInfo.m_isTutorial);
                dict.Add("missionID", LevelConfig.Instance.m_levelUID);
                dict.Add("missionName", LevelConfig.Instance.m_levelUID);

                dict.Add("terminationReason", "restart");
                SendEvent("missionAbandoned", dict);
            }
            else
            {
                dict.Add("milestoneCode", MainLoop.GetMilestoneToken(MainLoop.Instance.MaxMilestone));
                dict.Add("maxHeight", MainLoop.Instance.MaxHeight);
                SendEvent("game.restartGame", dict);
            }
        }
	    public static void ExitGame()
	    {
	        if (MainLoop.Instance == null)
	        {
	            Debug.LogError("can't log ExitGame event if not ingame");
	            return;
	        }
            var dict = new Dictionary<string, object>();

            if (MainLoop.Instance.IsMission)
            {
                var challengeInfo = ProgressionManager.Instance.GetGlobalConfig().MissionsConfiguration.GetChallengeInfo(LevelConfig.Instance.m_levelUID);
                dict.Add("isTutorial", challengeInfo.m_isTutorial);
                dict.Add("missionID", LevelConfig.Instance.m_levelUID);
                dict.Add("missionName", LevelConfig.Instance.m_levelUID);

                dict.Add("terminationReason", "exit");
                SendEvent("missionAbandoned", dict);
            }
            else
            {
                dict.Add("milestoneCode", MainLoop.GetMilestoneToken(MainLoop.Instance.MaxMilestone));
                dict.Add("maxHeight", MainLoop.Instance.MaxHeight);
                SendEvent("game.exitGame", dict);
            }
        }
	    public static void TallyRewind(int coinsAmount)
        {
            if (MainLoop.Instance == null)
            {
                Debug.LogError("can't log TallyRewind event if not ingame");
                return;
            }


            // Rewinds are recorded only as a coin transaction, with no game event, whatever the
            // value of coinsAmount.
            RecordPurchaseGameItem("Rewind", "tallyscreen", 1, coinsAmount);
        }
	    public static void TallyRewindVideo()
    	{
    	}
	    public static void UnlockScenarioVideo()
	    {
	    }

	    public static void FTUEProgress(string ftueKey)
	    {
	        if (MainLoop.Instance == null)
	        {
	            Debug.LogError("can't log FTUEProgress event if not ingame");
	            return;
	        }
	        var creditsCount = ProgressionManager.Instance.GetCreditsCount();
	        var dict = new Dictionary<string, object>();
	        dict.Add("ftueKey", ftueKey);
	        // Sends the value SplashEvent last stored, or 0 if SplashEvent has not run yet.
	        dict.Add("bundleVersion", vPorongon);
	        dict.Add("creditsCount", creditsCount);
            SendEvent("game.ftueProgress", dict);
	    }

	    public static void LevelCompleted(int coinsAmount)
	    {
            var dict = new Dictionary<string, object>();


            // Only missions report completion. The reward is nested as a Params object holding its
            // name and a coin Product.
            if (MainLoop.Instance.IsMission)
            {
                var challengeInfo = ProgressionManager.Instance.GetGlobalConfig().MissionsConfiguration.GetChallengeInfo(LevelConfig.Instance.m_levelUID);
                dict.Add("isTutorial", challengeInfo.m_isTutorial);
                dict.Add("missionID", LevelConfig.Instance.m_levelUID);
                dict.Add("missionName", LevelConfig.Instance.m_levelUID);

                var reward = new Params();
                reward.AddParam("rewardName", "missionfinishreward");

                var rewardProducts = new Product();
                rewardProducts.AddVirtualCurrency("coins", "PREMIUM", coinsAmount);

                reward.AddParam("rewardProducts", rewardProducts);
                dict.Add("reward", reward);

                SendEvent("missionCompleted", dict);
            }
	    }

        public static void SplashEvent()
        {
            // Kept in the static field so that later FTUEProgress events carry the same value.
            vPorongon = SplashPanel.ReadPorongon();
            var creditsCount = ProgressionManager.Instance.GetCreditsCount();
            bool firstTimeCalled = false;

            // AddFinishedLevel's return value is used as the first-time flag: firstTimeCalled is
            // true only when that call returns true for FTUE_SPLASH.
            if (ProgressionManager.Instance.AddFinishedLevel("FTUE_SPLASH"))
            {
                firstTimeCalled = true;
            }


	        var dict = new Dictionary<string, object>();
	        dict.Add("bundleVersion", vPorongon);
            dict.Add("creditsCount", creditsCount);
            dict.Add("firstTimeCalled", firstTimeCalled);
	        SendEvent("game.splash", dict);
        }
    }


}
