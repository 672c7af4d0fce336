/*
 * Runs one tile of a grid race track. Init reads a KeyTrackTile and marks which sides of the tile
 * can connect to a neighbour, based on the tile's type and orientation; it also places the finish
 * line or obstacle child sprite. The AdjustSprite methods pick a weighted random sprite, then flip
 * or rotate it according to which neighbour fields hold Exists; something must set those fields
 * before these methods are called. The 2D trigger callbacks react to cars passing over the tile.
 * Each car's lastTriggeredTile is shared across all tiles, so a tile acts only once per visit.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrackGameTile : MonoBehaviour {

	/// <summary>
	/// Cached from the manager singleton in Start; the EndTile and StartTile trigger paths read it.
	/// </summary>
	private TrackGameManager gameManager;
	/// <summary>
	/// Replaces the finish line sprite on vertical end tiles and the obstacle child sprite on
	/// horizontal obstacle tiles.
	/// </summary>
	public Sprite alternativeSprite;

	/// <summary>
	/// Each list is indexed by a weighted random pick. Corner and standard lists need at least
	/// three entries; the T list needs two.
	/// </summary>
	public List <Sprite> cornerSprites = new List<Sprite>();
	public List <Sprite> intersectionSpritesT = new List<Sprite>();
	public List <Sprite> standardSprites = new List<Sprite>();

	/// <summary>
	/// Set by Init; its type decides which branch the trigger handlers take.
	/// </summary>
	public KeyTrackTile gridInfos;
	
	/// <summary>
	/// Each side starts at Impossible, the enum's zero value. Init raises sides to Possible, and
	/// the AdjustSprite methods test for Exists.
	/// </summary>
	public NeighborState neighborLeft;
	public NeighborState neighborRight;
	public NeighborState neighborUp;
	public NeighborState neighborDown;

	public int neighborCount;

	void Start () {
		gameManager = TrackGameManager.Instance;
	}

    void Update () {

    }

	/// <summary>
	/// Init only ever sets sides to Possible and never resets them, so calling it twice keeps the
	/// sides opened earlier. A type not handled in the switch leaves all four sides Impossible.
	/// </summary>
	public void Init (KeyTrackTile keyInfos) {
		gridInfos = keyInfos;

		switch (gridInfos.type) {

			// A start tile opens only the side it faces; for example, Up opens neighborUp.
			case TileType.StartTile : 
				switch (gridInfos.orientation) {
					case TileOrientation.Right :
						neighborRight = NeighborState.Possible;
						break;

					case TileOrientation.Left :
						neighborLeft = NeighborState.Possible;
						break;

					case TileOrientation.Up :
						neighborUp = NeighborState.Possible;
						break;

					case TileOrientation.Down:
						neighborDown = NeighborState.Possible;
						break;
				} 
			break;

			// An end tile opens the side opposite its orientation; for example, Right opens
			// neighborLeft, where the car arrives from.
			case TileType.EndTile : 
				switch (gridInfos.orientation) {
					case TileOrientation.Right:
						neighborLeft = NeighborState.Possible;
						
						// Mirrors the finish line and moves it to y 0.4, keeping its x; the Left
						// case below unflips it and uses y -0.4 instead.
						gameObject.transform.FindChild("FinishLine").GetComponent<SpriteRenderer>().flipX = true;
						gameObject.transform.FindChild("FinishLine").localPosition = new Vector3 (gameObject.transform.FindChild("FinishLine").localPosition.x, 0.4f, 0);

						break;

					case TileOrientation.Left:
						neighborRight = NeighborState.Possible;

						gameObject.transform.FindChild("FinishLine").GetComponent<SpriteRenderer>().flipX = false;
						gameObject.transform.FindChild("FinishLine").eulerAngles = new Vector3 (0, 0, 0);
						gameObject.transform.FindChild("FinishLine").localPosition = new Vector3 (gameObject.transform.FindChild("FinishLine").localPosition.x, -0.4f, 0);

						break;

					case TileOrientation.Up:
						neighborDown = NeighborState.Possible;
						// Vertical end tiles swap in alternativeSprite instead of flipping. Down
						// also moves the finish line to the tile's origin.
						gameObject.transform.FindChild("FinishLine").GetComponent<SpriteRenderer>().sprite = alternativeSprite;

						gameObject.transform.FindChild("FinishLine").eulerAngles = new Vector3 (0, 0, 0);

						break;

					case TileOrientation.Down:
						neighborUp = NeighborState.Possible;
						gameObject.transform.FindChild("FinishLine").GetComponent<SpriteRenderer>().sprite = alternativeSprite;

						gameObject.transform.FindChild("FinishLine").eulerAngles = new Vector3 (0, 0, 0);
						gameObject.transform.FindChild("FinishLine").localPosition = new Vector3 (0, 0, 0);
						break;
				} 
			break;

			// Obstacles are straight pieces open on both ends along their axis, so Right and Left
			// behave identically, as do Up and Down.
			case TileType.Obstacle : 
				switch (gridInfos.orientation) {
					case TileOrientation.Right:
						neighborLeft = NeighborState.Possible;
						neighborRight = NeighborState.Possible;

						// Assumes the obstacle graphic is the tile's first child.
						gameObject.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = alternativeSprite;
						gameObject.transform.GetChild(0).eulerAngles = new Vector3 (0, 0, 0);

						break;

					case TileOrientation.Left:
						neighborRight = NeighborState.Possible;
						neighborLeft = NeighborState.Possible;

						gameObject.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = alternativeSprite;
						gameObject.transform.GetChild(0).eulerAngles = new Vector3 (0, 0, 0);

						break;

					case TileOrientation.Up:
						neighborDown = NeighborState.Possible;
						neighborUp = NeighborState.Possible;

						// Vertical obstacles keep their sprite but shift the child 0.3 along x.
						gameObject.transform.GetChild(0).localPosition = new Vector3 (0.3f, 0, 0);
						gameObject.transform.GetChild(0).eulerAngles = new Vector3 (0, 0, 0);
					
						break;

					case TileOrientation.Down:
						neighborUp = NeighborState.Possible;
						neighborDown = NeighborState.Possible;

						gameObject.transform.GetChild(0).localPosition = new Vector3 (0.3f, 0, 0);
						gameObject.transform.GetChild(0).eulerAngles = new Vector3 (0, 0, 0);
						break;
				} 
				break;

			// Intersections open all four sides whatever their orientation.
			case TileType.IntersectionTile : 
				neighborLeft = NeighborState.Possible;
				neighborRight = NeighborState.Possible;
				neighborUp = NeighborState.Possible;
				neighborDown = NeighborState.Possible;

			break;

			// Opens the same side as an EndTile would, but leaves the finish line untouched.
			case TileType.DeadEnd : 
				switch (gridInfos.orientation) {
					case TileOrientation.Right:
						neighborLeft = NeighborState.Possible;
						break;

					case TileOrientation.Left:
						neighborRight = NeighborState.Possible;
						break;

					case TileOrientation.Up:
						neighborDown = NeighborState.Possible;
						break;

					case TileOrientation.Down:
						neighborUp = NeighborState.Possible;
						break;
				} 
				break;

		}
	}

	public void AdjustSpriteRegular () {
		// The integer overload of Random.Range excludes its maximum, so this gives 0 to 99. Values
		// 0 to 49 pick entry 0 (50%), 50 to 74 pick entry 1 (25%), and 75 to 99 pick entry 2
		// (25%).
		int randomSprite = Random.Range (0, 100);

		if (randomSprite < 50) {
			gameObject.GetComponent<SpriteRenderer>().sprite = standardSprites[0];
		} else if (randomSprite < 75) {
			gameObject.GetComponent<SpriteRenderer>().sprite = standardSprites[1];
		} else {
			gameObject.GetComponent<SpriteRenderer>().sprite = standardSprites[2];
		}
	}

	public void AdjustSpriteCorner () {
		int randomSprite = Random.Range (0, 100);

		if (randomSprite < 50) {
			gameObject.GetComponent<SpriteRenderer>().sprite = cornerSprites[0];
		} else if (randomSprite < 75) {
			gameObject.GetComponent<SpriteRenderer>().sprite = cornerSprites[1];
		} else {
			gameObject.GetComponent<SpriteRenderer>().sprite = cornerSprites[2];
		}

		// Down and left gives flipY; down and right flips both axes; up and right gives flipX. Any
		// other pair, such as up and left, leaves the sprite as drawn. Flips are only ever set,
		// never cleared.
		if (neighborDown == NeighborState.Exists && neighborLeft == NeighborState.Exists) {
			GetComponent<SpriteRenderer>().flipY = true;
		} else if (neighborDown == NeighborState.Exists && neighborRight == NeighborState.Exists) {
			GetComponent<SpriteRenderer>().flipX = true;
			GetComponent<SpriteRenderer>().flipY = true;
		} else if (neighborUp == NeighborState.Exists && neighborRight == NeighborState.Exists) {
			GetComponent<SpriteRenderer>().flipX = true;
		}
	}

	public void AdjustSpriteT () {
		int randomSprite = Random.Range (0, 100);

		// Values 0 to 74 pick entry 0 (75%); values 75 to 99 pick entry 1.
		if (randomSprite < 75) {
			gameObject.GetComponent<SpriteRenderer>().sprite = intersectionSpritesT[0];
		} else {
			gameObject.GetComponent<SpriteRenderer>().sprite = intersectionSpritesT[1];
		}

		// The first missing side wins. A missing down side flips Y, a missing left side rotates to
		// 90, and a missing right side rotates to 270; the rotations are absolute. If down, left
		// and right all exist, the sprite is left as drawn.
		if (neighborDown != NeighborState.Exists) {
			GetComponent<SpriteRenderer>().flipY = true;
		} else if (neighborLeft != NeighborState.Exists) {
			gameObject.transform.eulerAngles = new Vector3 (0, 0, 90);
		} else if (neighborRight != NeighborState.Exists) {
			gameObject.transform.eulerAngles = new Vector3 (0, 0, 270);
		}
	}

	void OnTriggerEnter2D (Collider2D col) {
		BaseCarController _carController = col.GetComponent<BaseCarController>();

		if (_carController != null) {

		 	// Skips repeat entries from the same car until it has triggered a different tile.
		 	if (_carController.lastTriggeredTile == this) {
				return;
			}

			_carController.lastTriggeredTile = this;

			// Cars that are warping pass through intersections without turning.
			if (this.gridInfos.type == TileType.IntersectionTile && !_carController._isWarping) { 
				
				Debug.Log ( "Changedirection");

				//NOTE: altera a direcao do carro (caso tiver virando do intersection)
				_carController.ChangeDirection (this);

			} else if (this.gridInfos.type == TileType.EndTile ) { 

				Debug.Log ( "FINISH");

				// The computer car stops 0.5 after reaching the finish. If the race is still
				// undecided, the player's car is stopped too and a life is lost.
				if (_carController.isComputer) {
					
					_carController.StartCoroutine("StopMoving", 0.5f);

					if (!gameManager._playerWon && !gameManager._playerLost) {
						gameManager._gamecar.StartCoroutine("StopMoving", 0.5f);

						gameManager.LoseLife();
					}

				} else if (!_carController.isComputer && !gameManager._playerLost) {
					gameManager.EndGameVictory();
				}

			} else if (this.gridInfos.type == TileType.Obstacle) {
				
				Debug.Log ( "Dead");

				_carController.Crash();

			} else if (this.gridInfos.type == TileType.StartTile) {

				// The first entry counts as the race start. Because of the lastTriggeredTile
				// check, a second count needs the car to have touched another tile in between;
				// that second count stops the car and costs a life.
				_carController.timesCrossingStart++;

				if (_carController.timesCrossingStart > 1) {
					
					_carController.StartCoroutine("StopMoving", 0.5f);

					gameManager.LoseLife();

				}
			}

		} else {
            return;
        }
	}

	/// <summary>
	/// Only cars still waiting to turn when they leave an intersection get PerformLateTurn.
	/// </summary>
	void OnTriggerExit2D (Collider2D col) {
		BaseCarController _carController = col.GetComponent<BaseCarController>();

		if (_carController != null) {

			if (this.gridInfos.type == TileType.IntersectionTile && _carController.isWaitingToTurn) { 

				//NOTE: garante que ele completa a curva depois da ultima liberacao do input
				_carController.PerformLateTurn (this);

			} 

		} else {
			return;
		}
	}
}
