using UnityEngine;

/// <summary>
/// A button pressed by a touch that begins over its collider. It follows that finger until it lifts, so other fingers
/// can press other buttons at the same time.
/// </summary>
public class MultiTouchButton : MonoBehaviour {

	public int FingerId { get; private set; }
	private bool touched;

	protected virtual void Update() {
		foreach(Touch touch in Input.touches) {
			if(touched && touch.fingerId == FingerId) {
				if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
					touched = false;
					OnTouchUp();
				}
			}
			else if(!touched && touch.phase == TouchPhase.Began
					&& GetComponent<Collider2D>().OverlapPoint(Camera.main.ScreenToWorldPoint(touch.position))) {
				touched = true;
				FingerId = touch.fingerId;
				OnTouchDown();
			}
		}
	}

	/// <summary>
	/// Stops following the finger without calling OnTouchUp, for when another object takes the touch over.
	/// </summary>
	public void CancelTouch() {
		touched = false;
	}

	public virtual void OnTouchDown() {
	}

	public virtual void OnTouchUp() {
	}
}
