/*
 * Touching it asks the game manager to end the game.
 */
using UnityEngine;

public class EndGameButton : MultiTouchButton {

    public override void OnTouchDown() {
		TrackGameManager.Instance.EndGameButtonPressed();
	}
}
