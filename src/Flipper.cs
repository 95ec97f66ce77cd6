/*
 * Emits ten particles from the assigned system on each collision, and restarts a frame-time
 * counter once at least MIN_DELAY has passed.
 */
using UnityEngine;

public class Flipper : MonoBehaviour
{
	private const float MIN_DELAY = 0.07f;

    public ParticleSystem _flipperParticles;

    private float 		_soundTimer;

    void Start()
    {
	}

    void Update()
    {
        _soundTimer += Time.deltaTime;
    }

    void OnCollisionEnter()
    {
        if (_soundTimer >= MIN_DELAY)
        {
            _soundTimer = 0;
        }

        _flipperParticles.Emit(10);
    }
}
