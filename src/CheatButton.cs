using UnityEngine;

/// <summary>
/// Counts how long it has been held, back to 0 when let go.
/// </summary>
public class CheatButton : MultiTouchButton {

	public float holdTime;
	private bool held;

	protected override void Update() {
		base.Update();
		if(held)
			holdTime += Time.deltaTime;
	}

	public override void OnTouchDown() {
		held = true;
	}

	public override void OnTouchUp() {
		held = false;
		holdTime = 0;
	}
}
