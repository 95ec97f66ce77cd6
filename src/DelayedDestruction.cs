/*
 * Destroys its own GameObject _delay seconds after Start, two seconds by default.
 */
using UnityEngine;

public class DelayedDestruction : MonoBehaviour {

    public float _delay = 2.0f;
	
	void Start () {
	    Destroy(gameObject, _delay);
	}
}
