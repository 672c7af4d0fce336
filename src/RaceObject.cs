using UnityEngine;

/// <summary>
/// An obstacle, boost pad or stain on one side of a tile. It acts on any car that drives into it.
/// </summary>
public class RaceObject : MonoBehaviour {

	public RaceObjectType type;

	void OnTriggerEnter2D (Collider2D col) {
		BaseCarController _carController = col.GetComponent<BaseCarController>();

		if (_carController == null) {
			return;
		}

		switch (type) {
			case RaceObjectType.Obstacle:
				_carController.Crash();
				break;

			case RaceObjectType.Boost:
				_carController.Boost();
				break;

			case RaceObjectType.Stain:
				_carController.StartCoroutine("ApplyStainEffect");
				break;
		}
	}
}
