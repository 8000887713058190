/*
 * Exercises the game's links to outside services through its own classes. These are the store menu
 * and purchase receipts, game-over and rewarded ads, Play Games sign-in and achievement sync,
 * invites, and localised and dynamic texts. The tests also cover analytics events sent to both
 * Unity Analytics and DeltaDNA, PlayFab statistics and Facebook friends' heights. Helpers build UI
 * prefabs by hand and set private fields through SceneData.Set. Service answers are scripted
 * through classes such as PurchasingStandIn and PlayGamesStandIn, whose recorded calls and events
 * are compared with what the game sent, and each test checks the error log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Balancity.Host;
using Balancity.Services;
using DeltaDNA;
using DeltaDNAAds;
using GooglePlayGames;
using I2.Loc;
using PlayFab;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Balancity.Tests
{
    /// <summary>
    /// The services' jobs (group C): store, ads, telemetry, sign-in, Facebook and friends' heights,
    /// leaderboard post, invites and localisation, through the game's classes and the stand-ins.
    /// </summary>
    public class ServiceTests : EngineTest
    {
        /// <summary>
        /// Adds a Text component so the child can be handed to fields that expect a text object,
        /// and read back with TextOf.
        /// </summary>
        private static GameObject TextChild(GameObject parent, string name)
        {
            GameObject child = LevelScene.Child(parent, name);
            child.AddComponent<Text>();
            return child;
        }

        private static string TextOf(GameObject go)
        {
            return go.GetComponent<Text>().text;
        }

        /// <summary>
        /// Builds a MessageBox whose panel prefab has a single Message text and whose definition
        /// has the given term and no buttons. An opened box therefore shows only that term's text,
        /// which the store test reads as the panel's only Text.
        /// </summary>
        private static MessageBox MessageBoxChild(GameObject parent, string name, string messageTerm)
        {
            GameObject panelPrefab = EngineDriver.CreatePrefab(name + "Panel");
            MessageBoxPanel panel = panelPrefab.AddComponent<MessageBoxPanel>();
            SceneData.Set(panel, "m_messageText", TextChild(panelPrefab, "Message").GetComponent<Text>());
            MessageBox box = LevelScene.Child(parent, name).AddComponent<MessageBox>();
            SceneData.Set(box, "m_panelPrefab", panelPrefab);
            SceneData.Set(box, "m_buttons", new MessageBox.Definition { m_messageTerm = messageTerm, m_buttons = new MessageBox.Button[0] });
            return box;
        }

        /// <summary>
        /// Wires the StoreMenu fields the test relies on into the store panel prefab: the offer
        /// container, the working screen, the back button, and message boxes for success, failed
        /// purchase and failed start-up.
        /// </summary>
        private static void BuildStorePanel(GameObject prefab)
        {
            StoreMenu store = prefab.AddComponent<StoreMenu>();
            SceneData.Set(store, "m_offerCardsRef", LevelScene.Child(prefab, "Offers"));
            SceneData.Set(store, "m_workingScreen", LevelScene.Child(prefab, "Working"));
            SceneData.Set(store, "m_backButton", LevelScene.Child(prefab, "Back").AddComponent<Button>());
            SceneData.Set(store, "m_msgBoxPurchaseSucessfull", MessageBoxChild(prefab, "Thanks", "store_thanks"));
            SceneData.Set(store, "m_msgBoxPurchaseFailed", MessageBoxChild(prefab, "Failed", "store_failed"));
            SceneData.Set(store, "m_msgBoxInitFailed", MessageBoxChild(prefab, "InitFailed", "store_init_failed"));
        }

        /// <summary>
        /// Offer card with a hidden best-value badge, title and price texts, and two item slots; an
        /// offer with fewer items leaves the extra slot's count hidden.
        /// </summary>
        private static GameObject OfferCardPrefab()
        {
            GameObject prefab = EngineDriver.CreatePrefab("OfferCard");
            GameObject bestValue = LevelScene.Child(prefab, "BestValue");
            bestValue.SetActive(false);
            var card = prefab.AddComponent<StoreOfferCard>();
            card.m_bestValue = bestValue;
            card.m_offerTitle = TextChild(prefab, "Title");
            card.m_offerPrice = TextChild(prefab, "Price");
            card.m_itemReferences = Enumerable.Range(0, 2).Select(i => new StoreOfferCard.ItemRef
            {
                m_itemCount = TextChild(prefab, "Count" + i),
                m_itemLogo = LevelScene.Child(prefab, "Logo" + i)
            }).ToArray();
            return prefab;
        }

        private static StoreConfig.StoreOffer Offer(string productId, GameObject card, params StoreConfig.StoreOfferItem[] items)
        {
            return new StoreConfig.StoreOffer { m_productId = productId, m_cardPrefab = card, m_items = items };
        }

        /// <summary>
        /// powerup defaults to SlowDown, so coin and tip items need not name one.
        /// </summary>
        private static StoreConfig.StoreOfferItem Item(StoreConfig.EItemType type, int amount,
            Powerup.EPowerupType powerup = Powerup.EPowerupType.SlowDown)
        {
            return new StoreConfig.StoreOfferItem { m_type = type, m_amount = amount, m_powerupType = powerup };
        }

        [Fact]
        public void StoreListsItsOffersDeclinesUnpaidPurchasesAndCreditsOnlyGrantedReceiptsOfTheBoughtProduct()
        {
            GameObject card = OfferCardPrefab();
            StoreConfig.StoreOffer coins = Offer("coins_1500", card, Item(StoreConfig.EItemType.Coins, 1500),
                Item(StoreConfig.EItemType.Powerup, 2, Powerup.EPowerupType.Move));
            coins.m_showBestValue = true;
            StoreConfig.StoreOffer noAds = Offer("no_ads", card, Item(StoreConfig.EItemType.MayorTip, 1));
            StoreConfig.StoreOffer donation = Offer("donation", card, Item(StoreConfig.EItemType.Coins, 100));
            // The donation offer goes into the Donation category and is expected to get no card.
            donation.m_category = StoreConfig.EOfferCategory.Donation;
            LevelScene.Boot();
            StoreConfig config = ProgressionManager.Instance.GetGlobalConfig().GetStoreConfig();
            config.m_storeOffers = new[] { coins, noAds, donation };
            BuildStorePanel(config.m_storeMenuPanelPrefab);
            LocalizationStandIn.Terms["store_PaymentDeclined"] = "Payment declined";
            LocalizationStandIn.Terms["store_thanks"] = "Thank you!";
            ProgressionManager progression = ProgressionManager.Instance;
            var menus = new GameObject("Menus").AddComponent<MainMenuManager>();

            menus.OpenPanelPrefab(config.m_storeMenuPanelPrefab);
            EngineDriver.Frame();

            StoreMenu store = Assert.IsType<StoreMenu>(menus.CurrentPanel);
            StoreOfferCard[] cards = store.GetComponentsInChildren<StoreOfferCard>();
            // Only coins_1500 and no_ads get cards, in config order, and each title shows the
            // product id.
            Assert.Equal(new[] { "coins_1500", "no_ads" }, cards.Select(c => TextOf(c.m_offerTitle)));
            Assert.Equal("-", TextOf(cards[0].m_offerPrice));
            // Counts are comma-separated, so 1500 shows as 1,500. no_ads has one item, so its
            // second count stays inactive, and only the offer with m_showBestValue shows the
            // badge.
            Assert.Equal(new[] { "1,500", "2" }, cards[0].m_itemReferences.Select(r => TextOf(r.m_itemCount)));
            Assert.False(cards[1].m_itemReferences[1].m_itemCount.activeSelf);
            Assert.Equal(new[] { true, false }, cards.Select(c => c.m_bestValue.activeSelf));
            Assert.False(store.GetComponentsInChildren<Transform>(true).Single(t => t.name == "Working").gameObject.activeSelf);

            // Hooking the store's single Button to ClosePanel lets the test press back while the
            // purchase is pending. The unpaid purchase must still end with the declined message
            // and no credits.
            store.GetComponentsInChildren<Button>().Single().onClick.AddListener(store.ClosePanel); // the scene's back button
            cards[0].Purchase();
            store.OnBackButtonPressed(); // back while the purchase is processing
            EngineDriver.Frame();
            Assert.Equal("Payment declined", menus.CurrentPanel.GetComponentsInChildren<Text>().Single().text);
            Assert.Equal(0, progression.GetCreditsCount());
            Assert.Empty(Errors());

            // A receipt for no_ads arrives while coins_1500 was the product bought, so it is
            // rejected with a product ID mismatch and grants nothing.
            PurchasingStandIn.CompletePurchase("no_ads");
            EngineDriver.Frame();
            Assert.False(progression.HasNoAdsToken());
            Assert.Contains(Errors(), line => line.Contains("product ID mismatch"));

            // Once granted, the purchase adds every item of the offer (1500 credits and 2 Move
            // powerups) and opens the thanks box.
            PurchasingStandIn.GrantNextPurchase("coins_1500");
            cards[0].Purchase();
            EngineDriver.Frame();
            Assert.Equal(1500, progression.GetCreditsCount());
            Assert.Equal(2, progression.GetPowerupCount(Powerup.EPowerupType.Move));
            Assert.Equal("Thank you!", menus.CurrentPanel.GetComponentsInChildren<Text>().Single().text);

            PurchasingStandIn.GrantNextPurchase("no_ads");
            cards[1].Purchase();
            EngineDriver.Frame();
            Assert.True(progression.HasNoAdsToken());
            // One buy event is sent per granted item, in order: two from the coins offer and one
            // from no_ads, and none from the rejected receipt.
            Assert.Equal(new[] { "game.buyCoins", "game.buyPowerup", "game.buyMayorTip" }, AnalyticsStandIn.Events.Select(e => e.Name).Where(n => n.StartsWith("game.buy")));
            Assert.Equal(1500, AnalyticsStandIn.Events.Single(e => e.Name == "game.buyCoins").Data["itemAmount"]);
            // The only error is the product ID mismatch.
            Assert.Single(Errors());
        }

        [Fact]
        public void GameOverAdsFollowTheCadenceAndTheNoAdsTokenAndRewardedVideosStartTheirCoolDown()
        {
            LevelScene.Boot();
            ProgressionManager progression = ProgressionManager.Instance;
            // With 2 game-over ads per video, the counter goes 1, then 2, then wraps to 0 on the
            // third call, which shows a rewarded video instead of an interstitial.
            progression.GetGlobalConfig().m_gameOverInterstitialAdsPerVideo = 2;

            TallyScreenPanel.ShowGameOverAd();
            Assert.Equal(1, progression.GetGameOverAdsCounter());
            // Nothing is ready on the first call, so the call is counted but no ad opens.
            Assert.Equal(-1, LogIndex("AdOpened"));

            SmartAdsStandIn.InterstitialReady = true;
            TallyScreenPanel.ShowGameOverAd();
            Assert.Equal(2, progression.GetGameOverAdsCounter());
            Assert.False(SmartAdsStandIn.InterstitialReady);
            Assert.True(LogIndex("DeltaDNA_OnInterstitialAdClosed") >= 0);

            SmartAdsStandIn.InterstitialReady = true;
            SmartAdsStandIn.RewardedReady = true;
            TallyScreenPanel.ShowGameOverAd();
            Assert.Equal(0, progression.GetGameOverAdsCounter());
            Assert.False(SmartAdsStandIn.RewardedReady);
            // The third call uses the rewarded video and leaves the ready interstitial unused.
            Assert.True(SmartAdsStandIn.InterstitialReady);

            // With the token set by SetTokenMayorTips, the counter stays at 0 and the ready
            // interstitial is not shown.
            progression.SetTokenMayorTips();
            TallyScreenPanel.ShowGameOverAd();
            Assert.Equal(0, progression.GetGameOverAdsCounter());
            Assert.True(SmartAdsStandIn.InterstitialReady);
            Assert.Empty(Errors());

            Assert.True(progression.CanUseVideoAdAgain());
            SmartAdsStandIn.RewardedReady = true;
            // Stays null until the callback runs. The next assert expects Ads.Show to call back
            // before it returns.
            bool? rewarded = null;
            Ads.Show(Ads.AdType.RewardedVideo, "gameOverRewind", result => rewarded = result);
            Assert.True(rewarded);
            // Recording the timestamp starts the cool-down, so CanUseVideoAdAgain turns false at
            // once.
            progression.SaveUseVideoAdTimestamp();
            Assert.False(progression.CanUseVideoAdAgain());

            // The first show used up RewardedReady, so this one calls back false and logs that the
            // ad is not ready.
            Ads.Show(Ads.AdType.RewardedVideo, "gameOverRewind", result => rewarded = result);
            Assert.False(rewarded);
            Assert.Contains(Errors(), line => line.Contains("not ready yet"));
        }

        private static Achievement NewAchievement(string id, int steps)
        {
            Achievement achievement = EngineDriver.CreateAsset<Achievement>();
            achievement.m_stepsToGet = steps;
            return SceneData.Set(achievement, "m_googlePlayId", id);
        }

        [Fact]
        public void SignInSyncsAchievementsBothWaysAndARefusedSignInSyncsNothing()
        {
            // builder needs 10 steps and gets 4 locally. The server knows 2 steps of mayor and an
            // ach_retired id that the config does not list.
            Achievement builder = NewAchievement("ach_builder", 10);
            Achievement mayor = NewAchievement("ach_mayor", 3);
            LevelScene.Boot();
            ProgressionManager progression = ProgressionManager.Instance;
            SceneData.Set(progression.GetGlobalConfig(), "m_achievements", new[] { builder, mayor });
            progression.IncreaseAchievement(builder, 4);
            PlayGamesStandIn.AchievementSteps["ach_mayor"] = 2;
            PlayGamesStandIn.AchievementSteps["ach_retired"] = 1;

            // A refused sign-in calls back false, stays disconnected and pushes none of the local
            // steps.
            PlayGamesStandIn.RefuseSignIn = true;
            bool? signedIn = null;
            GameServices.SignIn(success => signedIn = success);
            Assert.False(signedIn);
            Assert.False(GameServices.Connected);
            Assert.False(PlayGamesStandIn.AchievementSteps.ContainsKey("ach_builder"));
            Assert.Contains(Errors(), line => line.Contains("Failed to login to social platform"));

            PlayGamesStandIn.RefuseSignIn = false;
            GameServices.SignIn(success => signedIn = success);
            Assert.True(signedIn);
            Assert.True(GameServices.Connected);
            // A successful sign-in pushes builder's 4 local steps and logs an error for the
            // unlisted ach_retired.
            Assert.Equal(4, PlayGamesStandIn.AchievementSteps["ach_builder"]);
            Assert.Contains(Errors(), line => line.Contains("not registered in local scriptable objects, id = ach_retired"));

            // mayor had no local steps, yet one more step unlocks it at 3, so the server's 2 steps
            // were taken in at sign-in.
            progression.IncreaseAchievement(mayor);
            Assert.True(progression.HasUnlockedAchievement(mayor));
            Assert.Equal(100.0, PlayGamesStandIn.AchievementProgress["ach_mayor"]);
            // The two errors are the refused login and ach_retired.
            Assert.Equal(2, Errors().Length);
        }

        [Fact]
        public async Task NoInviteArrivesAtBootAndASentInviteAnswersWithNoInvitation()
        {
            LevelScene.Boot();
            Assert.Single(EngineDriver.Log, line => line == "No Invite or Deep Link received on start up");

            // SendInvite runs as a task on the pair's exclusive scheduler. Completing the pair and
            // awaiting its Completion waits until that work is done before the log is read.
            var pair = new ConcurrentExclusiveSchedulerPair();
            await Task.Factory.StartNew(InviteFriends.SendInvite, CancellationToken.None, TaskCreationOptions.None, pair.ExclusiveScheduler);
            pair.Complete();
            await pair.Completion;

            Assert.True(LogIndex("Sending an invitation...") >= 0);
            // A sent invite ends with neither an invite code nor a cancellation in the log.
            Assert.Equal(-1, LogIndex("Invite code"));
            Assert.Equal(-1, LogIndex("Invitation canceled"));
            Assert.Empty(Errors());
        }

        [Fact]
        public void TextsAreSetFromTermsAndAMissingTermGivesAnEmptyText()
        {
            LocalizationStandIn.Terms["hud_height"] = "Height: [H]";
            LocalizationStandIn.Terms["store_title"] = "Coin store";
            var panel = new GameObject("Panel");
            GameObject title = TextChild(panel, "Title");
            Text height = TextChild(panel, "Height").GetComponent<Text>();
            height.gameObject.AddComponent<Localize>().Term = "hud_height";
            Text population = TextChild(panel, "Population").GetComponent<Text>();
            population.gameObject.AddComponent<Localize>().Term = "hud_population";

            // A null target is passed too and must not log an error.
            JALVIRIATools.UIChangeAndTranslateText(title, "store_title");
            JALVIRIATools.UIChangeAndTranslateText(null, "store_title");
            // CommaSeparated turns 1200 into 1,200, put in place of the [H] marker in the term's
            // text.
            var heightText = new DynamicText<int> { FormatType = DynamicTextFormat.CommaSeparated };
            heightText.InitializeWithGameObject(height, "[H]", 1200, null, 1.0f);
            Assert.Equal("Height: 1,200", height.text);
            // Update returns true when the value changes and false when it equals the current one.
            Assert.True(heightText.Update(25000));
            Assert.False(heightText.Update(25000));
            // hud_population has no term, so its text stays empty even after an update.
            var populationText = new DynamicText<int>();
            populationText.InitializeWithGameObject(population, "[P]", 7, null, 1.0f);
            populationText.Update(8);

            Assert.Equal("Coin store", TextOf(title));
            Assert.Equal("Height: 25,000", height.text);
            Assert.Equal("", population.text);
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Walks nested event parameters. An int step indexes a List&lt;object&gt;, and any other
        /// step is cast to string to look up a Dictionary&lt;string, object&gt;. For example,
        /// productsReceived, items, 0, item, itemName reads the name of the first received item.
        /// </summary>
        private static object Field(object plain, params object[] path)
        {
            foreach (object step in path)
            {
                plain = step is int index ? ((List<object>)plain)[index] : ((Dictionary<string, object>)plain)[(string)step];
            }
            return plain;
        }

        /// <summary>
        /// Waits up to 10 seconds until a level is playing and LevelConfig.Instance carries the
        /// requested name.
        /// </summary>
        private static void Play(string level)
        {
            Loading.Instance.LoadScene(level);
            Assert.True(EngineDriver.RunUntil(() => LevelScene.IsPlaying && LevelConfig.Instance.name == level, 10.0f));
        }

        [Fact]
        public void TheGamesEventsReachBothAnalyticsServicesWithTheirParameters()
        {
            LevelScene.Boot();
            // Unity Analytics is expected to use the PlayFab player id as its user id.
            Assert.Equal(PlayFabStandIn.PlayerId, AnalyticsStandIn.UserId);
            ProgressionManager.Instance.GetGlobalConfig().MissionsConfiguration.m_challenges =
                new[] { new MissionsConfig.ChallengeInfo { m_levelUID = "M01", m_isTutorial = false } };
            LevelScene.Register(LevelScene.FreeBuild);
            LevelScene.Register("M01", scene => scene.Config.m_isFreeBuildLevel = false);
            // Counting the events already recorded lets the boot's own events be skipped later.
            int unityEvents = AnalyticsStandIn.Events.Count;
            int dnaEvents = DeltaDNAStandIn.Events.Count;

            // Logged before any level is playing, so it is refused with an error and sends no
            // event.
            Telemetry.UsePowerup("Move");
            Telemetry.UnlockMilestone("FreeBuild_1");
            Telemetry.BuyPowerup("Heavy", 3, 450);
            Telemetry.BuyScenario("Island", 0);
            Play(LevelScene.FreeBuild);
            Telemetry.UsePowerup("Move");
            Telemetry.GameOver();
            Play("M01");
            Telemetry.LevelCompleted(250);

            Assert.Contains(Errors(), line => line.Contains("can't log UsePowerup this event if not ingame"));
            var unity = AnalyticsStandIn.Events.Skip(unityEvents).ToArray();
            // The same events reach both services, with dotted names for Unity and underscores for
            // DeltaDNA. The powerup purchase adds a DeltaDNA transaction event, so from index 2 on
            // DeltaDNA's list is one entry ahead.
            Assert.Equal(new[] { "game.unlockMilestone", "game.buyPowerup", "game.buyScenario", "game.start", "game.usePowerup",
                "game.gameOver", "missionStarted", "missionCompleted" }, unity.Select(e => e.Name));
            var dna = DeltaDNAStandIn.Events.Skip(dnaEvents).ToArray();
            Assert.Equal(new[] { "game_unlockMilestone", "game_buyPowerup", "transaction", "game_buyScenario", "game_start",
                "game_usePowerup", "game_gameOver", "missionStarted", "missionCompleted" }, dna.Select(e => e.Name));
            Assert.Equal("FreeBuild_1", dna[0].Parameters["milestoneCode"]);
            // dna[2] is the transaction: 3 Heavy received for 450 virtual currency spent.
            Assert.Equal("Heavy", Field(dna[2].Parameters, "productsReceived", "items", 0, "item", "itemName"));
            Assert.Equal(3, Field(dna[2].Parameters, "productsReceived", "items", 0, "item", "itemAmount"));
            Assert.Equal(450, Field(dna[2].Parameters, "productsSpent", "virtualCurrencies", 0, "virtualCurrency", "virtualCurrencyAmount"));
            Assert.Equal("Island", unity[2].Data["scenarioName"]);
            Assert.Equal(LevelScene.FreeBuild, unity[3].Data["missionName"]);
            // The game-over event of the free-build run carries milestone FreeBuild_0 and a max
            // height of 0.
            Assert.Equal("FreeBuild_0", dna[6].Parameters["milestoneCode"]);
            Assert.Equal(0, dna[6].Parameters["maxHeight"]);
            // missionStarted carries the challenge's level id and its m_isTutorial flag;
            // missionCompleted carries the 250 reward as virtual currency.
            Assert.Equal(new object[] { "M01", false }, new[] { dna[7].Parameters["missionID"], dna[7].Parameters["isTutorial"] });
            Assert.Equal(250, Field(dna[8].Parameters, "reward", "rewardProducts", "virtualCurrencies", 0, "virtualCurrency", "virtualCurrencyAmount"));
            Assert.Single(Errors());
        }

        [Fact]
        public void TheMaxHeightIsPostedAsTheScenariosHeightStatisticOnceConnected()
        {
            // Before any connection, PostStats returns false and logs an error.
            Assert.False(OnlineServices.PostStats());
            Assert.Contains(Errors(), line => line.Contains("Can't call PostStats if not connected!"));

            LevelScene.Start();
            LevelScene.PowerAndJobs();
            LevelScene.Build(BlockType.Residential, new Vector2(0.0f, 0.0f));
            // After LevelScene.PowerAndJobs and one residential block, MaxHeight must reach 10
            // within 10 seconds of running.
            Assert.True(EngineDriver.RunUntil(() => LevelScene.MainLoop.MaxHeight == 10, 10.0f));

            Assert.True(OnlineServices.PostStats());
            // The height lands in the player's FreeBuildMaxHeight statistic.
            Assert.Equal(10, PlayFabStandIn.Statistics[PlayFabStandIn.PlayerId]["FreeBuildMaxHeight"]);
            Assert.Single(Errors());
        }

        [Fact]
        public void FacebookLoginAnswersCancelledSoTheHeightsOfFriendsWithTheScenariosStatisticShowNoMarker()
        {
            bool? loggedIn = null;
            // Called before LevelScene.Start, login calls back false with a not-initialized error.
            FacebookConnection.Login(success => loggedIn = success);
            Assert.False(loggedIn);
            Assert.Contains(Errors(), line => line.Contains("Can't login if FB is not initialized!"));

            // Only Ann has the free-build statistic. Bob's IslandMaxHeight belongs to another
            // scenario and is expected to be ignored.
            PlayFabStandIn.AddFriend("F1", "Ann", "FreeBuildMaxHeight", 120);
            PlayFabStandIn.AddFriend("F2", "Bob", "IslandMaxHeight", 80);
            LevelScene.Start(scene =>
            {
                // The level gets a leaderboard and a FriendHeightManager with a marker template,
                // so markers would be created under its canvas.
                scene.Config.m_hasLeaderboard = true;
                GameObject marker = EngineDriver.CreatePrefab("FriendMarker");
                SceneData.Set(marker.AddComponent<FriendHeightMarker>(), "m_picture", marker.AddComponent<Image>());
                FriendHeightManager friends = LevelScene.Child(scene.Level, "FriendHeights").AddComponent<FriendHeightManager>();
                friends.m_canvas = friends.gameObject.AddComponent<Canvas>();
                friends.m_friendMarkerTemplate = marker;
            });
            loggedIn = null;
            FacebookConnection.Login(success => loggedIn = success);
            EngineDriver.Frame();

            // Login is cancelled, yet Ann's score is still received; without a connection no
            // marker is placed.
            Assert.False(loggedIn);
            Assert.False(FacebookConnection.IsConnected());
            Assert.True(LogIndex("Cancelled Login pop up confirmation") >= 0);
            Assert.True(LogIndex("Received playfab score: F1 Ann 120") >= 0);
            Assert.Equal(-1, LogIndex("Received playfab score: F2"));
            Assert.Empty(FriendHeightManager.Instance.m_canvas.GetComponentsInChildren<FriendHeightMarker>(true));
            // The single error comes from the first login attempt.
            Assert.Single(Errors());
        }
    }
}
