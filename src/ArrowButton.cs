/*
 * Serves as the palette button for one arrow type. On start it shows the current level's remaining
 * count for the arrow its GameObject name matches, and greys itself out when none remain. A touch
 * asks the game manager to spawn and drag an arrow, but only while no race or tutorial is running.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ArrowButton : MultiTouchButton {

	TrackGameManager gameManager;
	public TextMesh counterText;

	
	// Use this for initialization
	void Start () 
	{
		gameManager = TrackGameManager.Instance;
		if (GetComponentInChildren<MeshRenderer>() != null)
		{
			GetComponentInChildren<MeshRenderer>().sortingLayerName = "Default";
			GetComponentInChildren<MeshRenderer>().sortingOrder = 5;
		}

		// In competition mode the counter is blanked and never disabled.
		if (gameManager._competitionMode)
		{
			counterText.text = string.Empty;
		}
		else
		{
			// The GameObject name chooses the counter. Unlisted names leave the text untouched,
			// and "Key" always shows 1.
			switch (name)
			{
			case "LeftArrow":
				counterText.text = gameManager._currentLevel._availableLeftArrows.ToString();
				if (gameManager._currentLevel._availableLeftArrows <= 0)
				{
					DisableArrow();
				}
				break;
			case "RightArrow":
				counterText.text = gameManager._currentLevel._availableRightArrows.ToString();
				if (gameManager._currentLevel._availableRightArrows <= 0)
				{
					DisableArrow();
				}
				break;
			case "DownArrow":
				counterText.text = gameManager._currentLevel._availableDownArrows.ToString();
				if (gameManager._currentLevel._availableDownArrows <= 0)
				{
					DisableArrow();
				}
				break;
			case "UpArrow":
				counterText.text = gameManager._currentLevel._availableUpArrows.ToString();
				if (gameManager._currentLevel._availableUpArrows <= 0)
				{
					DisableArrow();
				}
				break;
			case "Key":
				counterText.text = "1";
				break;
			default:
				break;
			}
		}
	}
	
	public void DisableArrow()
	{
		// Dims sprite and first child's TextMesh to 0.6 grey; EnableArrow restores white, and both
		// assume child 0 holds a TextMesh.
		enabled = false;
		gameObject.GetComponent<SpriteRenderer>().color = new Color(0.6f, 0.6f, 0.6f);
		transform.GetChild(0).GetComponent<TextMesh>().color = new Color(0.6f, 0.6f, 0.6f);
	}

	public void EnableArrow()
	{
		enabled = true;
		gameObject.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1);
		transform.GetChild(0).GetComponent<TextMesh>().color = new Color(1, 1, 1);
	}
	
	public override void OnTouchDown()
	{
		if (!gameManager._raceStarted && !gameManager.tutorialPlaying)
		{
			// not allowing any arrows to be dragged in once the race has started or during the tutorial
			iTween.PunchScale(gameObject, new Vector3(0.08F, 0.08F, 0),1f );
			gameManager.CreateAndDragArrow(gameObject);
		}
	}
}
