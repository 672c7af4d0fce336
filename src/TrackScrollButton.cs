/*
 * Scrolls the manager's arrow container while the button is held. Pointer down and up toggle a
 * flag, and each frame with the flag set, Update pushes the ScrollRect's velocity toward the top
 * or bottom.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[System.Serializable]
public class TrackScrollButton : EventTrigger {


	public ScrollDirection scrollDirection;

	private TrackGameManager gameManager;

	private bool buttonClicked = false;


    void Start () {
		gameManager = TrackGameManager.Instance;

		// Direction comes from the object name: any name containing "Up" scrolls up, and every
		// other name scrolls down.
		if (gameObject.name.Contains ("Up")) {
			scrollDirection = ScrollDirection.Up;
		} else {
			scrollDirection = ScrollDirection.Down;
		}
        
    }

    void Update () {

		if (buttonClicked) {
			// The push stops past 0.95 going up or below 0.05 going down. The clamps keep the
			// position within 0.001 to 0.999. ScrollDirection's signed value sets the sign: Up
			// gives (int)-1 × 300 = -300, and Down gives +300.
			if (scrollDirection == ScrollDirection.Up && gameManager.ArrowContainerScrollRect.verticalNormalizedPosition < 0.95f) {

				Debug.Log (gameManager.ArrowContainerScrollRect.verticalNormalizedPosition);
				gameManager.ArrowContainerScrollRect.verticalNormalizedPosition = Mathf.Max (0.001f, gameManager.ArrowContainerScrollRect.verticalNormalizedPosition);
				gameManager.ArrowContainerScrollRect.velocity = new Vector2(0f, (int)scrollDirection * 300f);
			} else if (scrollDirection == ScrollDirection.Down && gameManager.ArrowContainerScrollRect.verticalNormalizedPosition > 0.05f) {
				gameManager.ArrowContainerScrollRect.verticalNormalizedPosition = Mathf.Min (0.999f, gameManager.ArrowContainerScrollRect.verticalNormalizedPosition);
				gameManager.ArrowContainerScrollRect.velocity = new Vector2(0f, (int)scrollDirection * 300f);
			}
		}
        
    }

	public override void OnPointerDown(PointerEventData data) {
		buttonClicked = true;
	}

	public override void OnPointerUp(PointerEventData data) {
		buttonClicked = false;
	}
}
