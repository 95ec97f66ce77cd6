/*
 * Runs a group of particle systems as one hit effect. Play starts them all, and Update stops them
 * once 0.8 seconds pass without a further Play call.
 */
using UnityEngine;



public class CoinHitAnimation : MonoBehaviour
{
  public ParticleSystem[] _particles;

  private const float _CD_TIMER_DELTA = 0.8f;
  private float _cdTimer = 0;

  private bool _isPlaying;

  [HideInInspector]
  public Transform _t;



  private void Awake()
  {
    _t = transform;
  }



  private void Update()
  {
    // Play at 3.0s and again at 3.5s moves the stop from 3.8s to 4.3s.
    if (_isPlaying && Time.time - _cdTimer >= _CD_TIMER_DELTA)
    {
      Stop();
    }
  }



  public void Play()
  {
    // Bump up the cooldown timer.
    if (_isPlaying)
    {
      _cdTimer = Time.time;

      return;
    }

    foreach (ParticleSystem ps in _particles)
    {
      ps.Play();
    }

    _cdTimer = Time.time;
    _isPlaying = true;
  }



  public void Stop(bool immidately = false)
  {
    _isPlaying = false;

    foreach (ParticleSystem ps in _particles)
    {
      ps.Stop();

      if (immidately)
      {
        ps.Clear();
      }
    }
  }

}
