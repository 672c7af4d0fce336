/*
 * Touching it starts the race unless one is already running.
 */
using UnityEngine;

public class CarButton : MultiTouchButton {

	public override void OnTouchDown() {
		if(!TrackGameManager.Instance._raceStarted) {
			TrackGameManager.Instance.StartButtonPressed();
		}
	}
}
