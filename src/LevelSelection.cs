/*
 * Builds the level-select grid from the current kid's saved progress. It sizes the scroll content
 * from the button count and marks each level button as locked, grayed or clickable. After a short
 * delay it parks the car under the last played level. A click counts only once, and only after
 * that delay, and then sends the car either straight along its row or off-screen and back. Child i
 * of this object is the button for level i+1, so level numbers are 1-based throughout.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelSelection : MonoBehaviour {

    public GameObject Roads;
    private GameObject targetRoad;

    public ScrollRect scrollview;
    public LevelSelectTrackCar car;
    public GameObject ButtonOnPrefab;
    public AudioClip clickSound;
    /// <summary>
    /// Recomputed in MakeScreenAdjustments at Start, so the inspector value is replaced.
    /// </summary>
    public float CONTENT_HEIGHT = 2150;
    public Sprite grayUnlockedLevelSprite;
    public Sprite grayLockedLevelSprite;
    public bool AllLevelsUnlockedCheat;

    /// <summary>
    /// Set on the first accepted click and never cleared in this class, so all later clicks are
    /// ignored.
    /// </summary>
    private bool levelSelected;
    /// <summary>
    /// Turns a 1-based level number into a 0-based row: level 7 is in row (7-1)/5 = 1.
    /// </summary>
    private int buttonsPerRow;
    /// <summary>
    /// Becomes true only at the end of SpawnCar, so clicks made before the car is parked are
    /// dropped.
    /// </summary>
    private bool initComplete;

	// Use this for initialization
	void Start () 
    {
        // Must run before SpawnCar, because ScrollToTargetButton needs buttonsPerRow and the row
        // count set here.
        MakeScreenAdjustments();
        InitLevelSelect();
        StartCoroutine("SpawnCar");
	}
	
	// Update is called once per frame
	void Update () 
    {

	}

    IEnumerator SpawnCar()
    {
        // Waits 0.01 s before placing the car; until this coroutine ends, initComplete keeps
        // clicks blocked.
        yield return Yielders.Get(0.01f);
        GameObject lastPlayedLevel;
        if(TrackGameManager.Instance._competitionMode)
        {
            // Saved level numbers are 1-based and child indices are 0-based, hence the -1; a
            // stored value of 0 would make GetChild fail.
            lastPlayedLevel = transform.GetChild(AccountManager.Instance.CurrentKid.state.lastPlayedCompetitionLevel-1).gameObject;
        }
        else // Level mode
        {
            lastPlayedLevel = transform.GetChild(AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel-1).gameObject;
        }
        // Parks the car 1 unit right of and 4 units below the button, the same spot both car
        // routes drive to.
        car.transform.position = new Vector3(lastPlayedLevel.transform.position.x + 1, lastPlayedLevel.transform.position.y - 4, lastPlayedLevel.transform.position.z);
        car.gameObject.SetActive(true);
        ScrollToTargetButton(lastPlayedLevel);

        // Init parkedLevel
        if (TrackGameManager.Instance._competitionMode)
        {
            // parkedLevel later decides whether the start sound plays and whether the car can take
            // the direct route.
            car.parkedLevel = AccountManager.Instance.CurrentKid.state.lastPlayedCompetitionLevel;
        }
        else
        {
            car.parkedLevel = AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel;
        }

        initComplete = true;
    }

    void InitLevelSelect()
    {
        // Highest level not shown gray is the larger of the unlocked and last played level, so a
        // level already played never turns gray.
        int lastUnlockedLevelIndex;
        int lastLevelIndex;
        if(TrackGameManager.Instance._competitionMode)
        {
            lastUnlockedLevelIndex = Mathf.Max(AccountManager.Instance.CurrentKid.state.lastUnlockedCompetitionLevel,AccountManager.Instance.CurrentKid.state.lastPlayedCompetitionLevel);
            lastLevelIndex = TrackGameManager.Instance.LAST_COMPETITION_INDEX;
        }
        else
        {
            lastUnlockedLevelIndex = Mathf.Max(AccountManager.Instance.CurrentKid.state.lastUnlockedTrackLevel,AccountManager.Instance.CurrentKid.state.lastPlayedTrackLevel);
            lastLevelIndex = TrackGameManager.Instance.LAST_LEVEL_INDEX;
        }

        bool levelIsLocked = false;
        for(int i = 0; i < lastLevelIndex; i++) // for all levels
        {
            // levelIsLocked is never reset, so once a level past the tutorial is reached without
            // InApp passing, every later level is locked too.
            if(i+1 > TrackGameManager.Instance.LAST_TUTORIAL_LEVEL && !AccountManager.Instance.InApp())
            {
                levelIsLocked = true;
            }

            GameObject button = transform.GetChild(i).gameObject;

            if(levelIsLocked) // Locked levels
            {
                button.transform.GetComponentInChildren<Text>().gameObject.SetActive(false);
                button.transform.FindGrandChild("Padlock").gameObject.SetActive(true);
                // Locked buttons keep their padlock and never get a click trigger, even with the
                // cheat; only their sprite and padlock position depend on progress.
                if(i+1 > lastUnlockedLevelIndex)
                {
                    if(!AllLevelsUnlockedCheat)
                    {
                        button.transform.GetComponentInChildren<Image>().sprite = grayLockedLevelSprite;

                        // Adjust padlock sprite
                        button.transform.FindGrandChild("Padlock").localPosition = new Vector2(0,10);
                    }
                }
            }
            else // unlocked levels
            {
                // Only unlocked buttons get their number written, and LevelButtonPressed and
                // ScrollToTargetButton parse it back with int.Parse.
                button.GetComponentInChildren<Text>().text = (i + 1).ToString();
                // Make all unlocked levels gray
                if(i+1 > lastUnlockedLevelIndex)
                {
                    // With lastUnlockedLevelIndex 3, level 5 turns gray, unless the cheat is on,
                    // in which case it keeps its sprite and becomes clickable.
                    if(!AllLevelsUnlockedCheat)
                    {
                        button.transform.GetComponentInChildren<Image>().sprite = grayUnlockedLevelSprite;
                    }
                    else
                    {
                        button.AddComponent<EventTrigger>();
                        EventTrigger.Entry entry = new EventTrigger.Entry();
                        entry.eventID = EventTriggerType.PointerClick;
                        entry.callback.AddListener((eventData) => { LevelButtonPressed(button); });
                        button.GetComponent<EventTrigger>().triggers.Add(entry);
                    }
                }
                else
                {
                    // The listener captures this iteration's button, so each click passes its own
                    // button to LevelButtonPressed.
                    button.AddComponent<EventTrigger>();
                    EventTrigger.Entry entry = new EventTrigger.Entry();
                    entry.eventID = EventTriggerType.PointerClick;
                    entry.callback.AddListener((eventData) => { LevelButtonPressed(button); });
                    button.GetComponent<EventTrigger>().triggers.Add(entry);
                }
            }

            // Only levels before the last unlocked one have coupes on them
            if(i+1 < lastUnlockedLevelIndex)
            {
                // With lastUnlockedLevelIndex 4, the coupe shows on levels 1 to 3 but not on level
                // 4.
                button.transform.FindGrandChild("Coupe").gameObject.SetActive(true);
            }
            else
            {
                button.transform.FindGrandChild("Coupe").gameObject.SetActive(false);
            }
        }
    }

    void MakeScreenAdjustments()
    {
        buttonsPerRow = 5;
        // Stores the rounded-up row count for five buttons per row: 23 children give (23-1)/5+1 =
        // 5 rows.
        GetComponent<GridLayoutGroup>().constraintCount = (transform.GetChildren().Length-1)/buttonsPerRow+1;

        // 500 units per row plus 150, so 5 rows give 2650.
        CONTENT_HEIGHT = 500*GetComponent<GridLayoutGroup>().constraintCount+150;

        // Applies the height to the parent's RectTransform and keeps its current width.
        transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(transform.parent.GetComponent<RectTransform>().sizeDelta.x,CONTENT_HEIGHT);
    }

    public void LevelButtonPressed(GameObject levelButton)
    {
       
        if(levelSelected || !initComplete) return; // only pick once
        levelSelected = true;

        SoundManager.Instance.PlaySound(clickSound);
            // Inits selected level
        int levelIndex = int.Parse(levelButton.GetComponentInChildren<Text>().text);
        ScrollToTargetButton(levelButton);
        // Spawns the "on" version of that button
        GameObject levelButtonOn = Instantiate(ButtonOnPrefab,levelButton.transform.FindChild("BtnSelectLevelOff").position,Quaternion.identity,levelButton.transform) as GameObject;
        // The on-button was parented to the pressed button at the BtnSelectLevelOff position; here
        // it takes the same level number.
        levelButtonOn.GetComponentInChildren<Text>().text = levelButton.transform.GetComponentInChildren<Text>().text;
        // Shows the coupe on the new button only if the off button's coupe is active.
        levelButtonOn.transform.FindChild("Coupe").gameObject.SetActive(levelButton.transform.FindChild("BtnSelectLevelOff").transform.FindChild("Coupe").gameObject.activeInHierarchy);
        // Fakes out there being a forcefield activating around the level button
        levelButton.transform.FindChild("BtnSelectLevelOff").gameObject.SetActive(false);
        transform.parent.gameObject.AddComponent<EventTrigger>();

        // Has the car start its journey coming off the track
        car.targetButton = levelButton;
        // The start sound plays only when the chosen level differs from the one the car is parked
        // at.
        if(levelIndex != car.parkedLevel)
        {
            SoundManager.Instance.PlaySound(car.startSound);
        }
        

        // If the car is already in the track and the level index is valid
        if((car.parkedLevel-1)/buttonsPerRow == (levelIndex-1)/buttonsPerRow && levelIndex >= car.parkedLevel) 
        {
            // Takes the direct route when both levels share a row and the target is not before the
            // parked one. With parked level 7, target 9 (row 1) drives along the row, while target
            // 11 (row 2) or 6 makes the car exit.
            car.GoDirectlyToButton();
        }
        else // The car needs to exit the track and go to the new level index
        {
            car.ExitScreen();
        }

    }

    void ScrollToTargetButton(GameObject levelButton)
    {
        int levelIndex = int.Parse(levelButton.GetComponentInChildren<Text>().text);
        int row = (levelIndex - 1) / buttonsPerRow;
        int rows = GetComponent<GridLayoutGroup>().constraintCount;
        // Maps the row to a normalized scroll position, 1 at the top and 0 at the last row. With 5
        // rows, row 2 gives 1 - 2*0.25 = 0.5.
        scrollview.verticalNormalizedPosition = 1.0f-row*(1.0f/(rows-1));
        Debug.Log(scrollview.verticalNormalizedPosition);
    }
}
