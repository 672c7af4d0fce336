using UnityEngine;

public enum Environments {
    STAGING = 0, 
    BETA = 1, 
    PROD = 2
}

namespace HTTP
{
    /// <summary>
    /// The possible HttpStates of a HTTPRequest.
    /// </summary>
    public enum RequestState
    {
        /// <summary>
        /// The request is waiting for processing. No request connection to any server.
        /// </summary>
        Waiting,

        /// <summary>
        /// Reading from the response stream.
        /// </summary>
        Reading,

        /// <summary>
        /// Processing the current request done(successfully or with an error).
        /// </summary>
        Done
    }
}

/// <summary>
/// Values skip 9 and 10; nothing here requires them to be contiguous.
/// </summary>
public enum TypeTask {
	TASK_ENTER = 1,
	TASK_FETCH = 2,
	TASK_PING = 3,
	TASK_SNEAKING = 4,
	TASK_LOGIN = 5,
    TASK_FB_LOGIN = 6,
	TASK_FORGOT_PASS = 7,
	TASK_LOGOUT = 8,
	TASK_EVENTS = 11,
	TASK_CHAIN = 12,
	TASK_SPOT = 13,
	TASK_CUSTOM = 14,
    TASK_SUPPORT = 15,
	TASK_CUTT_AR_SEND = 16,
    TASK_BDL_AR_SEND = 17
}

public enum RequestChainType {
    None, ChainOnly, ChainAndFetch, ChainAndLogOut, ChainAndNonLogged
}

public enum KidFlagUpdate { 
	STATE_NONE,
	STATE_CREATE,
	STATE_DELETE,
	STATE_UPDATE,
	STATE_UPDATE_WITH_AVATAR,
}

public enum KidFlagSend {
	STATE_NONE,
	STATE_SEND,
	STATE_RECEIVE
}
