using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Teleporter : MonoBehaviour {

    public Vector2 gridPosition {get; private set;}
    public TeleporterColor color;
    public AudioClip warpSound;

    private GameObject pairedTeleporter;

    public void Init(KeyTrackTeleporter keyInfos)
    {
        gridPosition = keyInfos.position;
        color = keyInfos.color;
    }

    /// <summary>
    /// Pairs only when exactly one other teleporter shares this color; none or two or more give
    /// false.
    /// </summary>
    public bool PairTeleporter(List<GameObject> teleporterObjects)
    {
        bool paired = false;
        foreach(GameObject teleporter in teleporterObjects)
        {
            if(teleporter.GetComponent<Teleporter>().color == color && teleporter != this.gameObject)
            {
                if(!paired)
                {
                    pairedTeleporter = teleporter;
                    paired = true;
                }
                else
                {
                    // A second match aborts, but pairedTeleporter stays set to the first one
                    // found.
                    return false;
                }
            }
        }

        if(paired)
        {
            FacePairedTeleporter();
            return true;
        }

        return false;
    }

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    void OnTriggerEnter2D(Collider2D collider) {
        BaseCarController carController = collider.gameObject.GetComponent<BaseCarController>();
        if(carController != null) {
            GetComponentInChildren<Animator>().Play("Bounce");
            // Passes the partner to the car's Bounce coroutine; null if no other one shares its color.
            carController.StartCoroutine("Bounce", pairedTeleporter);
        }
    }

    // Rotates this teleporter so that it points towards its paired teleporter.
    private void FacePairedTeleporter() {
        // Aims the local x axis at the partner.
        transform.right = pairedTeleporter.transform.position - transform.position;
    }
}
