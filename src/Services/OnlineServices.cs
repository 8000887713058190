/*
 * Logs the game in to PlayFab with the Android device ID and builds Facebook linking, friend
 * leaderboards for per-scenario max height, and remote config ("live data") on top of that
 * session. The login callbacks in Init set the static session state and call StartLoadingLiveData.
 * That method either requests title data or falls back to a binary cache file under
 * persistentDataPath, and IsLoadingCloudData is polled both to learn when config has been applied
 * and to enforce the timeout. Public methods that talk to PlayFab check Connected first and return
 * false, or answer null through their callback, when there is no session. The nested
 * RequestImageMessage wraps a DeltaDNA engagement request and image resource fetch, and reports
 * each stage through abstract hooks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DeltaDNA;
using System.IO;

namespace Balancity.Services
{
internal class OnlineServices
{
    /// <summary>
    /// Holds the PlayFab id from the device login, and is overwritten with the Facebook player's id
    /// when OnLogInFacebook switches to that player.
    /// </summary>
    private static string m_userId;
    /// <summary>
    /// Set only in Init's success path and never reset in this class.
    /// </summary>
    private static bool sInitialized;
    /// <summary>
    /// Caches the android_id, so the JNI lookup runs again only while the stored value is null or
    /// empty.
    /// </summary>
    private static string m_deviceId;
    /// <summary>
    /// The same key is written by UpdateFacebookInfo and read by GetFacebookIdFromUserId, so both
    /// sides stay consistent only while they share this constant.
    /// </summary>
    private const string facebookIdKeyName = "FacebookId";

    public static bool Connected
    {
        get
        {
            // Both checks are needed: sInitialized stays true for the process, while the PlayFab
            // client can report that it is no longer logged in.
            return sInitialized && PlayFab.PlayFabClientAPI.IsClientLoggedIn();
        }
    }

    public static string UserId
    {
        get
        {
            // Before login this falls back to Unity's device identifier, not the android_id sent
            // to PlayFab, so the value can change once Connected becomes true.
            return Connected ? m_userId : SystemInfo.deviceUniqueIdentifier;
        }
    }

    /// <summary>
    /// initCallback gets true after a successful login and false after a failure, and may be null.
    /// Config loading starts on both paths: live title data on success, the cache only on failure.
    /// </summary>
    public static void Init(Action<bool> initCallback)
    {
        Action<PlayFab.ClientModels.LoginResult> onLoginSuccess = (result) =>
        {
            // Set before StartLoadingLiveData and FacebookConnection.Init run, so Connected can
            // already report true during those calls.
            sInitialized = true;
            m_userId = result.PlayFabId;
            Debug.Log("Connected to Playfab! userId = " + m_userId);

            // start loading live data
            StartLoadingLiveData(false);

            // init facebook instance
            FacebookConnection.Init();

            // call callback
            if (initCallback != null) initCallback(true);
        };

        // Without a session the method calls StartLoadingLiveData with justCache true, so no title
        // data request is made and only the cached config is applied.
        Action<PlayFab.PlayFabError> onLoginFail = (error) =>
        {
            Debug.LogError("Playfab login error: " + error.ErrorMessage);

            // start loading cached live data
            StartLoadingLiveData(true);

            // call callback
            if (initCallback != null) initCallback(false);
        };

        // CreateAccount true makes the first launch on a device register a new player for this ID
        // instead of failing the login.
        PlayFab.PlayFabClientAPI.LoginWithAndroidDeviceID(new PlayFab.ClientModels.LoginWithAndroidDeviceIDRequest()
        { 
            AndroidDeviceId = GetDeviceId(),
            CreateAccount = true
        }, onLoginSuccess, onLoginFail);
    }

    private static string GetDeviceId()
    {
        if (string.IsNullOrEmpty(m_deviceId))
        {
            // Reads Settings.Secure android_id through the current activity's ContentResolver,
            // using Unity's JNI wrappers, which need an Android player to run.
            AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
            AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
            m_deviceId = secure.CallStatic<string>("getString", contentResolver, "android_id");
        }
        return m_deviceId;
    }

    /// <summary>
    /// Returns true as soon as the link request is sent. Whether linking, the Facebook login or the
    /// device relink succeeds shows only in the log.
    /// </summary>
    public static bool OnLogInFacebook(string facebookAccessToken)
    {
        if (!Connected)
        {
            Debug.LogError("Can't call OnLogInFacebook if not connected!");
            return false;
        }

        Debug.Log("Link FB account to Playfab!");

        // try to link facebook account
        var linkReq = new PlayFab.ClientModels.LinkFacebookAccountRequest()
        {
            AccessToken = facebookAccessToken,
            ForceLink = false
        };
        // ForceLink false makes PlayFab answer AccountAlreadyLinked when the Facebook account
        // already belongs to another player, and the error handler below relies on that code.
        PlayFab.PlayFabClientAPI.LinkFacebookAccount(linkReq, (result) =>
        {
            Debug.Log("Linked FB account ok!");
        },
        (error) =>
        {
            // Any error other than AccountAlreadyLinked is logged. When the Facebook account
            // belongs to another player, that player is adopted by logging in with Facebook, and
            // this device is then force-linked to it.
            if (error.Error == PlayFab.PlayFabErrorCode.AccountAlreadyLinked)
            {
                // try to login with facebook id
                var loginFbReq = new PlayFab.ClientModels.LoginWithFacebookRequest()
                {
                    AccessToken = facebookAccessToken,
                    CreateAccount = false,
                };
                // CreateAccount false means this login succeeds only if a player already owns the
                // Facebook account.
                PlayFab.PlayFabClientAPI.LoginWithFacebook(loginFbReq, (loginRes) =>
                {
                    // From here UserId returns the Facebook player's id instead of the one from
                    // the device login.
                    m_userId = loginRes.PlayFabId;
                    Debug.Log("Logged in to Playfab with Facebook! userId = " + m_userId);

                    // try to link device id
                    Action<PlayFab.PlayFabError> onLinkDeviceIdError = (linkError) =>
                    {
                        Debug.LogError("Failed to link device ID!");
                    };
                    // ForceLink true moves this device ID from the device-created player to the
                    // Facebook player, so a later Init login with the same ID reaches the Facebook
                    // player.
                    var linkAndroidIdReq = new PlayFab.ClientModels.LinkAndroidDeviceIDRequest()
                    {
                        AndroidDeviceId = GetDeviceId(),
                        ForceLink = true
                    };
                    PlayFab.PlayFabClientAPI.LinkAndroidDeviceID(linkAndroidIdReq, (LinkAndroidIDResult) =>
                    {
                        Debug.Log("Linked androiddevice ID ok!");
                    }, 
                    onLinkDeviceIdError);
                },
                (loginErr) =>
                {
                    Debug.LogError("Failed to login to Playfab with Facebook!" + loginErr.ErrorMessage);
                });
            }
            else
            {
                Debug.LogError("Failed to link FB account!" + error.ErrorMessage);
            }
        });

        return true;
    }

    /// <summary>
    /// Sends two independent requests, the display name and public user data. It returns true once
    /// both are sent, and each failure is only logged.
    /// </summary>
    public static bool UpdateFacebookInfo(string displayName, string facebookUserId)
    {
        if (!Connected)
        {
            Debug.LogError("Can't call UpdateFacebookInfo if not connected!");
            return false;
        }

        // update userName
        var changeNameReq = new PlayFab.ClientModels.UpdateUserTitleDisplayNameRequest();
        changeNameReq.DisplayName = displayName;
        PlayFab.PlayFabClientAPI.UpdateUserTitleDisplayName(changeNameReq, (res) =>
        {
            Debug.Log("Updated title display name in PlayFab!");
        },
        (err) =>
        {
            Debug.LogError("Failed to update display name in PlayFab!" + err.ErrorMessage);
        }
        );

        // update facebook User ID
        var updateUserDataReq = new PlayFab.ClientModels.UpdateUserDataRequest();
        // Public permission lets other players read this record through GetPlayerCombinedInfo, and
        // GetFacebookIdFromUserId depends on that.
        updateUserDataReq.Permission = PlayFab.ClientModels.UserDataPermission.Public;

        Dictionary<string, string> facebookIdData = new Dictionary<string, string>();
        facebookIdData[facebookIdKeyName] = facebookUserId;
        updateUserDataReq.Data = facebookIdData;

        PlayFab.PlayFabClientAPI.UpdateUserData(updateUserDataReq, (res) =>
        {
            Debug.Log("Updated user data in PlayFab!");
        },
        (err) =>
        {
            Debug.LogError("Failed to update user data in PlayFab!" + err.ErrorMessage);
        }
        );

        return true;
    }

    public static bool OnLogOutFacebook(string facebookAccessToken)
    {
        if (!Connected)
        {
            Debug.LogError("Can't call OnLogOutFacebook if not connected!");
            return false;
        }

        var logoutReq = new PlayFab.ClientModels.UnlinkFacebookAccountRequest();
        PlayFab.PlayFabClientAPI.UnlinkFacebookAccount(logoutReq, (res) =>
        {
            Debug.Log("Unlinked Facebook account from Playfab!");
        },
        (err) =>
        {
            Debug.LogError("Failed to unlink Facebook account!" + err.ErrorMessage);
        }
        );

        return true;
    }

    /// <summary>
    /// Invokes the callback once per call. It runs synchronously with null when not connected or
    /// with a cached id, and otherwise asynchronously with the fetched id or null.
    /// </summary>
    public static void GetFacebookIdFromUserId(string userId, Action<string> facebookIdCallback)
    {
        if (!Connected)
        {
            Debug.LogError("Can't call GetFacebookIdFromUserId if not connected!");
            facebookIdCallback(null);
            return;
        }

        // The cache lives for the process and keeps only successful lookups, so a later change to
        // a user's FacebookId is not picked up.
        if (m_userIdToFacebookId == null)
        {
            m_userIdToFacebookId = new Dictionary<string, string>();
        }

        // check if we have cached value
        string facebookId;
        if (m_userIdToFacebookId.TryGetValue(userId, out facebookId))
        {
            facebookIdCallback(facebookId);
            return;
        }

        // cached value not found, ask from PlayFab
        const bool getUserData = true;
        var titleKeys = new List<string> { facebookIdKeyName };
        // GetUserData true is what returns the FacebookId record in InfoResultPayload.UserData,
        // which the success handler reads.
        var infoParams = new PlayFab.ClientModels.GetPlayerCombinedInfoRequestParams()
        {
            GetUserData = getUserData,
            TitleDataKeys = titleKeys,
        };
        var infoReq = new PlayFab.ClientModels.GetPlayerCombinedInfoRequest()
        {
            PlayFabId = userId,
            InfoRequestParameters = infoParams,
        };
        PlayFab.PlayFabClientAPI.GetPlayerCombinedInfo(infoReq, (res) =>
        {
            Debug.Log("Got facebook ID for playfab user");
            // A player who never stored a FacebookId answers null, uncached like a failure.
            PlayFab.ClientModels.UserDataRecord record;
            if (!res.InfoResultPayload.UserData.TryGetValue(facebookIdKeyName, out record))
            {
                facebookIdCallback(null);
                return;
            }
            facebookId = record.Value;
            // Caching by PlayFab id lets repeated lookups for the same friend skip the network
            // request.
            m_userIdToFacebookId[userId] = facebookId;
            facebookIdCallback(facebookId);
        },
        (err) =>
        {
            Debug.LogError("Failed to get facebook ID for playfab user!" + err.ErrorMessage);
            facebookIdCallback(null);
        });
    }

    /// <summary>
    /// The statistic is per scenario, for example ScenarioName "Desert" gives "DesertMaxHeight".
    /// PostStats and UpdateFriendHeights therefore see the same board only under the same scenario.
    /// </summary>
    private static string GetHeightStatName()
    {
        return MonoSingleton<LevelConfig>.Instance.ScenarioName + "MaxHeight";
    }

    public static void UpdateFriendHeights(Action<List<FriendScoreInfo>> getScoresCallback)
    {
        if (!Connected)
        {
            Debug.LogError("Can't call UpdateFriendHeights if not connected!");
            getScoresCallback(null);
            return;
        }

        // Requests up to five rows from the friend leaderboard around this player's position.
        const int NUM_RESULTS = 5;
        var req = new PlayFab.ClientModels.GetFriendLeaderboardAroundPlayerRequest()
        {
            MaxResultsCount = NUM_RESULTS,
            StatisticName = GetHeightStatName()
        };

        // Rows keep the leaderboard's order. A successful request can return an empty list, while
        // no session or a failed request gives null, so callers must handle both.
        PlayFab.PlayFabClientAPI.GetFriendLeaderboardAroundPlayer(req, (res) =>
        {
            var scores = new List<FriendScoreInfo>();

            foreach (var score in res.Leaderboard)
            {
                Debug.Log("Received playfab score: " + score.PlayFabId + " " + score.DisplayName + " " + score.StatValue);
                scores.Add(new FriendScoreInfo() {m_playerId = score.PlayFabId, m_playerScore = score.StatValue, m_playerName = score.DisplayName});
            }

            getScoresCallback(scores);
        },
        (err) =>
        {
            Debug.LogError("Failed to get player height stats from Playfab! " + err.ErrorMessage);
            getScoresCallback(null);
        }
        );
    }

    /// <summary>
    /// Lookup cache for GetFacebookIdFromUserId, created on first use.
    /// </summary>
    private static Dictionary<string, string> m_userIdToFacebookId;

    // posts stats of the player to playfab
    public static bool PostStats()
    {
        if (!Connected)
        {
            Debug.LogError("Can't call PostStats if not connected!");
            return false;
        }

        // Sends MainLoop's current MaxHeight under the scenario's statistic name. The method
        // returns true once the request is sent, not once it is stored.
        var heightStat = new PlayFab.ClientModels.StatisticUpdate();
        heightStat.Value = MonoSingleton<MainLoop>.Instance.MaxHeight;

        heightStat.StatisticName = GetHeightStatName();
        var statList = new List<PlayFab.ClientModels.StatisticUpdate>() { heightStat };
        var req = new PlayFab.ClientModels.UpdatePlayerStatisticsRequest();
        req.Statistics = statList;
        PlayFab.PlayFabClientAPI.UpdatePlayerStatistics(req, (res) =>
        {
            Debug.Log("updated player stats in PlayFab!");
        },
        (err) =>
        {
            Debug.LogError("Failed to update player stats in Playfab! " + err.ErrorMessage);
        }
        );

        return true;
    }

    /// <summary>
    /// Holds the last config read from the cache file. It stays null when no readable file exists,
    /// and the fallback loads then change nothing because LoadDataFromDictionary returns on null.
    /// </summary>
    static Dictionary<string, string> s_overrideDataDictionaryLocal;
    /// <summary>
    /// Appended directly to persistentDataPath, so the leading slash is needed to form the path.
    /// </summary>
    static string s_DataCacheFile = "/ldcopy.bin";

    #region Exporting/Importing live data

    /// <summary>
    /// Gathers the global, store and missions config into one dictionary through Object2Dictionary,
    /// each under its own prefix with the flag true. It then writes the dictionary as tab-separated
    /// key and value lines to dataexport.txt, replacing any earlier file.
    /// </summary>
    public static void CreateFullDictionary()
    {
        Dictionary<string, string> all_data = new Dictionary<string, string>();

        // add global
        GlobalConfig global_config = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig();
        JALVIRIATools.Object2Dictionary(global_config, "global", all_data, true);

        // add store
        StoreConfig store_config = global_config.GetStoreConfig();
        JALVIRIATools.Object2Dictionary(store_config, "store", all_data, true);

        // add missions
        MissionsConfig missions_config = global_config.MissionsConfiguration;
        JALVIRIATools.Object2Dictionary(missions_config, "missions", all_data, true);

        // output
        string path = Application.persistentDataPath + "/dataexport.txt";
        using (StreamWriter sw = new StreamWriter(path))
        {
            foreach (var kv in all_data)
            {
                string line = kv.Key + "\t" + kv.Value;
                sw.WriteLine(line);
                Debug.Log(">" + line);
            }
        }
    }

    /// <summary>
    /// Calls Object2Dictionary with flag false on the same three objects, with the same prefixes
    /// and order as CreateFullDictionary. A null d returns before touching any config.
    /// </summary>
    public static void LoadDataFromDictionary(Dictionary<string, string> d)
    {
        if (d == null) return;

        // load global
        GlobalConfig global_config = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig();
        JALVIRIATools.Object2Dictionary(global_config, "global", d, false);

        // load store
        StoreConfig store_config = global_config.GetStoreConfig();
        JALVIRIATools.Object2Dictionary(store_config, "store", d, false);

        // load missions
        MissionsConfig missions_config = global_config.MissionsConfiguration;
        JALVIRIATools.Object2Dictionary(missions_config, "missions", d, false);
    }
    #endregion

    /// <summary>
    /// The cache is read first in both modes so a fallback is always ready. With justCache true it
    /// is applied at once and the state becomes Ready. With false the state becomes WaitingForData
    /// and the title data callback chooses between live data and the cache.
    /// </summary>
    public static void StartLoadingLiveData(bool justCache)
    {
        // try load from local file
        string fileName = Application.persistentDataPath + s_DataCacheFile;

        using (MemoryStream memStream = new MemoryStream())
        {
            int error;
            var succResult = JALVIRIATools.ReadToMemoryStream(fileName, memStream, out error);
            // Any other result keeps the previous s_overrideDataDictionaryLocal, which is null on
            // a first run.
            if (succResult == JALVIRIATools.IOResultCode.Ok)
            {
                Debug.Log("Loaded Local Cloud Data Cache");

                s_overrideDataDictionaryLocal = ReadDataCache(memStream);
            }
        }


        if (!justCache)
        {
            // then get the live data
            s_liveDataStartLoadingTime = Time.unscaledTime;
            // IsLoadingCloudData compares this start time against _LIVE_DATA_TIMEOUT while the
            // state is WaitingForData.
            s_loadingCloudDataState = LoadingCloudDataState.WaitingForData;           

            var req = new PlayFab.ClientModels.GetTitleDataRequest();
            PlayFab.PlayFabClientAPI.GetTitleData(req, (result) => {

                bool useLiveData = true;

                // dont allow overriting if live data to old
                {          
                    string s;
                    if (result.Data.TryGetValue("minLiveDataVersion", out s))
                    {
                        int minLiveDataVersion;
                        // Example: a minLiveDataVersion of "2" with _LIVE_DATA_VERSION 1 rejects
                        // live data, and "1" accepts it. A non-numeric string parses to 0, which
                        // passes the check.
                        int.TryParse(s, out minLiveDataVersion);

                        if (_LIVE_DATA_VERSION < minLiveDataVersion)
                        {
                            Debug.Log("Dont use cloud data this exec version is under min supported live version. Live min version is:" + minLiveDataVersion + ". Exec version is:" + _LIVE_DATA_VERSION);
                            useLiveData = false;
                        }
                    }

                    // Rejects a response that arrives after IsLoadingCloudData has already timed
                    // out and applied the cache.
                    if (s_loadingCloudDataState != LoadingCloudDataState.WaitingForData)
                    {
                        Debug.Log("Dont use cloud data, already set or timeout");
                        useLiveData = false;
                    }
                }

                // apply data from title data
                Debug.Log("Got the following titleData:");
                foreach (var entry in result.Data)
                {
                    Debug.Log(entry.Key + ": " + entry.Value);
                }

                // Only accepted live data is written to the cache, replacing the previous file.
                if (useLiveData)
                {                    
                    LoadDataFromDictionary(result.Data);

                    // serialize to data cache
                    SaveLiveData(result.Data);
                }
                else
                {
                    // On the late-response path this applies the cache a second time, after the
                    // timeout has already applied it once.
                    LoadDataFromDictionary(s_overrideDataDictionaryLocal);
                }

                s_loadingCloudDataState = LoadingCloudDataState.Ready;

            }, (error) => {
                Debug.Log("Got error getting titleData:");
                Debug.Log(error.ErrorMessage);

                // A failed request falls back to the cache and still marks Ready, so polling
                // stops.
                LoadDataFromDictionary(s_overrideDataDictionaryLocal);
                s_loadingCloudDataState = LoadingCloudDataState.Ready;
            });
            
        }
        else
        {
            // only load cached data, dont try to contact playfab
            LoadDataFromDictionary(s_overrideDataDictionaryLocal);
            s_loadingCloudDataState = LoadingCloudDataState.Ready;
        }
    }

    /// <summary>
    /// The format is an Int32 count followed by that many pairs of length-prefixed strings, as
    /// SaveLiveData writes them. Reading starts at the stream's current position. Any read failure,
    /// such as a truncated file, returns null rather than a partial dictionary, and a repeated key
    /// keeps its last value.
    /// </summary>
    private static Dictionary<string, string> ReadDataCache(Stream stream)
    {
        try
        {
            BinaryReader reader = new BinaryReader(stream);
            int count = reader.ReadInt32();
            var d = new Dictionary<string, string>();
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                d[key] = reader.ReadString();
            }
            return d;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns true only while title data is pending and within the timeout. Example: loading
    /// starts at 3.0s with a 10s timeout, and a poll at 13.5s applies the cache, marks Ready and
    /// returns false.
    /// </summary>
    public static bool IsLoadingCloudData()
    {
        switch (s_loadingCloudDataState)
        {
            // NotSarted means StartLoadingLiveData has not run yet; the method logs an error and
            // reports that nothing is loading.
            case LoadingCloudDataState.NotSarted:
                Debug.LogError("Potential error in cloud data loading procedure");
                return false;

            case LoadingCloudDataState.Ready:
                return false;

            case LoadingCloudDataState.WaitingForData:

                // if timeout
                if (Time.unscaledTime - s_liveDataStartLoadingTime > _LIVE_DATA_TIMEOUT)
                {
                    LoadDataFromDictionary(s_overrideDataDictionaryLocal);
                    s_loadingCloudDataState = LoadingCloudDataState.Ready;
                    return false;
                }
                else
                {
                    return true;
                }
        }

        // Reached only for a value outside the three named states.
        return true;
    }

    /// <summary>
    /// A null dictionary writes nothing. Null values are stored as empty strings, because
    /// BinaryWriter.Write(string) throws on null.
    /// </summary>
    public static void SaveLiveData(Dictionary<string, string> d)
    {
        if (d != null)
        {
            Debug.Log("Saving Live Data Cache");

            using (var memStream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(memStream);
                writer.Write(d.Count);
                foreach (var kv in d)
                {
                    writer.Write(kv.Key);
                    writer.Write(kv.Value ?? string.Empty);
                }
                writer.Flush();

                string fileName = Application.persistentDataPath + s_DataCacheFile;

                // Called after Flush, so every buffered byte is already in memStream when it is
                // handed to WriteStreamToPorongedFile.
                JALVIRIATools.WriteStreamToPorongedFile(fileName, 1, memStream);
            }
        }
    }

    enum LoadingCloudDataState
    {
        NotSarted = 0,
        WaitingForData,
        Ready
    }

    /// <summary>
    /// Compared against the title data key minLiveDataVersion. _LIVE_DATA_TIMEOUT is in seconds of
    /// unscaled time.
    /// </summary>
    public static int _LIVE_DATA_VERSION = 1;
    public static float _LIVE_DATA_TIMEOUT = 10f;
    public static float s_liveDataStartLoadingTime = 0f;
    static LoadingCloudDataState s_loadingCloudDataState = LoadingCloudDataState.NotSarted;



    #region DeltaDNA

    /// <summary>
    /// Subclasses call RequestMessage, and OnGotResponse fetches image resources by default.
    /// OnReadyToShow fires once they arrive, after which ShowMessage may be called. Failures go to
    /// OnError and closing the image goes to OnDismiss. Timeouts are detected only when the caller
    /// polls HasTimedOut.
    /// </summary>
    public abstract class RequestImageMessage
    {
        private ImageMessage m_imageMessage;
        /// <summary>
        /// The default is replaced by the timeOut argument on each RequestMessage call.
        /// </summary>
        private float m_timeOut = 8.0f;
        private float m_startTime;

        protected RequestImageMessage() { }

        /// <summary>
        /// Measured from the last RequestMessage call. Each call that returns true also invokes
        /// OnError, and before any request m_startTime is 0.
        /// </summary>
        public bool HasTimedOut()
        {
            var currentTime = Time.unscaledTime;
            if (currentTime > m_startTime + m_timeOut)
            {
                OnError("TIME OUT!");
                return true;
            }
            return false;
        }

        public void RequestMessage(float timeOut, string keyName, Dictionary<string, object> parameters = null)
        {
            Debug.Log("Requesting image message:" + keyName);

            m_timeOut = timeOut;
            m_startTime = Time.unscaledTime;

            try
            {
                Engagement engagement = new Engagement(keyName);

                if (parameters != null)
                {
                    foreach (KeyValuePair<string, object> entry in parameters)
                    {
                        engagement.AddParam(entry.Key, entry.Value);
                    }
                }

                // bundleVersion is added to every engagement after the caller's parameters.
                int bundleVersion = SplashPanel.ReadPorongon();
                engagement.AddParam("bundleVersion", bundleVersion);

                Telemetry.DnaInstance.RequestEngagement(engagement, (response) =>
                    {
                        Debug.Log("Got response!");
                        OnGotResponse(response);
                    }, (exception) =>
                    {
                        OnError(exception.Message);
                        Debug.Log("Engage reported an error: " + exception.Message);
                    });

            }
            catch (Exception ex)
            {
                // Exceptions thrown while building or sending the request reach OnError just like
                // asynchronous failures.
                OnError(ex.Message);
                Debug.LogError("Failed to send DeltaDNA analytics event: " + ex.Message);
            }
        }

        protected void ShowMessage()
        {
            // Requires that RequestImageResources has already created the image message.
            m_imageMessage.Show();
        }

        public virtual void OnGotResponse(Engagement response)
        {
            RequestImageResources(response);
        }

        public void RequestImageResources(Engagement response)
        {
            // Create returns null when the response carries no usable image message, and that case
            // is reported through OnError.
            m_imageMessage = ImageMessage.Create(response);

            if (m_imageMessage != null)
            {
                // The handlers are attached before FetchResources starts the download.
                m_imageMessage.OnDidReceiveResources += () =>
                {
                    OnReadyToShow();
                };
                m_imageMessage.OnDismiss += (eventArgs) =>
                {
                    OnDismiss();
                };
                m_imageMessage.OnDidFailToReceiveResources += (s) =>
                {
                    OnError(s);
                };

                Debug.Log("Request to Fetch resources");
                m_imageMessage.FetchResources();
            }
            else
            {
                OnError("Could not create image message from response");
            }
        }

        public abstract void OnReadyToShow();
        public abstract void OnError(string message);
        public abstract void OnDismiss();
    }
    #endregion
}
}
