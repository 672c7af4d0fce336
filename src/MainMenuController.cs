using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour 
{
  	public GameObject internetErrorPopup;
	public GameObject buyPopup;
	public GameObject CompButtonBlock;
	public GameObject FullUnlockButton;
	public CheatButton cheatButton;
	public MenuEquation equationMenu;
		
	public Text priceText;
	public AudioClip menuTheme;
	public AudioClip buttonClick;
	public FullVersionIAP iapManager;

	private float timeSinceLastConnect;
	private const float TIME_BETWEEN_CONNECT_ATTEMPTS = 30f;

	// Use this for initialization
	private void Start () 
	{
		// Fetch newest account data the first time the user gets to the main menu
		AccountManager.Instance.forceUserUpdate = true;
        SoundManager.Instance.PlaySound(menuTheme);
        iapManager = FullVersionIAP.Instance;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Polled every frame because a purchase completes asynchronously. Nothing here shows the
		// buttons again once they are hidden.
		if (CompButtonBlock.activeSelf && AccountManager.Instance.InApp())
		{
			CompButtonBlock.SetActive(false);
		}

		if (FullUnlockButton.activeSelf && AccountManager.Instance.InApp())
		{
			FullUnlockButton.SetActive(false);
		}

		// Retries store setup only while the full version is locked and the store is unconnected.
		// At 60 fps that is about 1800 frames per attempt.
		if (!AccountManager.Instance.InApp() && !FullVersionIAP.Instance.IsConnected())
		{
			timeSinceLastConnect += Time.deltaTime;
			if (timeSinceLastConnect > TIME_BETWEEN_CONNECT_ATTEMPTS)
			{
				timeSinceLastConnect = 0;
				FullVersionIAP.Instance.Init();
			}
		}
		
	}
	

	public void ClassicButtonPressed()
	{
		SoundManager.Instance.PlaySound(buttonClick);
		// Holding the cheat button for over 5 seconds sets unlocks to 55 track and 20 competition
		// levels. The state is flagged and saved before the request chain syncs it.
		if (cheatButton.holdTime > 5f) //holding down while pressing deliberately to get access to unlocked levels
		{
			AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel = 55;
			AccountManager.Instance.CurrentKid.state.lastUnlockedCompetitionLevel = 20;
			AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
			AccountManager.Instance.SaveUserData();
			RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
		}

		SceneManager.LoadScene("TrackGame");
	}

	public void CompetitionButtonPressed()
	{
		SoundManager.Instance.PlaySound(buttonClick);
		if (AccountManager.Instance.InApp())
		{
			SceneManager.LoadScene("CompetitionGame");
		} else {
			ToggleBuyPopup(true);
		}
	}


	/// <summary>
	/// GetLocalisedPrice runs on close as well as open, and it needs the store initialized.
	/// </summary>
	public void ToggleBuyPopup (bool enabled) 
	{
		// Set the text BEFORE opening the popup to avoid the user having the old value if the network call is slow 
		priceText.text = FullVersionIAP.Instance.GetLocalisedPrice();

		buyPopup.SetActive(enabled);
	}

	public void BuyButtonPressed ()
	{
		SoundManager.Instance.PlaySound(buttonClick);
		// The equation gate appears only with a connected store; otherwise no purchase is
		// attempted.
		if (FullVersionIAP.Instance.IsConnected())
		{
			MenuEquation.StatusUpdateSuccess equationCompleteDelegate = new MenuEquation.StatusUpdateSuccess(BuyEquationPassed);
			equationMenu.Show(equationCompleteDelegate);
		} else {
			internetErrorPopup.SetActive(true);
		}
	}

	void BuyEquationPassed ()
	{
		// Call premium buy
		FullVersionIAP.Instance.BuyFullVersion(new FullVersionIAP.FailureCallBack(OpenInternetPopup));
	}

	void OpenInternetPopup ()
	{
		internetErrorPopup.SetActive(true);		
	}

}
