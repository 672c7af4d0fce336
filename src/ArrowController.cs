/*
 * Drives an arrow dragged from a button or a slot. On release it snaps into a nearby arrow
 * container, or it flies back to its button and refunds the count. Dropping on a filled slot
 * displaces that slot's arrow through ArrowContainer, either into the slot this drag came from or
 * back to its button. While the arrow is dragged, trigger contacts highlight the matching arrow
 * guide, and hovering the scroll zones scrolls the container list. Init must run before release,
 * because it sets the game manager and the source button used there.
 */
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

public class ArrowController : MultiTouchDragableObject {
	public AudioClip snapSound;
	public float MAX_SNAP_DISTANCE = 0.7f;
	private float MAX_SNAP_SCROLL_DISTANCE = 4.5f;
	private TrackGameManager gameManager;
	private ArrowButton arrowButton;
	public Vector3 direction;
	public GameObject originalContainer;
	public float rotation;
	/// <summary>
	/// A single lock shared by every instance, held while a container is rewritten in OnTouchUp.
	/// </summary>
	private static readonly System.Object locker = new System.Object ();

	public bool _isStaticButton;

	private void Start () {
	}

	public void Init (ArrowButton associatedButton) {
		gameManager = TrackGameManager.Instance;
		arrowButton = associatedButton;
	}

	public override void OnTouchDown () {
		base.OnTouchDown ();

	}

	/// <summary>
	/// Takes the first tagged container that lies within MAX_SNAP_DISTANCE and whose drop point
	/// falls between the two scroll buttons in x. If none qualifies, the arrow is refunded and
	/// flown back.
	/// </summary>
	public override void OnTouchUp () {
		base.OnTouchUp ();
		foreach (GameObject container in GameObject.FindGameObjectsWithTag ("ArrowContainer")) {
			float distToContainer = Vector2.Distance (this.transform.position, container.transform.position);
			if (distToContainer <= MAX_SNAP_DISTANCE) {
				if (this.transform.position.x > gameManager.ScrollUpButton.transform.position.x
						&& this.transform.position.x < gameManager.ScrollDownButton.transform.position.x) {
					// Remplacer Image du container
					GameObject containerToUse;
					// A key (zero direction) always goes to slot 0, after filled slots are shifted
					// down; arrows go to the slot they were dropped on.
					if (direction.x == 0 && direction.y == 0) {
						if (!gameManager._arrowContainers [0].GetComponent<ArrowContainer> ()._isEmpty) {
							gameManager._arrowContainers [0].GetComponent<ArrowContainer> ().ShiftDown (0);
						}
						containerToUse = gameManager._arrowContainers [0];

					} else {
						containerToUse = container;
					}


					lock (locker) {
						GameObject containerImage = containerToUse.transform.GetChild (0).gameObject;
						// A filled target gives up its arrow. The arrow moves into the slot this
						// drag started from if that slot is now empty and the target holds a
						// directional arrow; otherwise it returns to its button.
						if (!containerToUse.GetComponent<ArrowContainer> ()._isEmpty) {
							// Return associated arrow to right spot
							if ((originalContainer != null) && originalContainer.GetComponent<ArrowContainer> ()._isEmpty
									&& (containerToUse.GetComponent<ArrowContainer> ().arrowDirection.x != 0 || containerToUse.GetComponent<ArrowContainer> ().arrowDirection.y != 0)) {
								containerToUse.GetComponent<ArrowContainer> ().MoveArrowToNewContainer (originalContainer);
							} else {
								containerToUse.GetComponent<ArrowContainer> ().ReturnArrowToButton ();
							}
						}
						UnityEngine.Debug.Log ("Writing arrow" + this.direction);
						containerToUse.GetComponent<ArrowContainer> ()._isEmpty = false;
						containerToUse.GetComponent<ArrowContainer> ().arrowDirection = direction;
						containerToUse.GetComponent<ArrowContainer> ().arrowRotation = rotation;
						containerToUse.GetComponent<ArrowContainer> ().associatedButton = arrowButton;
						containerImage.GetComponent<Image> ().sprite = this.gameObject.GetComponent<SpriteRenderer> ().sprite;
						containerImage.GetComponent<Image> ().enabled = true;
					}
					SoundManager.Instance.PlaySound (snapSound);
					// When the target lies within MAX_SNAP_SCROLL_DISTANCE in x of the scroll-down
					// button and the list's normalized position is above 0.15, the scroll view is
					// set moving.
					if (gameManager.ScrollDownButton.transform.position.x - containerToUse.transform.position.x < MAX_SNAP_SCROLL_DISTANCE
							&& gameManager.ArrowContainerScrollRect.verticalNormalizedPosition > 0.15) {
						gameManager.ArrowContainerScrollRect.velocity = new Vector2 (0, 400);

					}
					Destroy (this.gameObject);
					// During the tutorial the next step starts only once no container is empty;
					// the early return skips it while any slot is free.
					if (gameManager.tutorialHand.activeInHierarchy) {
						foreach (GameObject ctn in gameManager._arrowContainers)
							if (ctn.GetComponent<ArrowContainer> ()._isEmpty) {
								return;
							}
						gameManager.StartCoroutine ("StartButtonTutorial");
					}
					return;
				}
			}


		}
		// Return to original location
		if (direction.x == -1) {
			gameManager._currentLevel._availableLeftArrows++;
			arrowButton.counterText.text = gameManager._currentLevel._availableLeftArrows.ToString ();
		} else if (direction.x == 1) {
			gameManager._currentLevel._availableRightArrows++;
			arrowButton.counterText.text = gameManager._currentLevel._availableRightArrows.ToString ();
		} else if (direction.y == -1) {
			gameManager._currentLevel._availableDownArrows++;
			arrowButton.counterText.text = gameManager._currentLevel._availableDownArrows.ToString ();
		} else if (direction.y == 1) {
			gameManager._currentLevel._availableUpArrows++;
			arrowButton.counterText.text = gameManager._currentLevel._availableUpArrows.ToString ();
		} else {
			arrowButton.counterText.text = "1";
		}

		arrowButton.EnableArrow ();
		this.gameObject.GetComponent<BoxCollider2D> ().enabled = false;
		float travelDistance = Vector2.Distance (this.transform.position, arrowButton.transform.position);
		iTween.MoveTo (this.gameObject, iTween.Hash (
						"x", arrowButton.transform.position.x,
						"y", arrowButton.transform.position.y,
						"time", travelDistance / gameManager.UI_ELEMENTS_VELOCITY
						));
		// The collider is off and IsLock is set for the flight back; DestroyArrow removes the
		// arrow when it arrives.
		IsLock = true;
		StartCoroutine ("DestroyArrow", travelDistance / gameManager.UI_ELEMENTS_VELOCITY);
	}

