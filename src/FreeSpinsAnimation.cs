/*
 * Plays a particle effect during free spins. On the first play it spawns the effect from
 * _animationPrefab under this object; later plays reuse the stored ParticleSystem. Stopping halts
 * the glow and particles and disables child light controllers, but keeps the spawned object for
 * the next play.
 */
using UnityEngine;

public class FreeSpinsAnimation : MonoBehaviour {
	public static FreeSpinsAnimation instance;
	public GameObject _animationPrefab;

	private ParticleSystem _frenzyModeFx;

	public Vector3 _targetPosition;
	
	void Awake() {
		instance = this;
	}

	void OnDestroy() {
	}

	void Start() {
	}

	public void PlayFreeSpinsAnimation () {
		// The reuse path restarts the particles and glow without moving the object again.
		if (_frenzyModeFx != null) {
			_frenzyModeFx.Play();
			FrenzyModeGlowController glow = _frenzyModeFx.GetComponent<FrenzyModeGlowController>();
			if (glow != null) {
				glow.StartGlowing();
			}
		} else if (_animationPrefab != null) { 
			GameObject spawned = Instantiate(_animationPrefab) as GameObject;
			if (spawned != null) {
				// The parent is set first, and the position set afterwards is in world space.
				spawned.transform.parent = transform;
				Vector3 pos = spawned.transform.position;
				pos.x = _targetPosition.x;
				pos.y = _targetPosition.y;
				pos.z += 180; // closer to reel
				spawned.transform.position = pos;
				// When a SlotMachine exists, its reel position and z 0 replace the placement made
				// just above.
				if (SlotMachine.instance != null) {
					Vector3 reelPos = SlotMachine.instance._uiManagerSlotMachine._reels.position;
					pos.x = reelPos.x;
					pos.y = reelPos.y;
					pos.z = 0; // this is so we can see the side particles with the bonus game camera far clip up close to the reel
					spawned.transform.position = pos;
				}
				// Stored only if the prefab root has a ParticleSystem. Otherwise _frenzyModeFx
				// stays null and the next play spawns another copy.
				_frenzyModeFx = spawned.GetComponent<ParticleSystem>();
				if (_frenzyModeFx != null) {
					_frenzyModeFx.Play();
					FrenzyModeGlowController glow = _frenzyModeFx.GetComponent<FrenzyModeGlowController>();
					if (glow != null) {
						glow.StartGlowing();
					}
				}
			}
		} else {
			Debug.LogError("Frenzy fx not set.");
		}
	}

	public void StopFreeSpinsAnimation() {
		if (_frenzyModeFx == null) return;
		var glow = _frenzyModeFx.GetComponent<FrenzyModeGlowController>();
		if (glow != null) {
			glow.StopGlowing();
		}
		_frenzyModeFx.Stop();
		var lightControllers = _frenzyModeFx.GetComponentsInChildren<FrenzyModeLightController>();
		foreach (var lc in lightControllers) {
			lc.enabled = false;
		}
	}
}
