/*
 * Base behaviour for a car on the track grid: it places the car beside the start tile, drives it
 * by setting a Rigidbody2D velocity and turns it toward queued arrow inputs. Speed is
 * VELOCITY_FACTOR scaled by currentBoostFactor; Boost raises that factor, the stain effect lowers
 * it, and Update resets it when boost time runs out. Crashes, braking, teleporter hops and
 * landings play sounds and animations through coroutines and iTween. Spawn must run before the car
 * moves, because it fetches the rigidbody and the game manager that the other methods use;
 * subclasses supply ChangeDirection.
 */
using UnityEngine;
using System.Collections;
using System;
public abstract class BaseCarController : MonoBehaviour {


	protected TrackGameManager gameManager;
	public AudioClip[] crashSounds;
	public AudioClip startSound;
	public AudioClip breakSound;
	public AudioClip landingSound;
	protected Rigidbody2D _physicBody;
	protected Vector2 startDirection;
	public float VELOCITY_FACTOR = 4f * 1f; // tune
	/// <summary>
	/// A factor of 1 is normal speed; above 1 means boosted, below 1 means stained.
	/// </summary>
	protected float currentBoostFactor = 1f;
	private float BOOST_FACTOR = 2.2f;
	private float BOOST_DURATION = 3f;
	private float STAIN_FACTOR = 0.2f;
	private float STAIN_DURATION = 3.5f;

	/// <summary>
	/// The arrow slot to apply at the next late turn; PerformLateTurn reads it and clears it, so it
	/// must be set before that call.
	/// </summary>
	protected ArrowContainer queuedInput;
	public bool isComputer;

	public TrackGameTile lastTriggeredTile;
	public int timesCrossingStart;

	public bool isWaitingToTurn {
		get;
		protected set;
	}
	public GameObject groundFumes;
	public TrailRenderer[] brakeTrails;

	private void Start () {
		// Bounce restores the car body to this scale after enlarging it.
		originalScale = scalableCarObject.transform.localScale;
		foreach (TrailRenderer tr in brakeTrails) {
				tr.sortingLayerName = "Default";
				tr.sortingOrder = 4; }
	}

	protected Vector2 originalScale;
	public GameObject scalableCarObject;

	private float remainingBoostTime;
	private void Update () {

		// Only a running boost counts down; a stain factor below 1 is left to ApplyStainEffect.
		if (currentBoostFactor > 1) {
			if (remainingBoostTime > 0) {
				remainingBoostTime -= Time.deltaTime;
			} else {
				StopBoost ();

			}
		}
	}

	// Spawn the car on the starting tile
	public virtual void Spawn () {
		iTween.Stop (gameObject);
		GetComponent<Animator> ().Play ("CarIdle");
		isWaitingToTurn = false;
		_physicBody = GetComponent<Rigidbody2D> ();
		_physicBody.gravityScale = 0;
		_physicBody.velocity = new Vector2 (0, 0);
		_physicBody.angularVelocity = 0;


		gameManager = TrackGameManager.Instance;

		GameObject startTile = GameObject.FindGameObjectWithTag ("StartTile");

		gameObject.transform.position = startTile.transform.position;
		gameObject.transform.rotation = startTile.transform.rotation;
		// The car starts 1.8 units back along the tile's own x axis and is turned -90 degrees, so
		// startDirection, the unit vector from car to tile centre, points into the tile.
		gameObject.transform.Translate (new Vector3 (-1.8f, 0f, 0f));
		gameObject.transform.Rotate (new Vector3 (0f, 0f, -90));
		startDirection = new Vector2 (
				startTile.transform.position.x - gameObject.transform.position.x,
				startTile.transform.position.y - gameObject.transform.position.y
		);
		startDirection.Normalize ();
		foreach (TrailRenderer tr in brakeTrails)
			tr.enabled = false;

	}



	public abstract void ChangeDirection (TrackGameTile collidedTile);

	public virtual void PerformLateTurn (TrackGameTile collidedTile) {
		// Turns take 1.5 s at normal speed and shorten with boost, e.g. 1.5 / 2.2 ≈ 0.68 s when
		// boosted.
		float turnTime = 1.5f / currentBoostFactor;
		UnityEngine.Debug.Log ("Late Turn");
		_physicBody.velocity = queuedInput.arrowDirection * VELOCITY_FACTOR * currentBoostFactor;
		// Grid rows run opposite to the arrow's y, so an up arrow (y = 1) at grid (3, 4) looks at
		// tile (3, 3).
		Vector2 nextMove = new Vector2 (queuedInput.arrowDirection.x + collidedTile.gridInfos.position.x, queuedInput.arrowDirection.y * -1 + collidedTile.gridInfos.position.y);
		GameObject nextTile = gameManager._currentLevel._allTiles [(int)nextMove.x, (int)nextMove.y];
		// If that tile is a wall or an obstacle, the car rotates to the arrow's rotation plus 45
		// degrees over 1 s; otherwise it rotates to the arrow's rotation over turnTime.
		if (nextTile.GetComponent<TrackGameWall> () != null || (nextTile.GetComponent<TrackGameTile> () != null && nextTile.GetComponent<TrackGameTile> ().gridInfos.type == TileType.Obstacle)) {
			iTween.RotateTo (gameObject, iTween.Hash (
			                     "z", queuedInput.arrowRotation + 45f,
			                     "time", 1f,
			                     "easetype", iTween.EaseType.easeOutSine
			                 ));
		} else {
			iTween.RotateTo (gameObject, iTween.Hash (
			                     "z", queuedInput.arrowRotation,
			                     "time", turnTime
			                 ));
		}
		isWaitingToTurn = false;
		queuedInput = null;
	}

