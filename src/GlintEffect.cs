/*
 * Shows a sprite glint that appears at a randomly chosen transform, grows, spins and shrinks, then
 * waits a random interval before repeating. Glint picks the location and starts two HOTween scale
 * tweens. While _updating is set, Update pins the object to that location and rotates it.
 * GlintComplete clears the flags and draws the next interval. Update's idle branch then counts up
 * and calls Glint again with the stored locations.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class GlintEffect : MonoBehaviour
{
    public tk2dSprite _glint;
    public AnimationCurve _rotationCurve;
    public float _rotationSpeed;
    public float _rotationTime;
    public float _growTime;
    public float _shrinkTime;
    public float _minGlintInterval;
    public float _maxGlintInterval;

    private Transform[] _locations;
    private Transform _currentLocation;
    private int _previousLocation;
    private bool _updating;
    private bool _rotating;
    private float _elapsedTime = 0f;
    private float _currentGlintInterval;
    private float _scale = 1f;

	// Use this for initialization
	void Start ()
    {        
    }

    // Update is called once per frame
    void Update()
    {
        if (_updating)
        {
            transform.position = _currentLocation.position;

            if (_rotating)
            {
                _elapsedTime += Time.deltaTime;
                // Progress across grow plus rotation time selects the speed multiplier from the
                // curve; e.g. grow 0.2 and rotation 0.8 give t = 0.5 after half a second.
                var mappedT = _elapsedTime / (_rotationTime + _growTime);

                transform.Rotate(0f, 0f, _rotationSpeed * Time.deltaTime * _rotationCurve.Evaluate(mappedT));
            }
        }
        else
        {
            _elapsedTime += Time.deltaTime;
            if (_elapsedTime > _currentGlintInterval)
            {
                Glint();
            }
        }
    }

    public void Stop()
    {
        _elapsedTime = 0f;
        _updating = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A scale of 0 or less, or null locations, keeps the stored values, which lets the repeat call
    /// from Update reuse the last set. If no locations were ever supplied, it returns right after
    /// activating the object.
    /// </summary>
    public void Glint(Transform[] locations = null, float scale = 0f)
    {
        gameObject.SetActive(true);
        if (scale > 0f) _scale = scale;

        if (locations != null) _locations = locations;
        if (_locations == null) return;        

        _updating = true;
        _rotating = true;
        _elapsedTime = 0f;
        
        int randomLocation = UnityEngine.Random.Range(0, _locations.Length);
        // Rerolls to avoid repeating the last index. Since _previousLocation starts at 0, the
        // first glint skips index 0 whenever there are several locations.
        while (randomLocation == _previousLocation && _locations.Length > 1)
        {
            randomLocation = UnityEngine.Random.Range(0, _locations.Length);
        }
        _previousLocation = randomLocation;

        _currentLocation = _locations[randomLocation];
        gameObject.SetActive(true);

        transform.localScale = Vector3.zero;        
        
        HOTween.To(transform, _growTime,
                new TweenParms().Prop("localScale", new Vector3(_scale, _scale, 1f)).Ease(EaseType.Linear).OnComplete(GrowComplete));

        // The shrink is delayed until grow and rotation time have passed, so one glint lasts grow
        // + rotation + shrink seconds.
        HOTween.To(transform, _shrinkTime,
                new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.Linear).Delay(_rotationTime + _growTime).OnComplete(GlintComplete));
    }

    private void GrowComplete(TweenEvent p_callbackData)
    {
        _rotating = true;
    }

    private void GlintComplete(TweenEvent p_callbackData)
    {
        _updating = false;
        _rotating = false;
        _elapsedTime = 0f;

        _currentGlintInterval = UnityEngine.Random.Range(_minGlintInterval, _maxGlintInterval);
    }
}
