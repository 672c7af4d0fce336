/*
 * Drives the level-select car to a chosen level button with iTween tweens, then loads that level.
 * LevelSelection sets targetButton and parkedLevel and calls either ExitScreen, which drives off
 * to x=25 and then runs MoveToButton, or GoDirectlyToButton. Both routes end in StartGame through
 * the tween's onComplete callback.
 */
using UnityEngine;

public class LevelSelectTrackCar : MonoBehaviour {

    public GameObject targetButton;
    public AudioClip startSound;
    public AudioClip breakSound;
    public int parkedLevel;

	// Use this for initialization
	void Start () 
    {

	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    public void ExitScreen()
    {
        iTween.MoveTo(gameObject, iTween.Hash("x",  25f, "y", transform.position.y, "time", 1.0f, "easetype", "linear", "onComplete", "MoveToButton"));
    }
    public void MoveToButton()
    {
        SoundManager.Instance.PlaySoundWithDelay(breakSound,0.3f);
        // Puts the car back at x=-25, 4 units below the target row, so the next tween comes in
        // from the left edge and stops 1 unit right of the button.
        transform.position = new Vector2(-25, targetButton.transform.position.y-4);
        iTween.MoveTo(gameObject, iTween.Hash("x", targetButton.transform.position.x + 1, "y", transform.position.y, "time", 1.5f, "onComplete", "StartGame"));
    }

    public void GoDirectlyToButton()
    {
        if(int.Parse(targetButton.GetComponentInChildren<UnityEngine.UI.Text>().text) != parkedLevel)
        {
            SoundManager.Instance.PlaySoundWithDelay(breakSound,0.3f);
        }
        iTween.MoveTo(gameObject, iTween.Hash("x", targetButton.transform.position.x + 1, "y", transform.position.y, "time", 1.5f, "onComplete", "StartGame"));
    }

    void StartGame()
    {
        TrackGameManager.Instance.LoadLevel(targetButton);
    }

}