	/// <summary>
	/// Packs the situation into bits: 1 for a computer car, 2 for a car moving vertically, 4 for a
	/// car moving up or right, 8 for a vertical arrow and 16 for an arrow pointing up or right; the
	/// listed combinations return true. Example: a player car moving right (4) with a down arrow
	/// (8) gives 0xC and returns true; an up arrow adds 16, giving 0x1C, which returns false. A
	/// stopped car sets neither 2 nor 4.
	/// </summary>
	public bool ShouldWaitToTurn (Vector2 arrowDirection) {
		int hash = 0;
		hash |= Convert.ToInt32 (isComputer);
		// car direction VERTICAL or HORIZONTAL
		if (_physicBody.velocity.y != 0)
			hash |= 2;

		// car direction UP or RIGHT
		if (_physicBody.velocity.x > 0 || _physicBody.velocity.y > 0)
			hash |= 4;

		// arrow direction VERTICAL or HORIZONTAL
		if (arrowDirection.y != 0)
			hash |= 8;

		// arrow direction UP or RIGHT
		if (arrowDirection.x > 0 || arrowDirection.y > 0)
			hash |= 16;


		switch (hash) {
		case 0x7:
		case 0x9:
		case 0xC:
		case 0x13:
		case 0x16:
		case 0x18:
		case 0x2:
		case 0x1d:
			return true;
		default:
			return false;
		}
	}

	public virtual void StartMoving () {
		_physicBody.velocity = new Vector2 (startDirection.x * VELOCITY_FACTOR, startDirection.y * VELOCITY_FACTOR);
		GetComponent<Animator> ().Play ("CarStart");
	}

	public virtual void Crash () {
		// The integer Random.Range excludes its upper bound, so any clip in crashSounds can be
		// picked.
		int crashIndex = UnityEngine.Random.Range (0, crashSounds.Length);
		AudioClip crashClip = crashSounds [crashIndex];
		UnityEngine.Debug.Log ("Boom " + crashIndex);
		SoundManager.Instance.PlaySound (crashClip);

		GetComponent<Animator> ().Play ("CarBroken");

		var explosion = transform.FindGrandChild ("VoitureExplosion")
				.FindChild ("Smoke");
		explosion.eulerAngles = new Vector3 (0, 0, 90);
		_physicBody.velocity = new Vector2 (0, 0);
		_physicBody.angularVelocity = 0;
		// The collider is turned off so the wreck takes no further collisions.
		GetComponent<BoxCollider2D> ().enabled = false;

	}

	/// <summary>
	/// Brake trails show during the wait; the car stops and the brake sound plays only once time
	/// has passed.
	/// </summary>
	public virtual IEnumerator StopMoving (float time) {
		foreach (TrailRenderer tr in brakeTrails)
			tr.enabled = true;
		yield return Yielders.Get(time);

		_physicBody.velocity = new Vector2 (0, 0);
		SoundManager.Instance.PlaySound (breakSound);


	}

	/// <summary>
	/// Only contact with another car crashes this one; each car involved runs its own handler.
	/// </summary>
	public void OnCollisionEnter2D (Collision2D collision) {
		Collider2D car = collision.collider;
		if (car.GetComponent<BaseCarController> () != null)
			Crash ();
	}

	public bool _isWarping;

