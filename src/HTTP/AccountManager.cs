/*
 * Keeps the device's account, a list of kids stored as one JSON string under UserData in
 * PlayerPrefs. The first instance to wake stays across scene loads and loads that data, while
 * later copies destroy themselves. Setting forceUserUpdate makes the next Update run a
 * send-and-fetch chain through RequestManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AccountManager : MonoBehaviour
{
	private const string USER_DATA_KEY = "UserData";

	private static AccountManager instance;
	public static AccountManager Instance
	{
		get { return instance; }
	}

	// Set to fetch the account from the server on the next Update.
	public bool forceUserUpdate;

	private UserData userData;
	private bool inApp;

	[Serializable]
	public class UserData
	{
		public List<Kid> kids = new List<Kid>();
	}

	public List<Kid> Kids
	{
		get { return userData.kids; }
	}

	// One kid per device.
	public Kid CurrentKid
	{
		get { return userData.kids[0]; }
	}

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			LoadUserData();
		}
		else if (this != instance)
		{
			Destroy(gameObject);
		}
	}

	private void Update()
	{
		if (forceUserUpdate)
		{
			forceUserUpdate = false;
			RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
		}
	}

	// Only FullVersionIAP sets this, from its own purchase check; it is never saved here.
	public bool InApp()
	{
		return inApp;
	}

	public void SetInApp(bool value)
	{
		inApp = value;
	}

	public void SaveUserData()
	{
		PlayerPrefs.SetString(USER_DATA_KEY, JsonUtility.ToJson(userData));
		PlayerPrefs.Save();
	}

	private void LoadUserData()
	{
		userData = null;
		if (PlayerPrefs.HasKey(USER_DATA_KEY))
		{
			userData = JsonUtility.FromJson<UserData>(PlayerPrefs.GetString(USER_DATA_KEY));
		}
		if (userData == null)
		{
			userData = new UserData();
		}
		if (userData.kids == null)
		{
			userData.kids = new List<Kid>();
		}
		// Loading always leaves at least one kid, so CurrentKid's index 0 exists even on a first
		// start or when a stored list is empty.
		if (userData.kids.Count == 0)
		{
			userData.kids.Add(new Kid());
		}
	}
}
