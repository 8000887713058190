// Stand-in for the PlayFab SDK's client request and result models (PlayFab.ClientModels).
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public enum UserDataPermission
    {
        /// <summary>
        /// Only Public exists here, and it is numbered 0. The SDK also has Private, which comes
        /// before Public.
        /// </summary>
        Public
    }

    public class LoginWithAndroidDeviceIDRequest
    {
        public string AndroidDeviceId;
        public bool? CreateAccount;
    }

    public class LoginWithFacebookRequest
    {
        public string AccessToken;
        public bool? CreateAccount;
    }

    public class LoginResult
    {
        public string PlayFabId;

        /// <summary>
        /// Only code inside this assembly can construct these results. The SDK's result models have
        /// public default constructors.
        /// </summary>
        internal LoginResult() { }
    }

    public class LinkAndroidDeviceIDRequest
    {
        public string AndroidDeviceId;
        public bool? ForceLink;
    }

    public class LinkAndroidDeviceIDResult
    {
        internal LinkAndroidDeviceIDResult() { }
    }

    public class LinkFacebookAccountRequest
    {
        public string AccessToken;
        public bool? ForceLink;
    }

    public class LinkFacebookAccountResult
    {
        internal LinkFacebookAccountResult() { }
    }

    public class UnlinkFacebookAccountRequest
    {
    }

    public class UnlinkFacebookAccountResult
    {
        internal UnlinkFacebookAccountResult() { }
    }

    public class GetTitleDataRequest
    {
    }

    public class GetTitleDataResult
    {
        public Dictionary<string, string> Data;

        internal GetTitleDataResult() { }
    }

    public class GetPlayerCombinedInfoRequest
    {
        public string PlayFabId;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetUserData;
        public List<string> TitleDataKeys;
    }

    public class GetPlayerCombinedInfoResult
    {
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;

        internal GetPlayerCombinedInfoResult() { }
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public Dictionary<string, UserDataRecord> UserData;

        internal GetPlayerCombinedInfoResultPayload() { }
    }

    public class UserDataRecord
    {
        public string Value;

        internal UserDataRecord() { }
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult
    {
        internal UpdateUserDataResult() { }
    }

    public class UpdateUserTitleDisplayNameRequest
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult
    {
        internal UpdateUserTitleDisplayNameResult() { }
    }

    public class StatisticUpdate
    {
        public string StatisticName;
        public int Value;
    }

    public class UpdatePlayerStatisticsRequest
    {
        public List<StatisticUpdate> Statistics;
    }

    public class UpdatePlayerStatisticsResult
    {
        internal UpdatePlayerStatisticsResult() { }
    }

    public class GetFriendLeaderboardAroundPlayerRequest
    {
        public string StatisticName;
        public int? MaxResultsCount;
    }

    public class GetFriendLeaderboardAroundPlayerResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;

        internal GetFriendLeaderboardAroundPlayerResult() { }
    }

    public class PlayerLeaderboardEntry
    {
        public string PlayFabId;
        public string DisplayName;
        public int StatValue;

        internal PlayerLeaderboardEntry() { }
    }
}
