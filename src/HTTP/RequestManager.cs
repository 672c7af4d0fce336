/*
 * Sends account changes to the server and merges back the server's copy, as JSON posted to
 * serverHost/request. A chain first sends every kid whose FlagUpdate is set; on an ok answer their
 * flags clear and the account is saved. For ChainAndFetch, and only when that send succeeded or
 * had nothing to send, it then fetches the server's kids and merges each into the account. The
 * callback runs last in every case. The first instance stays across scenes, and later copies
 * destroy themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class RequestManager : MonoBehaviour
{
	private static RequestManager instance;
	public static RequestManager Instance
	{
		get { return instance; }
	}

	[Serializable]
	public class ServerRequest
	{
		public int task;
		public string device;
		public List<Kid> kids = new List<Kid>();
	}

	[Serializable]
	public class ServerResponse
	{
		public string status;
		public List<Kid> kids;
	}

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else if (this != instance)
		{
			Destroy(gameObject);
		}
	}

	public void RequestChain(Action callback, RequestChainType type)
	{
		StartCoroutine(Chain(callback, type));
	}

	private IEnumerator Chain(Action callback, RequestChainType type)
	{
		AccountManager account = AccountManager.Instance;
		List<Kid> sent = new List<Kid>();
		foreach (Kid kid in account.Kids)
		{
			if (kid.FlagUpdate != KidFlagUpdate.STATE_NONE)
			{
				sent.Add(kid);
			}
		}

		// Starts true so that a chain with nothing to send still goes on to fetch.
		bool reached = true;
		if (sent.Count > 0)
		{
			WWW chain = Send(TypeTask.TASK_CHAIN, sent);
			yield return chain;
			reached = Answer(chain) != null;
			if (reached)
			{
				foreach (Kid kid in sent)
				{
					kid.FlagUpdate = KidFlagUpdate.STATE_NONE;
				}
				account.SaveUserData();
			}
		}

		if (reached && type == RequestChainType.ChainAndFetch)
		{
			// The fetch sends an empty kid list.
			WWW fetch = Send(TypeTask.TASK_FETCH, new List<Kid>());
			yield return fetch;
			ServerResponse answer = Answer(fetch);
			if (answer != null && answer.kids != null)
			{
				foreach (Kid serverKid in answer.kids)
				{
					UpdateKid(account.Kids, serverKid);
				}
				account.SaveUserData();
			}
		}

		if (callback != null)
		{
			callback();
		}
	}

	private WWW Send(TypeTask task, List<Kid> kids)
	{
		ServerRequest request = new ServerRequest();
		request.task = (int)task;
		request.device = SystemInfo.deviceUniqueIdentifier;
		request.kids = kids;
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Content-Type"] = "application/json";
		return new WWW(AppSettings.serverHost + "/request", Encoding.UTF8.GetBytes(JsonUtility.ToJson(request)), headers);
	}

	// Null when the server could not be reached or refused the task; kids then stay flagged for the next chain.
	private ServerResponse Answer(WWW www)
	{
		ServerResponse answer = null;
		if (www.error == null)
		{
			try
			{
				answer = JsonUtility.FromJson<ServerResponse>(www.text);
			}
			catch (Exception)
			{
			}
		}
		// A transport error, JSON that fails to parse, and any status other than ok all count as
		// not reached.
		if (answer == null || answer.status != "ok")
		{
			Debug.Log("RequestManager: server not reached (" + (www.error ?? www.text) + "); flagged kids stay flagged for the next chain");
			return null;
		}
		return answer;
	}

	// Unlocks only move forward; the last played levels come from the server unless this device has changes not sent yet.
	private static void UpdateKid(List<Kid> kids, Kid serverKid)
	{
		// A kid the device doesn't have is added as the server sent it, with its flag cleared.
		Kid kid = kids.Find(k => k.id == serverKid.id);
		if (kid == null)
		{
			serverKid.FlagUpdate = KidFlagUpdate.STATE_NONE;
			kids.Add(serverKid);
			return;
		}
		KidState local = kid.state;
		KidState remote = serverKid.state;
		if (remote == null)
		{
			return;
		}
		// Unlocks take the larger value: local 5 and remote 3 stay at 5, while local 2 and remote
		// 4 become 4.
		local.lastUnlockedTrackLevel = Mathf.Max(local.lastUnlockedTrackLevel, remote.lastUnlockedTrackLevel);
		local.lastUnlockedCompetitionLevel = Mathf.Max(local.lastUnlockedCompetitionLevel, remote.lastUnlockedCompetitionLevel);
		if (kid.FlagUpdate == KidFlagUpdate.STATE_NONE)
		{
			local.lastPlayedTrackLevel = remote.lastPlayedTrackLevel;
			local.lastPlayedCompetitionLevel = remote.lastPlayedCompetitionLevel;
		}
	}
}
