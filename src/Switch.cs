/*
 * A floor switch that opens its linked gate the first time a car enters its trigger, then shows
 * onSprite and plays a sound. Init must supply the gate before any car arrives. Reset restores
 * offSprite and rearms the switch but does not close the gate.
 */
using UnityEngine;

public class Switch : MonoBehaviour 
{
    private GameObject linkedGate;
    public bool activated;

    public Sprite onSprite;
    public Sprite offSprite;
    public AudioClip activationSound;

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    public void Init(GameObject gate)
    {
        linkedGate = gate;
        transform.position = new Vector2(transform.position.x, transform.position.y);
    }

    public void OnTriggerEnter2D(Collider2D col)
    {
        BaseCarController car = col.GetComponent<BaseCarController>();

        if(car != null)
        {
            if(!activated)
            {
                linkedGate.GetComponent<Gate>().Open();
                GetComponent<SpriteRenderer>().sprite = onSprite;
                SoundManager.Instance.PlaySound(activationSound);
                activated = true;
            }
        }
    }

    public void Reset()
    {
        GetComponent<SpriteRenderer>().sprite = offSprite;
        activated = false;
    }
}
