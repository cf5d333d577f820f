// Stand-in for PlayFab: the client request and result models the game fills and reads.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    /// <summary>
    /// Empty in this stub, unlike PlayFab, where this class holds the flags that choose which
    /// player data a login returns.
    /// </summary>
    public class GetPlayerCombinedInfoRequestParams
    {
    }

    public class LoginWithCustomIDRequest
    {
        public string TitleId;
        public string CustomId;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class EntityKey
    {
        public string Id;
        public string Type;
    }

    public class EntityTokenResponse
    {
        public EntityKey Entity;
    }

    public class LoginResult
    {
        public string PlayFabId;
        public string SessionTicket;
        public EntityTokenResponse EntityToken;
    }

    public class WriteTitleEventRequest
    {
        public Dictionary<string, object> Body;
        public string EventName;
    }

    public class WriteClientPlayerEventRequest
    {
        public Dictionary<string, object> Body;
        public string EventName;
    }

    public class WriteClientCharacterEventRequest
    {
        public Dictionary<string, object> Body;
        public string EventName;
    }

    public class WriteEventResponse
    {
        public string EventId;
    }
}
