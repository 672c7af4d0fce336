using UnityEngine;

public class EndGameButton : MultiTouchButton {
	
	public EndGameButton(){}

    /// <summary>
    /// Passes every press straight to the manager.
    /// </summary>
    public override void OnTouchDown() {
		TrackGameManager.Instance.EndGameButtonPressed();
	}
}