	/// <summary>
	/// Hops the car to a target teleporter in two 0.75 s halves, with both colliders off, growing
	/// the body to scale 2 and then shrinking it back. It lands 0.5 units past the teleporter along
	/// its travel direction: moving right from (2, 5) to a teleporter at (10, 5) gives a landing at
	/// (10.5, 5) and a midpoint at (6.25, 5). While _isWarping is set, further calls do nothing; it
	/// clears 0.3 s after landing, when the teleporter's collider comes back.
	/// </summary>
	public IEnumerator Bounce (GameObject targetTeleporter) {
		if (!_isWarping) {
			GetComponent<BoxCollider2D> ().enabled = false ;
			targetTeleporter.GetComponent<CircleCollider2D>().enabled = false;

			Vector2 originalVelocity = _physicBody.velocity;
			Vector2 originalPos = transform.position;
			_physicBody.velocity = new Vector2 (0, 0);
			_isWarping = true;
			SoundManager.Instance.PlaySound (targetTeleporter.GetComponent<Teleporter> ().warpSound, 1.5f);
			Vector2 teleporterOffset = new Vector2 (originalVelocity.normalized.x * 0.5f, originalVelocity.normalized.y * 0.5f);
			Vector2 warpedPosition = new Vector2 (targetTeleporter.transform.position.x + teleporterOffset.x,
					targetTeleporter.transform.position.y + teleporterOffset.y);
			Vector2 halfBounceDistance = new Vector2 (
					(warpedPosition.x - this.transform.position.x) / 2f,
					(warpedPosition.y - this.transform.position.y) / 2f);
			
			iTween.MoveTo (this.gameObject, iTween.Hash (
					"x", originalPos.x + halfBounceDistance.x,
					"y", originalPos.y + halfBounceDistance.y,
					"time", 0.75f,
					"easetype","linear"
					));
			iTween.ScaleTo (scalableCarObject, iTween.Hash (
					"x", 2f,
					"y", 2f,
					"time", 0.75f,
					"easetype", "easeOutQuad"
					));
			yield return Yielders.Get(0.75f);
			iTween.MoveTo (this.gameObject, iTween.Hash (
					"x", warpedPosition.x,
					"y", warpedPosition.y,
					"time", 0.75f,
					"easetype",  "linear"
					));
			iTween.ScaleTo (scalableCarObject, iTween.Hash (
					"x", originalScale.x,
					"y", originalScale.y,
					"time", 0.75f,
					"easetype", "easeInQuad"
					));
			yield return Yielders.Get(0.75f);
			GetComponent<BoxCollider2D> ().enabled = true ;
			// Exit speed keeps the old direction but uses the current boost factor, so a boost
			// that ended during the hop leaves at base speed.
			_physicBody.velocity = originalVelocity.normalized * currentBoostFactor * VELOCITY_FACTOR;
			StartCoroutine ("HitGround");
			yield return Yielders.Get(0.3f);
			targetTeleporter.GetComponent<CircleCollider2D> ().enabled = true;
			_isWarping = false;
		}
	}

	/// <summary>
	/// Starts a boost only if none is running, setting speed to VELOCITY_FACTOR × 2.2 (8.8 with the
	/// default 4). Every call resets the remaining time to 3 s, so repeated boosts extend it. A
	/// boost during a stain raises the factor to 2.2, after which the stain's end check finds
	/// nothing to undo.
	/// </summary>
	public void Boost () {
		if (remainingBoostTime <= 0) {
			currentBoostFactor = BOOST_FACTOR;
			Vector2 normalizedVelocity = _physicBody.velocity.normalized;
			_physicBody.velocity = new Vector2 (normalizedVelocity.x * VELOCITY_FACTOR * BOOST_FACTOR, normalizedVelocity.y * VELOCITY_FACTOR * BOOST_FACTOR);

			UnityEngine.Debug.Log ("ApplyBoost");
		}
		remainingBoostTime = BOOST_DURATION;
	}

	/// <summary>
	/// Returns the car to VELOCITY_FACTOR along its current heading.
	/// </summary>
	public void StopBoost () {
		Vector2 normalizedVelocity = _physicBody.velocity.normalized;
		_physicBody.velocity = new Vector2 (normalizedVelocity.x * VELOCITY_FACTOR, normalizedVelocity.y * VELOCITY_FACTOR);
		currentBoostFactor = 1f;
		UnityEngine.Debug.Log ("CancelBoost");

	}

	/// <summary>
	/// Has no effect while the car is already stained. Otherwise it cancels any boost and slows the
	/// car to 0.2 × VELOCITY_FACTOR (0.8 with the default) for 3.5 s, then restores base speed only
	/// if the factor is still below 1.
	/// </summary>
	public IEnumerator ApplyStainEffect () {
		if (currentBoostFactor >= 1) {
			remainingBoostTime = 0;
			currentBoostFactor = STAIN_FACTOR;
			Vector2 normalizedVelocity = _physicBody.velocity.normalized;
			_physicBody.velocity = new Vector2 (normalizedVelocity.x * VELOCITY_FACTOR * currentBoostFactor, normalizedVelocity.y * VELOCITY_FACTOR * currentBoostFactor);
			UnityEngine.Debug.Log ("ApplyStain");

			yield return Yielders.Get(STAIN_DURATION);
			if (currentBoostFactor < 1) {
				normalizedVelocity = _physicBody.velocity.normalized;
				_physicBody.velocity = new Vector2 (normalizedVelocity.x * VELOCITY_FACTOR, normalizedVelocity.y * VELOCITY_FACTOR);
				currentBoostFactor = 1;
				UnityEngine.Debug.Log ("CancelStain");
			}
		}
	}

	/// <summary>
	/// Shows the ground fumes for 1.1 s and plays the landing sound.
	/// </summary>
	public IEnumerator HitGround () {
		groundFumes.SetActive (true);

		SoundManager.Instance.PlaySound (landingSound);
		yield return Yielders.Get(1.1f);
		groundFumes.SetActive (false);
	}
}
