// Stand-in for the PlayFab client API (PlayFab.PlayFabClientAPI): answers at once from PlayFabStandIn, no network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        public static bool IsClientLoggedIn()
        {
            return PlayFabStandIn.PlayerId != null;
        }

        /// <summary>Succeeds for any non-empty device id unless offline; the player id is a stable hash of it.</summary>
        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null)
        {
            if (string.IsNullOrEmpty(request.AndroidDeviceId))
            {
                errorCallback?.Invoke(new PlayFabError("AndroidDeviceId is required"));
                return;
            }
            if (PlayFabStandIn.Offline)
            {
                errorCallback?.Invoke(new PlayFabError("Cannot reach the server"));
                return;
            }
            // CreateAccount is ignored, so every new device id makes an account. The player id is
            // the first 8 bytes of the SHA-256 hash of the device id, written as 16 uppercase hex
            // digits, so the same device id always gives the same id.
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(request.AndroidDeviceId));
            PlayFabStandIn.PlayerId = Convert.ToHexString(hash, 0, 8);
            resultCallback?.Invoke(new LoginResult { PlayFabId = PlayFabStandIn.PlayerId });
        }

        /// <summary>Always fails: no Facebook login happens here.</summary>
        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null)
        {
            errorCallback?.Invoke(new PlayFabError("Facebook login is not available"));
        }

        public static void LinkAndroidDeviceID(LinkAndroidDeviceIDRequest request, Action<LinkAndroidDeviceIDResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null)
        {
            // Succeeds whenever a player is logged in. ForceLink and the rest of the request are
            // never read and nothing is recorded, whereas the SDK refuses a link already held by
            // another account unless ForceLink is set.
            Answer(() => new LinkAndroidDeviceIDResult(), resultCallback, errorCallback);
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(() => new LinkFacebookAccountResult(), resultCallback, errorCallback);
        }

        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(() => new UnlinkFacebookAccountResult(), resultCallback, errorCallback);
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(() => new GetTitleDataResult { Data = new Dictionary<string, string>(PlayFabStandIn.TitleData) },
                resultCallback, errorCallback);
        }

        /// <summary>Answers the stored user data of the requested player (of this player when no id is given).</summary>
        public static void GetPlayerCombinedInfo(GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(() =>
            {
                var payload = new GetPlayerCombinedInfoResultPayload();
                // Only user data is answered. TitleDataKeys is ignored, where the SDK would also
                // return those title data entries.
                if (request.InfoRequestParameters != null && request.InfoRequestParameters.GetUserData)
                {
                    payload.UserData = new Dictionary<string, UserDataRecord>();
                    if (PlayFabStandIn.UserData.TryGetValue(request.PlayFabId ?? PlayFabStandIn.PlayerId, out var data))
                    {
                        foreach (var pair in data)
                        {
                            payload.UserData[pair.Key] = new UserDataRecord { Value = pair.Value };
                        }
                    }
                }
                return new GetPlayerCombinedInfoResult { InfoResultPayload = payload };
            }, resultCallback, errorCallback);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(() =>
            {
                if (!PlayFabStandIn.UserData.TryGetValue(PlayFabStandIn.PlayerId, out var data))
                {
                    data = new Dictionary<string, string>();
                    PlayFabStandIn.UserData[PlayFabStandIn.PlayerId] = data;
                }
                // Permission is ignored, and any player's data can be read back through
                // GetPlayerCombinedInfo. The SDK keeps data not marked Public from other players.
                foreach (var pair in request.Data)
                {
                    data[pair.Key] = pair.Value;
                }
                return new UpdateUserDataResult();
            }, resultCallback, errorCallback);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request,
            Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(() =>
            {
                // Any name is stored here, even null or empty. The SDK rejects names outside 3 to
                // 25 characters or ones already taken.
                PlayFabStandIn.DisplayNames[PlayFabStandIn.PlayerId] = request.DisplayName;
                return new UpdateUserTitleDisplayNameResult();
            }, resultCallback, errorCallback);
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(() =>
            {
                foreach (var update in request.Statistics)
                {
                    PlayFabStandIn.SetStatistic(PlayFabStandIn.PlayerId, update.StatisticName, update.Value);
                }
                return new UpdatePlayerStatisticsResult();
            }, resultCallback, errorCallback);
        }

        /// <summary>
        /// Ranks the player and the friends that have a stored value for the statistic, highest
        /// first, and answers at most MaxResultsCount of them centred on the player.
        /// </summary>
        public static void GetFriendLeaderboardAroundPlayer(GetFriendLeaderboardAroundPlayerRequest request,
            Action<GetFriendLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(() =>
            {
                var ranked = PlayFabStandIn.Friends.Append(PlayFabStandIn.PlayerId).Distinct()
                    .Where(id => PlayFabStandIn.Statistics.TryGetValue(id, out var stats) && stats.ContainsKey(request.StatisticName))
                    .Select(id => new PlayerLeaderboardEntry
                    {
                        PlayFabId = id,
                        DisplayName = PlayFabStandIn.DisplayNames.GetValueOrDefault(id),
                        StatValue = PlayFabStandIn.Statistics[id][request.StatisticName]
                    })
                    .OrderByDescending(entry => entry.StatValue)
                    .ToList();
                int count = Math.Min(request.MaxResultsCount ?? ranked.Count, ranked.Count);
                int playerIndex = Math.Max(0, ranked.FindIndex(entry => entry.PlayFabId == PlayFabStandIn.PlayerId));
                int start = Math.Clamp(playerIndex - count / 2, 0, ranked.Count - count);
                return new GetFriendLeaderboardAroundPlayerResult { Leaderboard = ranked.GetRange(start, count) };
            }, resultCallback, errorCallback);
        }

        /// <summary>Answers an error before login, otherwise makes the result and hands it over.</summary>
        private static void Answer<T>(Func<T> makeResult, Action<T> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (!IsClientLoggedIn())
            {
                errorCallback?.Invoke(new PlayFabError("Must be logged in to call this method"));
                return;
            }
            T result = makeResult();
            resultCallback?.Invoke(result);
        }
    }
}
