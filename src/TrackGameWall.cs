/*
 * Calls Crash on any car whose collider enters the wall's trigger; isCorner and orientationName
 * are not read here.
 */
using UnityEngine;

public class TrackGameWall : MonoBehaviour {

	public bool isCorner ;

	public string orientationName;

	void Start () {
		
	}

    void Update () {
        
    }

    void OnTriggerEnter2D (Collider2D col) {

		BaseCarController _carController = col.GetComponent<BaseCarController>();

		if (_carController != null) {

			_carController.Crash();

		} else {
			return;
		}
	}
}
