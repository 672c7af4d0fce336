/*
 * Holds one slot of the player's arrow queue: the arrow's direction, rotation, sprite and the
 * ArrowButton it came from. Pressing a filled slot empties it and spawns a draggable arrow.
 * ArrowController.OnTouchUp later writes arrows into slots and calls back here to send a displaced
 * arrow to its button or to the dragged arrow's former slot. Each such move spawns a copy of the
 * matching prefab, which flies there with iTween and destroys itself on arrival. ShiftDown
 * reorders the game manager's shared _arrowContainers list, and the slots' positions, to free
 * index 0.
 */
using System.Diagnostics;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;
public class ArrowContainer : EventTrigger {
	public float arrowRotation;
	public ArrowButton associatedButton;
	public Image arrowImage;
	/// <summary>
	/// A zero arrowDirection selects the key prefab in every spawn below, so a filled slot with no
	/// direction holds the key.
	/// </summary>
	public bool _isEmpty = true;
	public Vector2 arrowDirection = new Vector2 (0, 0);
	private TrackGameManager gameManager;
	// Use this for initialization
	private void Start () {
		gameManager = TrackGameManager.Instance;

	}

	/// <summary>
	/// Sends this slot's arrow back to its button: it re-enables the button's arrow, adds one to
	/// the matching available count in the current level and flies a copy from here to the button.
	/// The slot's own fields are left as they are; OnTouchUp overwrites them right after calling
	/// this.
	/// </summary>
	public void ReturnArrowToButton () {
		UnityEngine.Debug.Log ("ReturnArrowToButton");
		associatedButton.EnableArrow ();
		GameObject spawnedArrow;
		// Add new arrow to resources
		if (arrowDirection.x == -1) {
			spawnedArrow = GameObject.Instantiate (gameManager.LeftArrowPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
			gameManager._currentLevel._availableLeftArrows++;
			associatedButton.counterText.text = gameManager._currentLevel._availableLeftArrows.ToString ();
		} else if (arrowDirection.x == 1) {
			spawnedArrow = GameObject.Instantiate (gameManager.RightArrowPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
			gameManager._currentLevel._availableRightArrows++;
			associatedButton.counterText.text = gameManager._currentLevel._availableRightArrows.ToString ();
		} else if (arrowDirection.y == -1) {
			spawnedArrow = GameObject.Instantiate (gameManager.DownArrowPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
			gameManager._currentLevel._availableDownArrows++;
			associatedButton.counterText.text = gameManager._currentLevel._availableDownArrows.ToString ();
		} else if (arrowDirection.y == 1) {
			spawnedArrow = GameObject.Instantiate (gameManager.UpArrowPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
			gameManager._currentLevel._availableUpArrows++;
			associatedButton.counterText.text = gameManager._currentLevel._availableUpArrows.ToString ();
		} else {
			spawnedArrow = GameObject.Instantiate (gameManager.KeyPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
			associatedButton.counterText.text = "1";
		}
		// The copy takes the button's world scale so it matches the button's size, and its box
		// collider stays off while it flies.
		spawnedArrow.transform.localScale = associatedButton.transform.lossyScale;
		spawnedArrow.GetComponent<BoxCollider2D> ().enabled = false;
		// Travel time is distance over UI_ELEMENTS_VELOCITY, e.g. 3 units at 6 units per second
		// gives 0.5 s; the same value delays DestroyArrow, so the copy is removed when it arrives.
		float travelDistance = Vector2.Distance (this.transform.position, associatedButton.transform.position);
		iTween.MoveTo (spawnedArrow, iTween.Hash (
						"x", associatedButton.transform.position.x,
						"y", associatedButton.transform.position.y,
						"time", travelDistance / gameManager.UI_ELEMENTS_VELOCITY
						));
		spawnedArrow.GetComponent<ArrowController> ().StartCoroutine ("DestroyArrow", travelDistance / gameManager.UI_ELEMENTS_VELOCITY);


	}

	/// <summary>
	/// Moves this slot's arrow into targetContainer: a copy flies there, and the target takes this
	/// slot's direction, sprite, rotation and button and is marked filled. This slot is not cleared
	/// here; in OnTouchUp the dropped arrow's data overwrites it next.
	/// </summary>
	public void MoveArrowToNewContainer (GameObject targetContainer) {
		UnityEngine.Debug.Log ("Move Arrow to new container");
		GameObject spawnedArrow;
		if (arrowDirection.x == -1) {
			spawnedArrow = GameObject.Instantiate (gameManager.LeftArrowPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
		} else if (arrowDirection.x == 1) {
			spawnedArrow = GameObject.Instantiate (gameManager.RightArrowPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
		} else if (arrowDirection.y == -1) {
			spawnedArrow = GameObject.Instantiate (gameManager.DownArrowPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
		} else if (arrowDirection.y == 1) {
			spawnedArrow = GameObject.Instantiate (gameManager.UpArrowPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
		} else {
			spawnedArrow = GameObject.Instantiate (gameManager.KeyPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
		}
		spawnedArrow.transform.localScale = associatedButton.transform.lossyScale;
		spawnedArrow.GetComponent<BoxCollider2D> ().enabled = false;
		float travelDistance = Vector2.Distance (this.transform.position, targetContainer.transform.position);
		float travelTime = travelDistance / gameManager.UI_ELEMENTS_VELOCITY;
		iTween.MoveTo (spawnedArrow, iTween.Hash (
						"x", targetContainer.transform.position.x,
						"y", targetContainer.transform.position.y,
						"time", travelTime
						));
		spawnedArrow.GetComponent<ArrowController> ().StartCoroutine ("DestroyArrow", travelTime);

		// Set container
		targetContainer.GetComponent<ArrowContainer> ().arrowDirection = arrowDirection;
		targetContainer.GetComponent<ArrowContainer> ().arrowImage.sprite = arrowImage.sprite;
		targetContainer.GetComponent<ArrowContainer> ().arrowRotation = arrowRotation;
		targetContainer.GetComponent<ArrowContainer> ().associatedButton = associatedButton;
		targetContainer.GetComponent<ArrowContainer> ()._isEmpty = false;
		GameObject containerImage = targetContainer.transform.GetChild (0).gameObject;
		containerImage.GetComponent<Image> ().enabled = true;
	}

	public override void OnPointerDown (PointerEventData eventData) {
		base.OnPointerDown (eventData);
		StartButtonDrag (eventData.pointerId);
	}

	/// <summary>
	/// Does nothing for a slot without a sprite, once the race has started, or when there is no
	/// source button. Otherwise it empties the slot and spawns a draggable arrow here, passing on
	/// the pointer id so the drag continues under the same finger.
	/// </summary>
	public void StartButtonDrag (int pId) {
		if ((arrowImage.sprite == null)
				|| gameManager._raceStarted
				|| (associatedButton == null)) {
			return;
		}

		// Remove image
		arrowImage.sprite = null;
		arrowImage.enabled = false;
		_isEmpty = true;

		// Spawn arrow
		GameObject spawnedArrow;
		if (arrowDirection.x == -1) {
			spawnedArrow = GameObject.Instantiate (gameManager.LeftArrowPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
		} else if (arrowDirection.x == 1) {
			spawnedArrow = GameObject.Instantiate (gameManager.RightArrowPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
		} else if (arrowDirection.y == -1) {
			spawnedArrow = GameObject.Instantiate (gameManager.DownArrowPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
		} else if (arrowDirection.y == 1) {
			spawnedArrow = GameObject.Instantiate (gameManager.UpArrowPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
		} else {
			spawnedArrow = GameObject.Instantiate (gameManager.KeyPrefab, this.transform.position, associatedButton.transform.localRotation) as GameObject;
		}
		// Reset only after the prefab has been chosen above, because that choice reads
		// arrowDirection.
		arrowDirection = new Vector2 (0, 0);
		spawnedArrow.transform.localScale = associatedButton.transform.lossyScale;
		ArrowController ctrl = spawnedArrow.GetComponent<ArrowController>();
		ctrl.Init (associatedButton);
		// Lets OnTouchUp send a displaced arrow back to this slot if the drag lands on a filled
		// one.
		ctrl.originalContainer = this.gameObject;
		ctrl.NewTouch (pId);
	}

	/// <summary>
	/// Pushes this slot one place down the shared list. If the next slot is filled, that slot is
	/// shifted first, recursively; then this slot swaps world positions and list entries with the
	/// next one. Example: with [A full, B full, C empty], A.ShiftDown(0) first gives [A, C, B] and
	/// then [C, A, B], leaving the empty C at index 0. When every slot is filled, the recursion
	/// stops at the last index and the swaps carry the last entry to index 0.
	/// </summary>
	public void ShiftDown (int indexInList) {
		if (indexInList + 1 >= gameManager._arrowContainers.Count) {
			return;
		}

		if (!(gameManager._arrowContainers [indexInList + 1].GetComponent<ArrowContainer> ()._isEmpty)) {
			gameManager._arrowContainers [indexInList + 1].GetComponent<ArrowContainer> ().ShiftDown (indexInList + 1);
		}


		// Swap transform
		Vector3 savedPos = gameManager._arrowContainers [indexInList + 1].transform.position;
		gameManager._arrowContainers [indexInList + 1].transform.position = this.transform.position;
		this.transform.position = savedPos;

		// Swap List elem
		gameManager._arrowContainers [indexInList] = gameManager._arrowContainers [indexInList + 1];
		gameManager._arrowContainers [indexInList + 1] = this.gameObject;

		// The containers' own Image sprites are swapped only when slot 0 moves, so the front
		// slot's background sprite stays with whichever container is at index 0.
		if (indexInList == 0) {
			Sprite tmp = gameManager._arrowContainers [indexInList + 1].GetComponent<Image> ().sprite;
			gameManager._arrowContainers [indexInList + 1].GetComponent<Image> ().sprite = gameManager._arrowContainers [indexInList].GetComponent<Image> ().sprite;
			gameManager._arrowContainers [indexInList].GetComponent<Image> ().sprite = tmp;

		}
	}

}
