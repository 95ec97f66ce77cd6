/*
 * Drives a vertical fill bar whose shader colors the sprite up to a percent, moving trailing
 * particles with it and scaling gem glow and sparkle emission. AnimateToPercent stores the target
 * in _percent and tweens _currentPercent, whose per-step callback feeds the material and
 * particles; a tween that completes at zero resets the bar. AnimateToCenter waits for that tween,
 * launches a fireball toward _targetPosition and plays a frenzy effect, which
 * StopFrenzyFxParticles or ResetAnimation turn off. Blinking particles are separate state that any
 * new fill clears.
 */
using UnityEngine;
using System.Collections;

public class FrenzyBar : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened bar.
    /// </summary>
    public static FrenzyBar instance;

    public tk2dSprite _animatedSprite;

    public ParticleSystem _particles;
    public ParticleSystem _idleParticles;
    public ParticleSystem _blinkingParticles;

    /* gem glow and sparkles */
    public ParticleSystem _gemSparklesParticles;
    public ParticleSystem _gemGlowParticles;

    /// <summary>
    /// UpdateGemParticles lerps between these emission rates by _percent: an empty bar gives the
    /// minimum and a full bar the maximum.
    /// </summary>
    private float _gemSparklesMinEmission = 0.0f;
    private float _gemSparklesMaxEmission = 0.7f;
    private float _gemGlowMinEmission = 5.0f;
    private float _gemGlowMaxEmission = 80.0f;

    public tk2dSprite _gemSprite;

    /// <summary>
    /// Target fill from 0 to 1; _currentPercent holds the animated value shown on screen.
    /// </summary>
    public float _percent = 0.0f;
    private Material _material;
    public Vector3 _targetPosition;
    public Vector3 _winareaPosition;
    /// <summary>
    /// Fill height in local units; percent times this places the particles and the fill position,
    /// so 0.5 gives 255.
    /// </summary>
    public float _height = 510;
    public Color _particlesColor;
    public Transform _fireballStart;

    public GameObject _fireballStartParticlesPrefab;
    public GameObject _fireballEndParticlesPrefab;
    public GameObject _frenzyModeFxPrefab;
    public GameObject _fireballPrefab;
    public GameObject _winareaParticlesPrefab;

    /// <summary>
    /// Running fill tween, completed before a new one starts so two tweens never drive
    /// _currentPercent at once.
    /// </summary>
    private Holoville.HOTween.Tweener _percentTweener;
    private Vector3 _initialPosition;
    /// <summary>
    /// Seconds for a full empty-to-full fill; shorter moves take proportionally less time.
    /// </summary>
    private float _animationTime = 3.0f;

    /// <summary>
    /// Duration of the last fill tween, reused as the delay before the fireball in AnimateToCenter.
    /// </summary>
    private float _currentAnimationTime;

    /// <summary>
    /// Frenzy effect instance, created once from the prefab and reused afterwards.
    /// </summary>
    private ParticleSystem _frenzyModeFx;

    public tk2dSprite _fadeSprite;

    private bool _isBlinking = false;

    #region UnityMethods

    private void Awake() 
    {      
        instance = this;

        if (_gemSprite != null)
        {
            // Dimmed gray that matches the empty-bar gem color set in AnimateToPercent.
            _gemSprite.color = new Color(0.6f, 0.6f, 0.6f, 1f);
        }
    }

    void OnDestroy()
    {
    }

    void Start()
    {
        if ((_animatedSprite != null) && (_animatedSprite.GetComponent<Renderer>() != null))
        {
            // Swaps in the shader that reads _ColorPercent and _SpriteHeight; accessing material
            // gives this renderer its own copy, so other sprites keep their shader.
            _animatedSprite.GetComponent<Renderer>().material.shader = Shader.Find("tk2d/BlendVertexColorBlackPercent");
            _material = _animatedSprite.GetComponent<Renderer>().material;
        }
        SetMaterialSpriteHeight(_height);
        SetMaterialPercent(_percent);
        UpdateGemParticles();

        _initialPosition = transform.localPosition;

        ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in particleSystems)
        {
            // Blinking particles keep their own color, and every other child system takes
            // _particlesColor.
            if (ps == _blinkingParticles)
            {
                continue;
            }

            ps.startColor = _particlesColor;
        }
    }

    #endregion

    #region PublicMethods

    /// <summary>
    /// HOTween tweens this property by its name string, so renaming it breaks the fill animation.
    /// </summary>
    public float _currentPercent
    {
        set;
        get;
    }

    public void AnimateToPercent(float percent)
    {
        // Targets above 1 are clamped to a full bar.
        if (percent >= 1f)
        {
            percent = 1f;
        }

        // Skips a full-to-full request and any request equal to the current target, so no
        // zero-length tween starts.
        if ((_percent >= 1f) && (percent >= 1f))
        {
            return;
        }

        if (percent == _percent)
        {
            return;
        }

        float oldPercent = _percent;
        _percent = percent;

        // Only the transition into full dims the overlay, to half-transparent black over 0.2
        // seconds.
        if ((oldPercent != 1f) && (_percent == 1f))
        {
            Fade(0.2f, 0f, new Color(0f, 0f, 0f, 0.5f));
        }

        if (_gemSprite != null)
        {
            if (percent == 0f)
            {
                _gemSprite.color = new Color(0.6f, 0.6f, 0.6f, 1f);
            }
            else
            {
                // The gem brightens linearly: 0.6 gray at empty, 0.8 at half, white at full.
                _gemSprite.color = new Color(0.6f + 0.4f * percent, 0.6f + 0.4f * percent, 0.6f + 0.4f * percent, 1f);
            }
        }
        
        if (_percentTweener != null)
        {
            // Completing jumps _currentPercent to the old target, so the new tween starts from
            // where the previous one would have ended.
            _percentTweener.Complete();
            _percentTweener = null;
        }

        if (_percent != 0)
        {
            if (_idleParticles != null)
            {
                _idleParticles.Play();
            }
        }  

        // Duration scales with distance: going from 0.2 to 0.5 takes 0.3 times 3, or 0.9 seconds.
        _currentAnimationTime = Mathf.Abs(oldPercent - _percent) * _animationTime;
        _percentTweener = Holoville.HOTween.HOTween.To(this, _currentAnimationTime, 
            new Holoville.HOTween.TweenParms()                                            
                        .Prop( "_currentPercent", percent ) 
                        .OnUpdate( PercentAnimUpdate )
                        .OnComplete( PercentAnimComplete )
                        .Ease(Holoville.HOTween.EaseType.EaseInSine )
                        );

        if (_isBlinking)
        {
            StopBlinking();
        }

        PlayParticles();

    }

    /// <summary>
    /// Returns the bar to empty without a tween. It reactivates the bar, zeroes both percents,
    /// parks the particles at the origin, restores the start position and stops the frenzy effect.
    /// </summary>
    public void ResetAnimation()
    {
        gameObject.SetActive(true);
        _percent = 0f;
        _currentPercent = 0f;
        SetMaterialPercent(_percent);
        StopParticles();
        UpdateGemParticles();
        MoveParticlesTo(Vector3.zero);
        transform.localPosition = _initialPosition;

        StopFrenzyFxParticles();
    }

    public void AnimateToCenter()
    {
        // Uses the last fill duration as the delay, so calling this right after AnimateToPercent
        // launches the fireball once the fill finishes.
        StartCoroutine(AnimateToCenterCor( _currentAnimationTime ));
    }

    /// <summary>
    /// Sequence: start particles at the launch point, the fireball 0.2 seconds later, then after a
    /// further second clear the overlay and play the frenzy effect.
    /// </summary>
    private IEnumerator AnimateToCenterCor( float delay )
    {
        yield return new WaitForSeconds(delay);

        StartFireball(_fireballStart.transform.position);
        yield return new WaitForSeconds(0.2f);

        GameObject _fireball = (GameObject)GameObject.Instantiate(_fireballPrefab, _fireballStart.transform.position, Quaternion.identity);
        if (_fireball != null)
        {
            _fireball.transform.parent = _fireballStart.transform.parent; 
            ParticleSystem ps = _fireball.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ps.Play();
            }

            // Target depth is set 500 below the bar's starting local z.
            _targetPosition.z = _initialPosition.z - 500;

            Holoville.HOTween.HOTween.To(_fireball.transform, 0.3f,
                new Holoville.HOTween.TweenParms()
                            .Prop("position", _targetPosition)
                            .OnComplete(MoveToCenterAnimComplete)
                            .Ease(Holoville.HOTween.EaseType.EaseInSine)
                            );

            // Destroyed 0.4 seconds after spawning, just after the 0.3-second flight whose
            // completion spawns the end particles.
            GameObject.Destroy(_fireball, 0.4f);
        }

        yield return new WaitForSeconds(1f);
        Fade(0.2f, 0f, new Color(0f, 0f, 0f, 0f));

        PlayFrenzyFxParticles();
    }

    #endregion

    #region Animations

    /// <summary>
    /// Called on every tween step. With _currentPercent at 0.5, half the sprite is drawn and the
    /// particles move to (0, 255, -20) at the default height.
    /// </summary>
    private void PercentAnimUpdate()
    {
        SetMaterialPercent(_currentPercent);
        MoveParticlesTo(new Vector3(0, _height * _currentPercent, -20));
        UpdateGemParticles();
    }

    private void PercentAnimComplete()
    {
        // Main particles trail only while the fill moves; idle particles keep running unless the
        // bar ends empty or full.
        StopParticles();

        if ((_percent == 0) || (_percent >= 1))
        {
            if (_idleParticles != null)
            {
                _idleParticles.Stop();
            }
        }

        if (_percent == 0)
        {
            // Reaching zero through a tween fully resets the bar, including the frenzy effect.
            ResetAnimation();
        }
    }

    private void MoveToCenterAnimComplete()
    {
        _targetPosition.z = -99;

        EndFireball(_targetPosition);
    }

    #endregion

    #region HelperMethods

    private void SetMaterialPercent(float val)
    {
        if (_material != null)
        {
            _material.SetFloat("_ColorPercent", val);
        }
    }

    private void SetMaterialSpriteHeight(float val)
    {
        if (_material != null)
        {
            _material.SetFloat("_SpriteHeight", val);
        }
    }

    private void PlayParticles()
    {
        if (_particles != null)
        {
            _particles.Play();
        }
    }

    private void StopParticles()
    {
        if (_particles != null)
        {
            _particles.Stop();
        }
    }

    private void MoveParticlesTo(Vector3 pos)
    {
        if (_particles != null)
        {
            _particles.transform.localPosition = pos;
            _idleParticles.transform.localPosition = pos;
        }
    }

    private void UpdateGemParticles()
    {
        if (_gemGlowParticles != null)
        {
            // Uses the target _percent, not the animated value, so emission steps straight to the
            // new level; at 0.5, glow is 42.5 and sparkles 0.35.
            _gemGlowParticles.emissionRate = Mathf.Lerp(_gemGlowMinEmission, _gemGlowMaxEmission, _percent);
        }

        if (_gemSparklesParticles != null)
        {
            _gemSparklesParticles.emissionRate = Mathf.Lerp(_gemSparklesMinEmission, _gemSparklesMaxEmission, _percent);
        }
    }

    private void StartFireball(Vector3 position)
    {
        if (_fireballStartParticlesPrefab != null)
        {
            GameObject fireball = (GameObject)GameObject.Instantiate(_fireballStartParticlesPrefab, position, Quaternion.identity);
            if (fireball != null)
            {
                fireball.transform.parent = _fireballStart.transform.parent; 
            }
        }
    }

    private void EndFireball(Vector3 position)
    {
        if (_fireballEndParticlesPrefab != null)
        {
            GameObject fireball = (GameObject)GameObject.Instantiate(_fireballEndParticlesPrefab, position, Quaternion.identity);
            if (fireball != null)
            {
                fireball.transform.parent = _fireballStart.transform.parent;

                // Keeps the instantiated depth but snaps x and y to the target.
                Vector3 tmpPos = fireball.transform.position;
                tmpPos.x = _targetPosition.x;
                tmpPos.y = _targetPosition.y;
                fireball.transform.position = tmpPos;
            }
        }
    }

    private void Fade(float time, float delay, Color targetColor)
    {
        if (_fadeSprite == null)
        {
            return;
        }
        Holoville.HOTween.HOTween.To(_fadeSprite, time, new Holoville.HOTween.TweenParms()
                        .Prop( "color", targetColor )
                        .Delay( delay )
                        );
    }

    public void PlayFrenzyFxParticles()
    {
        // Reuses the cached instance; the prefab is instantiated only the first time.
        if (_frenzyModeFx != null)
        {
            _frenzyModeFx.Play();

            FrenzyModeGlowController glow = _frenzyModeFx.GetComponent<FrenzyModeGlowController>();
            if (glow != null)
            {
                glow.StartGlowing();
            }
        }
        else if (_frenzyModeFxPrefab != null)
        {
            GameObject frenzyModeFx = (GameObject)GameObject.Instantiate(_frenzyModeFxPrefab);
                       
            if (frenzyModeFx != null)
            {
                frenzyModeFx.transform.parent = transform;

                Vector3 tmpPos = frenzyModeFx.transform.position;
                tmpPos.x = _targetPosition.x;
                tmpPos.y = _targetPosition.y;
                // World z is raised by 180, then x and y move to the reels when a slot machine
                // exists; the local z of -200 set afterwards decides the final depth.
                tmpPos.z += 180;

				frenzyModeFx.transform.position = tmpPos;

				if ( SlotMachine.instance != null )
				{
					Vector3 pos = SlotMachine.instance._uiManagerSlotMachine._reels.position;
					tmpPos.x = pos.x;
					tmpPos.y = pos.y;

                    frenzyModeFx.transform.position = tmpPos;
				}
				
				Vector3 local = frenzyModeFx.transform.localPosition;
				local.z = -200f;
				frenzyModeFx.transform.localPosition = local;

                _frenzyModeFx = frenzyModeFx.GetComponent<ParticleSystem>();

                if (_frenzyModeFx != null)
                {
                    _frenzyModeFx.Play();

                    FrenzyModeGlowController glow = _frenzyModeFx.GetComponent<FrenzyModeGlowController>();
                    if (glow != null)
                    {
                        glow.StartGlowing();
                    }
                }
            }
        }
        else
        {
            Debug.LogError("Frenzy fx not set.");
        }
    }

    public void StopFrenzyFxParticles()
    {
        if (_frenzyModeFx != null)
        {
            FrenzyModeGlowController glow = _frenzyModeFx.GetComponent<FrenzyModeGlowController>();
            if (glow != null)
            {
                glow.StopGlowing();
            }

            _frenzyModeFx.Stop();

            // Disabling the light controllers stops their per-frame updates as well as the
            // particles.
            FrenzyModeLightController[] lights = _frenzyModeFx.GetComponentsInChildren<FrenzyModeLightController>();
            foreach (FrenzyModeLightController light in lights)
            {
                light.enabled = false;
            }
        }
    }

    public void PlayFreeSpinsAnimation()
    {
        PlayFrenzyFxParticles();
    }

    public void StopFreeSpinsAnimation()
    {
        StopFrenzyFxParticles();
    }

    private void AnimateWinareaParticles()
    {
        if (_winareaParticlesPrefab != null)
        {
            GameObject winareaParticles = (GameObject)GameObject.Instantiate(_winareaParticlesPrefab, _winareaPosition, Quaternion.identity);
            if (winareaParticles != null)
            {
                winareaParticles.transform.parent = this.transform;

                Vector3 tmpPos = winareaParticles.transform.position; 
                Holoville.HOTween.HOTween.To(winareaParticles.transform, 0.4f,
                    new Holoville.HOTween.TweenParms()
                                .Prop("localPosition", new Vector3(0, _height * _percent, tmpPos.z))
                                .Ease(Holoville.HOTween.EaseType.Linear)
                                );
            }
        }        
    }

    public void StartBlinking(int speed = 0)
    {
        // Blinking starts only on a non-empty bar and is not restarted while already active.
        if (!_isBlinking && _percent != 0)
        {
            _isBlinking = true;
            if (_blinkingParticles != null)
            {
                // Speed 0 plays at 0.8 and speed 1 at 1.2; any other value keeps the previous
                // playback speed.
                if( speed == 0 ) {
                    _blinkingParticles.playbackSpeed = 0.8f;
                }

                if( speed == 1 ) {
                    _blinkingParticles.playbackSpeed = 1.2f;
                }
                
                _blinkingParticles.Play();
            }
        }
    }

    public void StopBlinking()
    {
        if (_isBlinking)
        {
            _isBlinking = false;
            if (_blinkingParticles != null)
            {
                _blinkingParticles.Stop();
            }
        }
    }

    public Vector3 FillPosition()
    {
		// Top of the fill in world space: at 0.5 the local point (0, 255, 0) is transformed by the
		// bar's transform.
		Vector3 pos = new Vector3(0, _height * _percent, 0);

        return this.transform.TransformPoint(pos);
    }

    #endregion
}
