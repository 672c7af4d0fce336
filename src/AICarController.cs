using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The computer car of a competition: it follows the level's route instead of the player's slots.
/// </summary>
public class AICarController : BaseCarController {

	private List<ArrowDirection> directions;
	private int currentDirectionIndex;
	private ArrowContainer turnInput;

	private static readonly Vector2[] DIRECTION_VECTORS = { new Vector2 (0, 1), new Vector2 (1, 0), new Vector2 (0, -1), new Vector2 (-1, 0) };
	private static readonly float[] DIRECTION_ROTATIONS = { 0f, -90f, 180f, 90f };

	public void InitInputs (List<ArrowDirection> aiDirections) {
		directions = aiDirections;
		currentDirectionIndex = 0;
	}

	public override void Spawn () {
		isComputer = true;
		base.Spawn ();
		// The player's car takes the lane half a unit left and up of the start; this one the other.
		transform.position = new Vector2 (transform.position.x + 0.5f, transform.position.y - 0.5f);
		currentDirectionIndex = 0;
	}

	public override void ChangeDirection (TrackGameTile collidedTile) {
		if (directions == null || currentDirectionIndex >= directions.Count) {
			StartCoroutine ("StopMoving", 0.3f);
			return;
		}

		ArrowDirection direction = directions [currentDirectionIndex];
		currentDirectionIndex++;

		// Kept on an object of its own, away from the car's collider, which the dragged arrows
		// would take for a slot.
		if (turnInput == null) {
			turnInput = new GameObject ("AITurnInput").AddComponent<ArrowContainer> ();
		}
		turnInput.arrowDirection = DIRECTION_VECTORS [(int)direction];
		turnInput.arrowRotation = DIRECTION_ROTATIONS [(int)direction];
		queuedInput = turnInput;

		if (ShouldWaitToTurn (turnInput.arrowDirection)) {
			isWaitingToTurn = true;
			return;
		}
		// A turn that need not wait is the queued turn applied at once.
		PerformLateTurn (collidedTile);
	}
}