	/// <summary>
	/// Disables this component and destroys the object after delay seconds; Unity keeps running
	/// coroutines on a disabled behaviour, so the destroy still happens.
	/// </summary>
	public IEnumerator DestroyArrow (float delay) {
		enabled = false;
		yield return new WaitForSeconds (delay);
		Destroy (gameObject);
	}
	public void OnTriggerEnter2D (Collider2D collider) {
		GameObject hitObject = collider.gameObject;
		if (hitObject.GetComponent<ArrowContainer> () != null) {
			int indexInList = gameManager._arrowContainers.IndexOf (hitObject);
			// Only the first arrowGuides.Count slots have guides; a container's list index selects
			// its guide, which plays GuideActive on entry and GuideIdle on exit.
			if ((indexInList + 1) <= gameManager._currentLevel.arrowGuides.Count) {
				gameManager._currentLevel.arrowGuides [indexInList].GetComponentInChildren<Animator> ().Play ("GuideActive");
			}
		}

	}

	/// <summary>
	/// Hovering a ScrollUp zone scrolls at (0, -300) while the normalized position is below 0.95,
	/// and a ScrollDown zone scrolls at (0, 300) while it is above 0.05. Before the velocity is
	/// applied, the position is clamped to at least 0.01 or at most 0.99.
	/// </summary>
	public void OnTriggerStay2D (Collider2D collider) {
		if (collider.gameObject.name.Contains ("ScrollUp") && gameManager.ArrowContainerScrollRect.verticalNormalizedPosition < 0.95f) {
			gameManager.ArrowContainerScrollRect.verticalNormalizedPosition = Mathf.Max (0.01f, gameManager.ArrowContainerScrollRect.verticalNormalizedPosition);
			gameManager.ArrowContainerScrollRect.velocity = new Vector2 (0, -300);

		} else if (collider.gameObject.name.Contains ("ScrollDown") && gameManager.ArrowContainerScrollRect.verticalNormalizedPosition > 0.05f) {
			gameManager.ArrowContainerScrollRect.verticalNormalizedPosition = Mathf.Min (0.99f, gameManager.ArrowContainerScrollRect.verticalNormalizedPosition);
			gameManager.ArrowContainerScrollRect.velocity = new Vector2 (0, 300);

		}

	}

	public void OnTriggerExit2D (Collider2D collider) {
		GameObject hitObject = collider.gameObject;
		if (hitObject.GetComponent<ArrowContainer> () != null) {
			int indexInList = gameManager._arrowContainers.IndexOf (hitObject);
			if ((indexInList + 1) <= gameManager._currentLevel.arrowGuides.Count) {
				gameManager._currentLevel.arrowGuides [indexInList].GetComponentInChildren<Animator> ().Play ("GuideIdle");
			}
		}
	}

}
