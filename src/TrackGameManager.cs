/*
 * Runs one scene of a track puzzle game in which the player fills a column of arrow slots and then
 * starts a car that follows them, either alone (classic mode) or against an AI car (competition
 * mode). A level is loaded from a level button's label or from the static nextLevelID carried
 * across a scene reload. It is instantiated from Resources under "Levels/", and the slot column is
 * then built to fit it. Pressing start locks the inputs and starts the cars. A win saves progress
 * and, after a timed sequence, reloads the scene for the next level or for level select; a crash
 * costs a life and schedules either a reset or the defeat screen. Coroutines are started by name
 * so they can be stopped by name or by StopAllCoroutines, and purchase state decides which levels
 * and popups are offered.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class TrackGameManager : MonoBehaviour {
	/// <summary>
	/// Static cache behind Instance. After a scene reload the old component is destroyed, and
	/// Unity's overloaded == then treats it as null, so the getter searches the new scene again.
	/// </summary>
	private static TrackGameManager instance;

	/// <summary>
	/// Lazily found with FindObjectOfType on first use. If no manager exists in the scene, the
	/// result stays null and every access repeats the search.
	/// </summary>
	public static TrackGameManager Instance {
		get {
			if(instance == null)
				instance = FindObjectOfType<TrackGameManager>();
			return instance;
		}
	}

	#region ViewControllerVariables
	/// <summary>
	/// Level object in play, assigned only by the four Load methods. Most methods below dereference
	/// it, so they assume a level has already been loaded.
	/// </summary>
	public TrackGameLevel _currentLevel { get; private set; }

	/// <summary>
	/// Recorded once in Start. ZoomCamera divides it by the zoom factor, so a factor of 2 halves
	/// the visible height.
	/// </summary>
	private float defaultCameraSize;

	public Text livesLabel;
	public GameObject IAPButton;
	public GameObject IAPPopup;
	public Text IAPPrice;
	public Text BannerPrice;
	public MenuEquation equationMenu;
	public GameObject internetErrorPopup;


	public GameObject LeftArrowPrefab;
	public GameObject RightArrowPrefab;
	public GameObject UpArrowPrefab;
	public GameObject DownArrowPrefab;
	public GameObject KeyPrefab;

	public GameObject ArrowContainerPrefab;
	public ScrollRect ArrowContainerScrollRect;
	public GameObject ArrowContainersBox;
	public Sprite KeyArrowContainer;
	public GameObject ScrollUpButton;
	public GameObject ScrollDownButton;
	public GameObject EndGameButton;
	/// <summary>
	/// Slot objects rebuilt by InitArrowContainers, top to bottom. Index 0 is the key slot, and the
	/// tutorials target indices 0 and 1.
	/// </summary>
	public List<GameObject> _arrowContainers;
	
	/// <summary>
	/// Set back to 0 in ResetLevel; nothing in this class advances it.
	/// </summary>
	public int currentInputIndex;
	public TrackCarController _gamecar;
	public AICarController _aiCar;

	public GameObject levelSelectScreen;
	public GameObject LevelSelectBackground;
	public GameObject ArrowsHUD;
	public GameObject Player;
	public GameObject PlayerAI;
	public GameObject ScrollViewCanvas;
	public GameObject Lives;
	public Text levelLabel;
	public Button MenuButton;
	public Button ResetButton;

	public GameObject[] trafficLights;
	public GameObject[] trafficLightHalo;
	public GameObject trafficLightsContainer;
	public Sprite[] lightsOn;
	public AudioClip audioCountdownNote;
	public AudioClip audioStartRace;
	public AudioClip carsWinding;
	public AudioClip carRespawn;

	public GameObject VictoryObject;
	public AudioClip[] yaySounds;
	public AudioClip[] ohNoSounds;
	public AudioClip victorySound;
	public AudioClip defeatSound;

	/// <summary>
	/// Starts equal to the gap, and PositiveCrowdReaction needs strictly more than 2 seconds. The
	/// first cheer therefore plays only after some race time has accumulated.
	/// </summary>
	private float timeSinceLastYay = TIME_BETWEEN_YAYS;
	private const float TIME_BETWEEN_YAYS = 2f;

	public float UI_ELEMENTS_VELOCITY = 40f;

	public GameObject tutorialHand;
	public GameObject tutorialArrowButton;
	public GameObject tutorial2ArrowButton;
	public bool tutorialPlaying;
	/// <summary>
	/// These three IDs decide, in ShowVictoryScreen and EndGameButtonPressed, whether a win leads
	/// to level select instead of the next level.
	/// </summary>
	public int LAST_LEVEL_INDEX = 55;
	public int LAST_COMPETITION_INDEX = 20;
	public int LAST_TUTORIAL_LEVEL = 10;

	/// <summary>
	/// Competition levels get this fixed number of slots, while classic levels size the column from
	/// their own arrow counts.
	/// </summary>
	private int COMPETITION_CONTAINERS_QUANTITY = 15;

	public AudioClip clickSound;

	/// <summary>
	/// Vertical distance in UI units between slot centres, and the height each slot adds to the
	/// box.
	/// </summary>
	private float ARROWS_CONTAINERS_OFFSET = 200f;
	#endregion

	#region Variables
	/// <summary>
	/// Decremented by LoseLife and shown as "X" plus the count. At 0, StartButtonPressed ignores
	/// presses.
	/// </summary>
	public int totalLives = 3;
	public GameObject redTeleporterPrefab;
	public GameObject blueTeleporterPrefab;
	public GameObject greenTeleporterPrefab;
	public GameObject yellowTeleporterPrefab;
	public GameObject switchPrefab;
	public GameObject gateHorizPrefab;
	public GameObject gatevertPrefab;

	public GameObject switchGreenPrefab;
	public GameObject gateGreenHorizPrefab;
	public GameObject gateGreenvertPrefab;

	/// <summary>
	/// Chooses the competition prefabs, the AI car, the fixed slot count and which progress fields
	/// SaveProgress raises.
	/// </summary>
	public bool _competitionMode;

	public bool _raceStarted { get; private set; }
	public bool _playerWon { get; private set; }
	public bool _playerLost { get; private set; }
	#endregion

	#region Connection
	/// <summary>
	/// Advances only while the game is unpurchased and the store is not connected.
	/// </summary>
	private float timeSinceLastConnect;
	private const float TIME_BETWEEN_CONNECT_ATTEMPTS = 30; //we wait 30 seconds before trying to establish the connection again
	#endregion

	/// <summary>
	/// For unpurchased players outside competition mode, this shows the buy button. If the store is
	/// connected, it fills both price labels and opens the buy popup once levels past 10 are
	/// unlocked. It also clamps the recorded last played track level to 10. Start calls it after
	/// any level load.
	/// </summary>
	private void InitIAPUI() {
		if(!AccountManager.Instance.InApp() && !_competitionMode) {
			Debug.Log("DIDNT BUY GAME");
			IAPButton.SetActive(true);
			if(FullVersionIAP.Instance.IsConnected()) {
				if(AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel > 10)
					ToggleIAPPopup(true);
				IAPPrice.text = FullVersionIAP.Instance.GetLocalisedPrice();
				BannerPrice.text = FullVersionIAP.Instance.GetLocalisedPrice();
			}
			if(AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel > 10) {
				AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel = 10;
			}
		}
	}

	#region InitMethods
	/// <summary>
	/// If PlayNextLevel set nextLevelID before reloading the scene, level select is hidden and that
	/// level is loaded by ID in the scene's mode; otherwise level select stays visible.
	/// </summary>
	void Start () {
		defaultCameraSize = Camera.main.orthographicSize;
		ScrollViewCanvas.SetActive(false);

		// These should really be already initialized.
		_raceStarted = false;
		_playerWon = false;
		_playerLost = false;

		if(nextLevelID > 0) {
			levelSelectScreen.SetActive(false);
			if(_competitionMode) {
				LoadCompetitionLevel(nextLevelID);
			}
			else {
				LoadClassicLevel(nextLevelID);
			}
		}

		// Cleared so that a later reload by GoToLevelSelect or ShowDefeatScreen shows level select
		// instead of loading this level again.
		nextLevelID = 0;
		InitIAPUI();
	}

	/// <summary>
	/// A classic level gets one slot per available arrow plus one for the key. Example: 2 down, 1
	/// up, 3 left and 0 right give 7 slots, a box 1400 units tall, and slot centres at y = -100,
	/// -300 … -1300. Competition gives 15 slots and a 3000-unit box.
	/// </summary>
	void InitArrowContainers() {
		RectTransform arrowsContainer = ArrowContainersBox.GetComponent<RectTransform>();
		_arrowContainers = new List<GameObject>();
		int tempContainerQuantity;
		if(_competitionMode)
			tempContainerQuantity = COMPETITION_CONTAINERS_QUANTITY;
		else
			tempContainerQuantity = _currentLevel._availableDownArrows + _currentLevel._availableUpArrows + 
				_currentLevel._availableLeftArrows + _currentLevel._availableRightArrows + 1;
		
		arrowsContainer.sizeDelta = new Vector2(85, ARROWS_CONTAINERS_OFFSET * tempContainerQuantity);
		// Scrolls to the top so the key slot is visible first.
		ArrowContainerScrollRect.verticalNormalizedPosition = 1f;
		Vector2 locationVector = new Vector2(0,0);
		locationVector.y = -100;
		for(int i = 0; i < tempContainerQuantity; i++)
		{

			GameObject newArrowContainer;
			// Parented to the box so that the localPosition below is measured inside it.
			newArrowContainer = (GameObject)Instantiate(ArrowContainerPrefab, new Vector3(0, 0, 0), Quaternion.identity, arrowsContainer);
			newArrowContainer.transform.localPosition = new Vector3(0, locationVector.y - i * ARROWS_CONTAINERS_OFFSET, 0);
			// The first slot shows the key sprite, marking it as the key's place.
			if(i == 0) {
				newArrowContainer.GetComponent<Image>().sprite = KeyArrowContainer;
			}
			_arrowContainers.Add(newArrowContainer);
		}
	}

	/// <summary>
	/// The cheer timer runs only while racing. Store initialisation is retried every 30 seconds
	/// while the game is unpaid and disconnected.
	/// </summary>
	void Update () {
		if(_raceStarted)
			timeSinceLastYay += Time.deltaTime;

		if(AccountManager.Instance.InApp() == false && !FullVersionIAP.Instance.IsConnected()) {
			timeSinceLastConnect += Time.deltaTime;
			if(timeSinceLastConnect > TIME_BETWEEN_CONNECT_ATTEMPTS)
			{
				timeSinceLastConnect = 0;
				FullVersionIAP.Instance.Init();
			}
		}
	}
	#endregion

	#region ArrowMethods
	/// <summary>
	/// Picks the prefab from the pressed button's GameObject name; any other name returns without
	/// spawning. Each arrow branch takes one from the level's count, updates the button counter and
	/// disables the button once the count reaches 0. The key branch changes no count and disables
	/// its button at once, so only one key can be placed at a time. The live touch then moves from
	/// the button to the new arrow by finger id, so the same finger keeps dragging it.
	/// </summary>
	public void CreateAndDragArrow(GameObject arrowButton) {
		GameObject newArrow;
		switch(arrowButton.name) {
			case "LeftArrow":
				newArrow = Instantiate(LeftArrowPrefab, arrowButton.transform.position, arrowButton.transform.localRotation) as GameObject;
				_currentLevel._availableLeftArrows--;
				arrowButton.GetComponent<ArrowButton>().counterText.text = _currentLevel._availableLeftArrows.ToString();
				if(_currentLevel._availableLeftArrows <= 0)
				arrowButton.GetComponent<ArrowButton>().DisableArrow();
			break;
			case "RightArrow":
				newArrow = Instantiate(RightArrowPrefab, arrowButton.transform.position, arrowButton.transform.localRotation) as GameObject;
				_currentLevel._availableRightArrows--;
				arrowButton.GetComponent<ArrowButton>().counterText.text = _currentLevel._availableRightArrows.ToString();
				if(_currentLevel._availableRightArrows <= 0)
					arrowButton.GetComponent<ArrowButton>().DisableArrow();
			break;
			case "DownArrow":
				newArrow = Instantiate(DownArrowPrefab, arrowButton.transform.position, arrowButton.transform.localRotation) as GameObject;
				_currentLevel._availableDownArrows--;
				arrowButton.GetComponent<ArrowButton>().counterText.text = _currentLevel._availableDownArrows.ToString();
				if(_currentLevel._availableDownArrows <= 0)
					arrowButton.GetComponent<ArrowButton>().DisableArrow();
			break;
			case "UpArrow":
				newArrow = Instantiate(UpArrowPrefab, arrowButton.transform.position, arrowButton.transform.localRotation) as GameObject;
				_currentLevel._availableUpArrows--;
				arrowButton.GetComponent<ArrowButton>().counterText.text = _currentLevel._availableUpArrows.ToString();
				if(_currentLevel._availableUpArrows <= 0)
					arrowButton.GetComponent<ArrowButton>().DisableArrow();
			break;
			case "Key":
				newArrow = Instantiate(KeyPrefab, arrowButton.transform.position, arrowButton.transform.localRotation) as GameObject;
				arrowButton.GetComponent<ArrowButton>().counterText.text = "0";
				arrowButton.GetComponent<ArrowButton>().DisableArrow();
				break;
			default:
				return;
		}
		// The arrow is instantiated without a parent, so copying the button's world scale into
		// localScale gives it the button's on-screen size.
		newArrow.transform.localScale = arrowButton.transform.lossyScale;
		var arrow = newArrow.GetComponent<ArrowController>();
		arrow.Init(arrowButton.GetComponent<ArrowButton>());

		// The button drops the touch before the arrow claims the same finger id, so only the arrow
		// follows it.
		arrowButton.GetComponent<ArrowButton>().CancelTouch();
		arrow.NewTouch(arrowButton.GetComponent<ArrowButton>().FingerId);
	}
	#endregion

	#region ButtonMethods
	public void StartButtonPressed() {
		//resets the level if the player lost
		//with no lives left the start is ignored, so the pending ShowDefeatScreen is not cancelled
		if(tutorialPlaying || totalLives <= 0)
			return;

		// StopAllCoroutines also cancels a pending ResetLevel from LoseLife. The reset is then
		// restarted right away.
		if(_playerLost) {
			StopAllCoroutines();
			StartCoroutine("ResetLevel", 0.01f);
		}

		// If the start-button hint hand is showing, it is slid away.
		if(tutorialHand.activeSelf) {
			StartCoroutine("HideStartButtonTutorial");
		}

		SoundManager.Instance.PlaySound(clickSound);
		// Set before StartRace runs. This lets the cheer timer count and stops StartButtonTutorial
		// from repeating. If a reset was started just above, it runs after 0.01 seconds, well
		// before the car moves at 0.3 seconds.
		_raceStarted = true;
		StartCoroutine ("StartRace");
		// While racing, the reset button and slot scrolling are locked; EnableInputs unlocks them
		// after a crash.
		ResetButton.interactable = false;
		ArrowContainerScrollRect.verticalNormalizedPosition = 1f;
		ScrollUpButton.GetComponent<TrackScrollButton>().enabled = false;
		ScrollDownButton.GetComponent<TrackScrollButton>().enabled = false;
		ArrowContainerScrollRect.vertical = false;
	}

	/// <summary>
	/// Plays the start sound, then moves the player car 0.3 seconds later, and the AI car too in
	/// competition mode.
	/// </summary>
	IEnumerator StartRace() {
		SoundManager.Instance.PlaySound(audioStartRace);
		yield return Yielders.Get(0.3f);
		_gamecar.StartMoving();
		if(_competitionMode)
			_aiCar.StartMoving();
	}

	public void ScrollArrowContainersUp() {
		// Moves the box 3 world units along x over 0.7 seconds; the down button moves it 3 units
		// the other way.
		iTween.MoveTo(ArrowContainersBox, iTween.Hash("x", ArrowContainersBox.transform.position.x + 3f, "time", 0.7f));
	}

	public void ScrollArrowContainersDown() {
		iTween.MoveTo(ArrowContainersBox, iTween.Hash("x", ArrowContainersBox.transform.position.x - 3f, "time", 0.7f));
	}

	/// <summary>
	/// The collider is disabled at once so the car triggers nothing more while it stops 0.7 seconds
	/// later. Progress is saved before the victory sequence, so leaving early still keeps the
	/// unlock.
	/// </summary>
	public void EndGameVictory() {
		_playerWon = true;
		GoogleAnalyticsSingleton.Instance.LogEvent("Player Action", "Victory", string.Empty);
		Debug.Log("DING DING");
		SoundManager.Instance.PlaySoundWithDelay(victorySound, 0.8f);
		_gamecar.StartCoroutine("StopMoving", 0.7f);
		_gamecar.gameObject.GetComponent<BoxCollider2D>().enabled = false;
		SaveProgress();
		if(tutorialHand.activeInHierarchy)
			tutorialHand.SetActive(false);

		StartCoroutine("ShowVictoryScreen");
	}

	/// <summary>
	/// Timeline: the victory object appears at 1 second, the end button at 2 seconds, and the music
	/// stops at 6.5 seconds before the scene moves on. Level select follows the last competition
	/// level, the last classic level, or the tutorial limit for unpaid players; every other case
	/// plays the next level.
	/// </summary>
	IEnumerator ShowVictoryScreen() {
		yield return Yielders.Get (1f);
		VictoryObject.SetActive(true);
		yield return Yielders.Get (1f);
		EndGameButton.SetActive(true);
		yield return Yielders.Get (4.5f);
		_currentLevel.levelMusic.Stop();
		if(_competitionMode)
		{
			if(_currentLevel._levelID == LAST_COMPETITION_INDEX)
				GoToLevelSelect();
			else
				PlayNextLevel();
		}
		else {
			if(_currentLevel._levelID == LAST_LEVEL_INDEX || (_currentLevel._levelID == LAST_TUTORIAL_LEVEL && !AccountManager.Instance.InApp()))
				GoToLevelSelect();
			else
				PlayNextLevel();
		}
	}

	/// <summary>
	/// Started by name from LoseLife, so StopAllCoroutines can cancel it. The reload goes to level
	/// select because nextLevelID is 0 by then.
	/// </summary>
	public IEnumerator ShowDefeatScreen(float time) {
		yield return Yielders.Get(time);
		_currentLevel.levelMusic.Stop();
		GoogleAnalyticsSingleton.Instance.LogEvent("Player Action", "Lost all lives", string.Empty);
		GoToLevelSelect();
	}

	/// <summary>
	/// With 3 lives, the first crash shows X2, re-enables inputs at 1.5 seconds and resets the
	/// level at 5 seconds. The third crash shows X0, plays the defeat sound at 3 seconds and leaves
	/// for level select at 5 seconds. Pressing start during the 5-second wait resets at once
	/// through StartButtonPressed.
	/// </summary>
	public void LoseLife() {
		_playerLost = true;
		totalLives--;
		livesLabel.text = "X" + totalLives.ToString();
		Invoke("NegativeCrowdReaction", 0.5f);
		if(totalLives == 0) {
			SoundManager.Instance.PlaySoundWithDelay(defeatSound, 3f);
			StartCoroutine("ShowDefeatScreen", 5f);
		}
		else {
			Invoke("EnableInputs", 1.5f);
			StartCoroutine("ResetLevel", 5f);
		}
	}

	public void NegativeCrowdReaction() {
		// The integer Random.Range excludes its upper bound, so any index from 0 to Length-1 can
		// be picked; the array needs at least one clip.
		int randomIndex =  Random.Range(0, ohNoSounds.Length);
		AudioClip chosenSoundToPlay = ohNoSounds[randomIndex];
		SoundManager.Instance.PlaySound(chosenSoundToPlay);
	}

	/// <summary>
	/// Throttled cheer that plays only when more than 2 seconds of race time have passed since the
	/// last one. Resetting the timer to 0 starts the next wait.
	/// </summary>
	public void PositiveCrowdReaction() {
		if(timeSinceLastYay > TIME_BETWEEN_YAYS) {
			int randomIndex =  Random.Range(0, yaySounds.Length);
			AudioClip chosenSoundToPlay = yaySounds[randomIndex];
			SoundManager.Instance.PlaySound(chosenSoundToPlay);
			timeSinceLastYay = 0f;
		}
	}

	/// <summary>
	/// Undoes the locks from StartButtonPressed and clears _raceStarted. It also tints the first
	/// child image of every slot back to white.
	/// </summary>
	void EnableInputs() {
		_raceStarted = false;
		ResetButton.interactable = true;
		ArrowContainerScrollRect.vertical = true;
		ScrollUpButton.GetComponent<TrackScrollButton>().enabled = true;
		ScrollDownButton.GetComponent<TrackScrollButton>().enabled = true;
		foreach(GameObject arrowContainer in _arrowContainers)
		{
			arrowContainer.transform.GetChild(0).GetComponent<Image>().color = new Color(1f,1f,1f);
		}
	}

	/// <summary>
	/// Restores both cars to idle at their spawn points, clears their crossing count and last
	/// triggered tile, and resets gates and teleporters. Placed arrows stay in their slots so the
	/// player can edit the sequence.
	/// </summary>
	IEnumerator ResetLevel(float delay) {
		yield return Yielders.Get(delay);
		Debug.Log("Reset Level");
		_playerWon = false;
		_playerLost = false;
		_gamecar.GetComponent<Animator>().Play("CarIdle"); 
		_gamecar.GetComponent<BoxCollider2D>().enabled = true;
		_gamecar.Spawn();
		_gamecar.timesCrossingStart = 0;
		_gamecar.lastTriggeredTile = null;
		SoundManager.Instance.PlaySound(carRespawn);
		currentInputIndex = 0;
		_gamecar.gameObject.SetActive(true);
		_currentLevel.ResetGates();
		_currentLevel.ResetTeleporters();

		if(_competitionMode)
		{
			_aiCar.GetComponent<Animator>().Play("CarIdle"); 
			_aiCar.GetComponent<BoxCollider2D>().enabled = true;
			_aiCar.Spawn();
			_aiCar.gameObject.SetActive(true);
			_aiCar.timesCrossingStart = 0;
			_aiCar.lastTriggeredTile = null;
		}
	}
		

	/// <summary>
	/// Entry point for level buttons; the scene's mode decides which loader runs.
	/// </summary>
	public void LoadLevel(GameObject levelButton) {
		if(_competitionMode) {
			LoadCompetitionLevel(levelButton);
		}
		else {
			LoadClassicLevel(levelButton);
		}
	}

	/// <summary>
	/// The prefab name comes from the button's child Text, so a label of "7" loads
	/// "Levels/CompetitionLevel7". The AI car receives its direction list from the same level
	/// instance, and the level's ID is stored as the last played competition level.
	/// </summary>
	public void LoadCompetitionLevel(GameObject levelButton) {
		string tempLevelName = "CompetitionLevel" + levelButton.transform.GetComponentInChildren<Text>().text;
		GameObject tempLevel = Instantiate(Resources.Load("Levels/" + tempLevelName) as GameObject);
		_currentLevel = tempLevel.GetComponent<CompetitionGameLevel>();
		_currentLevel.Init();
		_gamecar.Spawn();
		_aiCar.Spawn(); 
		AccountManager.Instance.CurrentKid.state.lastPlayedCompetitionLevel = _currentLevel._levelID;
		
		ScrollViewCanvas.SetActive(true);
		InitArrowContainers();
		_aiCar.InitInputs(tempLevel.GetComponent<CompetitionGameLevel>().aiDirections);
		levelSelectScreen.SetActive(false);
		ArrowsHUD.SetActive(true);
		Player.SetActive(true);
		PlayerAI.SetActive(true);
		ArrowContainerScrollRect.verticalNormalizedPosition = 1f;
		Lives.SetActive(true);
		levelLabel.text = levelButton.transform.GetComponentInChildren<Text>().text;

		GoogleAnalyticsSingleton.Instance.LogScreen("CompetitionLevel " + _currentLevel._levelID.ToString());
	}

	/// <summary>
	/// Same steps as the button overload, used by Start after a reload. The level label shows the
	/// number itself.
	/// </summary>
	public void LoadCompetitionLevel(int levelID) {
		string tempLevelName = "CompetitionLevel" + levelID.ToString();
		GameObject tempLevel = Instantiate(Resources.Load("Levels/" + tempLevelName) as GameObject);
		_currentLevel = tempLevel.GetComponent<CompetitionGameLevel>();
		_currentLevel.Init();
		_gamecar.Spawn();
		_aiCar.Spawn(); 
		AccountManager.Instance.CurrentKid.state.lastPlayedCompetitionLevel = _currentLevel._levelID;

		ScrollViewCanvas.SetActive(true);
		InitArrowContainers();
		_aiCar.InitInputs(tempLevel.GetComponent<CompetitionGameLevel>().aiDirections);
		levelSelectScreen.SetActive(false);
		ArrowsHUD.SetActive(true);
		Player.SetActive(true);
		PlayerAI.SetActive(true);
		ArrowContainerScrollRect.verticalNormalizedPosition = 1f;
		Lives.SetActive(true);
		levelLabel.text = levelID.ToString();

		GoogleAnalyticsSingleton.Instance.LogScreen("CompetitionLevel " + _currentLevel._levelID.ToString());
	}

	/// <summary>
	/// The prefab name comes from the button's child Text, as in "TrackLevel" plus the label.
	/// _currentLevel is assigned before InitArrowContainers because the slot count is read from its
	/// arrow counts.
	/// </summary>
	public void LoadClassicLevel(GameObject levelButton) {
		string tempLevelName = "TrackLevel" + levelButton.transform.GetComponentInChildren<Text>().text;
		GameObject tempLevel = Instantiate(Resources.Load("Levels/" + tempLevelName) as GameObject);
		_currentLevel = tempLevel.GetComponent<TrackGameLevel>();
		_currentLevel.Init();
		_gamecar.Spawn();
		AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel = _currentLevel._levelID;
		
		ScrollViewCanvas.SetActive(true);
		InitArrowContainers();
		levelSelectScreen.SetActive(false);
		ArrowsHUD.SetActive(true);
		Player.SetActive(true);
		ArrowContainerScrollRect.verticalNormalizedPosition = 1f;
		Lives.SetActive(true);
		levelLabel.text = levelButton.transform.GetComponentInChildren<Text>().text;

		// The hand demos run only when level 1 or 2 is also the last unlocked level, that is,
		// while it has not been won yet.
		if(AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel == 1 && _currentLevel._levelID == 1) {
			StartCoroutine("FirstHandTutorial");
		}
		else if(AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel == 2 && _currentLevel._levelID == 2) {
			StartCoroutine("SecondHandTutorial");
		}
		GoogleAnalyticsSingleton.Instance.LogScreen("TrackLevel " + _currentLevel._levelID.ToString());

	}

	/// <summary>
	/// ID overload used by Start after PlayNextLevel's reload, with the same tutorial checks as the
	/// button version.
	/// </summary>
	public void LoadClassicLevel(int levelID) {
		string tempLevelName = "TrackLevel" + levelID;
		GameObject tempLevel = Instantiate(Resources.Load("Levels/" + tempLevelName) as GameObject);
		_currentLevel = tempLevel.GetComponent<TrackGameLevel>();
		_currentLevel.Init();
		_gamecar.Spawn();
		AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel = _currentLevel._levelID;
		
		ScrollViewCanvas.SetActive(true);
		InitArrowContainers();
		levelSelectScreen.SetActive(false);
		ArrowsHUD.SetActive(true);
		Player.SetActive(true);
		ArrowContainerScrollRect.verticalNormalizedPosition = 1f;
		Lives.SetActive(true);
		levelLabel.text = levelID.ToString();
		
		if(AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel == 1 && _currentLevel._levelID == 1) {
			StartCoroutine("FirstHandTutorial");
		}
		else if(AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel == 2 && _currentLevel._levelID == 2) {
			StartCoroutine("SecondHandTutorial");
		}
		GoogleAnalyticsSingleton.Instance.LogScreen("TrackLevel " + levelID.ToString());
		
	}

	/// <summary>
	/// Reloads the current scene by build index. Because nextLevelID is 0, Start leaves level
	/// select showing.
	/// </summary>
	public void GoToLevelSelect() {
		int tempIndex = SceneManager.GetActiveScene().buildIndex;
		SceneManager.LoadScene(tempIndex);
	}

	public void GoToMainMenu() {
		SceneManager.LoadScene("MainMenu");
	}

	/// <summary>
	/// Static so it survives the scene reload, unlike instance fields. Winning level 4 sets it to
	/// 5; Start then loads level 5 and sets it back to 0.
	/// </summary>
	private static int nextLevelID = 0;
	public void PlayNextLevel() {
		nextLevelID = _currentLevel._levelID + 1;
		int tempIndex = SceneManager.GetActiveScene().buildIndex;
		SceneManager.LoadScene(tempIndex);
	}

	/// <summary>
	/// Returns without action at LAST_LEVEL_INDEX, or at LAST_TUTORIAL_LEVEL for unpaid players,
	/// and the victory timer carries on. Otherwise it goes to level select after the last
	/// competition level, or plays the next level.
	/// </summary>
	public void EndGameButtonPressed() {
		if(_currentLevel._levelID == LAST_LEVEL_INDEX || (_currentLevel._levelID == LAST_TUTORIAL_LEVEL && !AccountManager.Instance.InApp()))
			return;

		if((_competitionMode && _currentLevel._levelID == LAST_COMPETITION_INDEX) || (!_competitionMode && _currentLevel._levelID == LAST_LEVEL_INDEX))
			GoToLevelSelect();
		else
			PlayNextLevel();
	}

	/// <summary>
	/// The unlocked level only rises. With 8 unlocked, winning level 3 keeps max(4, 8) = 8, while
	/// winning level 8 raises it to 9. It then flags a state update, calls SaveUserData and starts
	/// a ChainAndFetch request chain.
	/// </summary>
	void SaveProgress(){
		if(_competitionMode) {
			AccountManager.Instance.CurrentKid.state.lastUnlockedCompetitionLevel = Mathf.Max(_currentLevel._levelID + 1, AccountManager.Instance.CurrentKid.state.lastUnlockedCompetitionLevel);
		}
		else {
			AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel = Mathf.Max(_currentLevel._levelID+1, AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel);
		}
		
		AccountManager.Instance.forceUserUpdate = true;
		AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
		AccountManager.Instance.SaveUserData();
		RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
	}

	public void ZoomCamera(float zoomFactor) {
		// zoomFactor must be non-zero; larger factors shrink the orthographic size and zoom in.
		Camera.main.orthographicSize = defaultCameraSize / zoomFactor;
	}

	/// <summary>
	/// Empties each filled slot and sends its arrow back to its button. ReturnArrowToButton runs
	/// before associatedButton is cleared, and already-empty slots are left alone.
	/// </summary>
	public void ResetContainers() {
		SoundManager.Instance.PlaySound(clickSound);
		foreach(var arrowContainer in _arrowContainers) {
			if(arrowContainer.GetComponent<ArrowContainer>()._isEmpty == false)
			{
				arrowContainer.GetComponent<ArrowContainer>().arrowImage.sprite = null;
				arrowContainer.GetComponent<ArrowContainer>().arrowImage.enabled = false;
				arrowContainer.GetComponent<ArrowContainer>().ReturnArrowToButton();
				arrowContainer.GetComponent<ArrowContainer>().arrowDirection = Vector2.zero;
				arrowContainer.GetComponent<ArrowContainer>().arrowRotation = 0f;
				arrowContainer.GetComponent<ArrowContainer>().associatedButton = null;
				arrowContainer.GetComponent<ArrowContainer>()._isEmpty = true;
			}
		}
		ArrowContainerScrollRect.verticalNormalizedPosition = 0.999f; //little hack to force the scrollrect to drag from the top
	}

	/// <summary>
	/// With the store connected, the equation menu is shown and the purchase starts only if it is
	/// passed. Otherwise the connection error popup opens.
	/// </summary>
	public void BuyButtonPressed() {
		if(FullVersionIAP.Instance.IsConnected()) {
			equationMenu.Show(BuyEquationPassed);
		}
		else {
			internetErrorPopup.SetActive(true);
		}
	}

	void BuyEquationPassed() {
		// OpenInternetPopup is passed as the failure callback of the purchase.
		FullVersionIAP.Instance.BuyFullVersion(OpenInternetPopup);
		
	}
	
	void OpenInternetPopup() {
		internetErrorPopup.SetActive(true);
	}

	/// <summary>
	/// Shows or hides the buy popup only while connected, and logs the popup screen in both cases.
	/// When disconnected, even a hide request opens the error popup.
	/// </summary>
	public void ToggleIAPPopup(bool enabled) {
		if(FullVersionIAP.Instance.IsConnected()) {
			IAPPopup.SetActive(enabled);
			GoogleAnalyticsSingleton.Instance.LogScreen("Popup BuyGame");
		}
		else {
			internetErrorPopup.SetActive(true);
		}
	}

	#endregion

	#region TutorialMethods
	/// <summary>
	/// Scripted demo lasting about 7 seconds in total. A key is spawned on tutorialArrowButton,
	/// carried by the hand to slot 0 and brought back. tutorialPlaying blocks the start button
	/// until the button is re-enabled at the end.
	/// </summary>
	IEnumerator FirstHandTutorial() {
		tutorialPlaying = true;
		GameObject tutorialArrowContainer = _arrowContainers[0];
		yield return Yielders.Get(1f);
		tutorialHand.SetActive(true);
		tutorialHand.GetComponent<Animator>().Play("Idle");

		// Moves the hand next to the open left button.
		iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowButton.transform.position.x, "y", tutorialArrowButton.transform.position.y - 4f, "time", 1.5f));
		yield return Yielders.Get(1.5f);
		tutorialHand.GetComponent<Animator>().Play("Tap");
		yield return Yielders.Get(0.5f);

		//Instantiates the arrow on the button
		GameObject arrowObject = Instantiate(KeyPrefab, tutorialArrowButton.transform.position, tutorialArrowButton.transform.localRotation) as GameObject;
		tutorialArrowButton.GetComponent<ArrowButton>().DisableArrow();
		var arrow = arrowObject.GetComponent<ArrowController>();
		arrow.Init(tutorialArrowButton.GetComponent<ArrowButton>());
		arrowObject.transform.localScale = tutorialArrowButton.transform.lossyScale;
		// The controller is disabled so touches cannot move the demo piece while iTween drives it.
		arrow.enabled = false;
		yield return Yielders.Get(1f);
		//Moves the hand and the arrow to the container
		iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowContainer.transform.position.x, "y", tutorialArrowContainer.transform.position.y - 4f, "time", 1f));
		iTween.MoveTo(arrowObject, iTween.Hash("x", tutorialArrowContainer.transform.position.x, "y", tutorialArrowContainer.transform.position.y, "time", 1f));
		yield return Yielders.Get(1.5f);
		tutorialHand.GetComponent<Animator>().Play("Tap");
		yield return Yielders.Get(0.5f);
		//Returns the hand and the arrow
		iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowButton.transform.position.x -7f, "y", tutorialArrowButton.transform.position.y, "time", 1f));
		iTween.MoveTo(arrowObject, iTween.Hash("x", tutorialArrowButton.transform.position.x, "y", tutorialArrowButton.transform.position.y, "time", 1.5f));
		yield return Yielders.Get(0.5f);

		//Destroy arrow gameObject
		arrowObject.GetComponent<BoxCollider2D>().enabled = false;
		arrow.StartCoroutine("DestroyArrow", 0.5f);
		yield return Yielders.Get(0.5f);
		tutorialArrowButton.GetComponent<ArrowButton>().EnableArrow();
		tutorialPlaying = false;
	}

	/// <summary>
	/// A two-piece demo lasting about 10 seconds. The key goes from tutorialArrowButton towards
	/// slot 0, then an up arrow from tutorial2ArrowButton to slot 1. Both pieces return to their
	/// buttons, are destroyed, and both buttons are re-enabled.
	/// </summary>
	IEnumerator SecondHandTutorial() {
		tutorialPlaying = true;
		GameObject tutorialArrowContainer = _arrowContainers[0];
		yield return Yielders.Get(1f);
		tutorialHand.SetActive(true);
		tutorialHand.GetComponent<Animator>().Play("Idle");
		
		// Moves the hand next to the open left button.
		iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowButton.transform.position.x, "y", tutorialArrowButton.transform.position.y - 4f, "time", 1.5f));
		yield return Yielders.Get(1.5f);
		tutorialHand.GetComponent<Animator>().Play("Tap");
		yield return Yielders.Get(0.5f);
		
		//Instantiates the arrow on the button
		GameObject keyObject = Instantiate(KeyPrefab, tutorialArrowButton.transform.position, tutorialArrowButton.transform.localRotation) as GameObject;
		tutorialArrowButton.GetComponent<ArrowButton>().DisableArrow();
		var key = keyObject.GetComponent<ArrowController>();
		key.Init(tutorialArrowButton.GetComponent<ArrowButton>());
		keyObject.transform.localScale = tutorialArrowButton.transform.lossyScale;
		key.enabled = false;
		yield return Yielders.Get(1f);
		//Moves the hand and the arrow to the container
		iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowContainer.transform.position.x, "y", tutorialArrowContainer.transform.position.y - 4f, "time", 1f));
		iTween.MoveTo(keyObject, iTween.Hash("x", tutorialArrowContainer.transform.position.x, "y", tutorialArrowContainer.transform.position.y, "time", 1f));
		yield return Yielders.Get(0.5f);
		// Retargets the slot variable, so the second piece heads for slot 1.
		tutorialArrowContainer = _arrowContainers[1];
		iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorial2ArrowButton.transform.position.x, "y", tutorial2ArrowButton.transform.position.y - 4f, "time", 1.5f));
		yield return Yielders.Get(1.5f);
		tutorialHand.GetComponent<Animator>().Play("Tap");
		yield return Yielders.Get(0.5f);


		GameObject arrowObject = Instantiate(UpArrowPrefab, tutorial2ArrowButton.transform.position, tutorial2ArrowButton.transform.localRotation) as GameObject;
		tutorial2ArrowButton.GetComponent<ArrowButton>().DisableArrow();
		var arrow = arrowObject.GetComponent<ArrowController>();
		arrow.Init(tutorial2ArrowButton.GetComponent<ArrowButton>());
		arrowObject.transform.localScale = tutorial2ArrowButton.transform.lossyScale;
		arrow.enabled = false;
		yield return Yielders.Get(1f);
		//Moves the hand and the arrow to the container
		iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowContainer.transform.position.x, "y", tutorialArrowContainer.transform.position.y - 4f, "time", 1f));
		iTween.MoveTo(arrowObject, iTween.Hash("x", tutorialArrowContainer.transform.position.x, "y", tutorialArrowContainer.transform.position.y, "time", 1f));
		yield return Yielders.Get(1.5f);

		//Returns the hand and the arrow
		iTween.MoveTo(tutorialHand, iTween.Hash("x", tutorialArrowButton.transform.position.x -7f, "y", tutorialArrowButton.transform.position.y, "time", 1f));
		iTween.MoveTo(keyObject, iTween.Hash("x", tutorialArrowButton.transform.position.x, "y", tutorialArrowButton.transform.position.y, "time", 1.5f));
		iTween.MoveTo(arrowObject, iTween.Hash("x", tutorial2ArrowButton.transform.position.x, "y", tutorial2ArrowButton.transform.position.y, "time", 1.5f));
		yield return Yielders.Get(0.5f);

		//Destroy arrow gameObject
		arrowObject.GetComponent<BoxCollider2D>().enabled = false;
		arrow.StartCoroutine("DestroyArrow", 0.5f);
		keyObject.GetComponent<BoxCollider2D>().enabled = false;
		key.StartCoroutine("DestroyArrow", 0.5f);
		yield return Yielders.Get(0.5f);
		tutorialArrowButton.GetComponent<ArrowButton>().EnableArrow();
		tutorial2ArrowButton.GetComponent<ArrowButton>().EnableArrow();
		tutorialPlaying = false;
	}

	/// <summary>
	/// Hint loop that moves the hand under the car and taps, repeating about every 3.5 seconds
	/// until _raceStarted is set. It restarts itself by name so that HideStartButtonTutorial can
	/// stop it with StopCoroutine by the same name.
	/// </summary>
	IEnumerator StartButtonTutorial() {
		tutorialHand.GetComponent<Animator>().Play("Idle");
		yield return Yielders.Get(1f);
		iTween.MoveTo(tutorialHand, iTween.Hash("x", _gamecar.transform.position.x - 0.5f, "y", _gamecar.transform.position.y - 4f, "time", 1f));
		yield return Yielders.Get(1.5f);
		tutorialHand.GetComponent<Animator>().Play("Tap");
		yield return Yielders.Get(1f);
		if(_raceStarted == false)
			StartCoroutine("StartButtonTutorial");
	}

	/// <summary>
	/// Stops the loop first so it cannot move the hand again. The hand then slides 15 units left
	/// and is deactivated 1 second later.
	/// </summary>
	IEnumerator HideStartButtonTutorial() {
		StopCoroutine("StartButtonTutorial");
		iTween.MoveBy(tutorialHand, iTween.Hash("x", -15f, "time", 1.5f));
		yield return Yielders.Get(1f);
		tutorialHand.SetActive(false);
	}
	#endregion
}
