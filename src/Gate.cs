/*
 * A gate on a tile that crashes any car entering its trigger. Open disables its child box collider
 * and plays the open animation; Close re-enables the collider and plays the closed one. The
 * animation names are set only in Init, so Init must run before Open or Close.
 */
using UnityEngine;
public class Gate : MonoBehaviour {

	private string openAnimName;
	private string closedAnimName;
	// Use this for initialization

	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void Open () {
		GetComponentInChildren<BoxCollider2D> ().enabled = false;
		GetComponentInChildren<Animator> ().Play (openAnimName);

	}

	public void Close () {
		GetComponentInChildren<BoxCollider2D> ().enabled = true;
		GetComponentInChildren<Animator> ().Play (closedAnimName);
	}

	public void OnTriggerEnter2D(Collider2D collider){
		BaseCarController car = collider.GetComponent<BaseCarController> ();
		if (car != null) {
			car.Crash ();
		}
	}

	/// <summary>
	/// Top, Left and Bottom leave the position as it is; only Right shifts the gate by
	/// distanceFromTileCenter along x. Top and Bottom use the horizontal animations, Left and Right
	/// the vertical ones.
	/// </summary>
	public void Init(KeySwitchGate objectProperties, float distanceFromTileCenter){
		switch (objectProperties.gateLocationOnTile) {
			case GateOrientation.Top:
				transform.position = new Vector2 (transform.position.x,transform.position.y);
				openAnimName = "GateHorizonOpen";
				closedAnimName = "GateHorizonIdle";
			break;
			case GateOrientation.Left:
				transform.position = new Vector2 (transform.position.x,transform.position.y);
				openAnimName = "GateVerticalOpen";
				closedAnimName = "GateVerticalIdle";
	
			break;
			case GateOrientation.Bottom:
				transform.position = new Vector2 (transform.position.x,transform.position.y);
				openAnimName = "GateHorizonOpen";
				closedAnimName = "GateHorizonIdle";
				break;
			case GateOrientation.Right:
				transform.position = new Vector2 (transform.position.x+distanceFromTileCenter,transform.position.y);
				openAnimName = "GateVerticalOpen";
				closedAnimName = "GateVerticalIdle";
			break;

		}
	}
}
