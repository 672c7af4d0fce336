using UnityEngine;

/// <summary>
/// An object that a given finger drags: it sits under that finger every frame until the finger lifts.
/// </summary>
public class MultiTouchDragableObject : MonoBehaviour {

	public bool IsLock;
	private int fingerId;
	private bool dragging;

	public void NewTouch(int touchFingerId) {
		if(IsLock)
			return;
		fingerId = touchFingerId;
		dragging = true;
		OnTouchDown();
	}

	protected virtual void Update() {
		if(!dragging)
			return;
		foreach(Touch touch in Input.touches) {
			if(touch.fingerId != fingerId)
				continue;
			Vector3 fingerPosition = Camera.main.ScreenToWorldPoint(touch.position);
			transform.position = new Vector3(fingerPosition.x, fingerPosition.y, transform.position.z);
			if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
				dragging = false;
				OnTouchUp();
			}
		}
	}

	public virtual void OnTouchDown() {
	}

	public virtual void OnTouchUp() {
	}
}
