/*
 * Drives a jackpot celebration built from symbol sprites, fireworks and text, with HOTween
 * parameter builders for the symbol motions. Awake hides the text objects, records each symbol's
 * local start position and collapses the symbols to zero scale. It also gives each symbol its own
 * copy of its material, switched to _shader with _mask; AnimateSymbolHighlight scrolls these per
 * frame and OnDestroy destroys them. Play stores the completion callback and starts the PlayCor
 * coroutine. PlayFireworks alternates left and right particle systems until its time is up.
 */
using UnityEngine;
using System.Collections;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class JackpotEffect : MonoBehaviour
{
    public tk2dSprite[] _jackpotSymbols;
    public float _startTweenDelay;
    public float _rotationAngles;
    public float _startScaleTime;
    public float _startRotationTime;
    public float _jackpotSymbolHighlightTime;
    public float _pullIntoCenterTime;
    public bool _displayJackpotSymbolsAtEnd;
    public float _explosionTime;

    public ParticleSystem[] _leftFireworks;
    public ParticleSystem[] _rightFireworks;
    public ParticleSystem _explosionEffect;

    public bool _playOnStart;

    public Shader _shader;
    public Texture _mask;

    public TripleTextBox _newWinnerTripleText;
    public AnimationCurve _tripleTextFlyInCurve;
    public float _tripleTextFlyInTime;
    public float _tripleTextFlyOutTime;
    public float _tripleTextShowTime;
    public float _sinWaveAnimateDistance;
    public TripleTextBox _newWinnerNameTripleText;

    public SinWaveTextEffect _sinWaveText;
    public ParticleSystem[] _jackpotStarburstParticles;
    
    protected Vector3[] _originalPositions;
    protected Vector3 _originalTripleTextPosition;
    protected Action _doneCb;
    protected Material[] _symbolHighlightsMats;
    public bool _animateSymbolHighlights = true;

    void Awake()
    {
        _sinWaveText.gameObject.SetActive(false);

        _originalTripleTextPosition = _newWinnerTripleText.transform.localPosition;
        _newWinnerTripleText.gameObject.SetActive(false);
        _newWinnerNameTripleText.gameObject.SetActive(false);

        //Store off original positions to use when resetting
        _originalPositions = new Vector3[_jackpotSymbols.Length];
        for (int i = 0; i < _originalPositions.Length; ++i)
        {
            _originalPositions[i] = _jackpotSymbols[i].transform.localPosition;
        }

        for (int i = 0; i < _jackpotSymbols.Length; ++i)
        {
            // Symbols start invisible at zero scale; the scale and explosion tween settings below
            // bring them back to a scale of 1.
            _jackpotSymbols[i].transform.localScale = Vector3.zero;
        }

        // Setup highlight mats
        int count = _jackpotSymbols.Length;
        _symbolHighlightsMats = new Material[count];
        for(int i = 0; i < count; ++i)
        {
            Renderer renderer = _jackpotSymbols[i].GetComponent<Renderer>();
            // Assigning the copy back as sharedMaterial gives every symbol its own material, so
            // setting _ScrollU on one symbol leaves the others alone. DontSave keeps these runtime
            // materials out of saved scenes.
            Material mat = new Material(renderer.sharedMaterial); // Creating a new material instance for each highlight
            mat.hideFlags = HideFlags.DontSave;
            mat.shader = _shader;
            mat.SetTexture("_MaskTex", _mask);

            _symbolHighlightsMats[i] = mat;
            renderer.sharedMaterial = _symbolHighlightsMats[i];
            _jackpotSymbols[i].SetUv2 = true;
        }
    }

    void Start()
    {
        if (_playOnStart)
        {
            StartCoroutine(PlayCor(1f, "Blah blah", "Test", "123,456,789"));
        }
    }

    /// <summary>
    /// Builds settings that fly a symbol to endPos at full scale while spinning it by a random 360
    /// to 1000 degrees about Z. Beyond360 lets the rotation cover that whole angle rather than a
    /// single turn.
    /// </summary>
    private TweenParms GetExplosionMovementParams(Vector3 endPos)
    {
        TweenParms parms = new TweenParms();
        parms.Prop("localPosition", endPos);
        parms.Prop("localScale", new Vector3(1, 1, 1));

        PlugQuaternion quaternion = new PlugQuaternion(new Vector3(0, 0, UnityEngine.Random.Range(360f, 1000f)));
        quaternion.Beyond360(true);
        parms.Prop("rotation", quaternion);
        parms.Ease(Holoville.HOTween.EaseType.Linear);
        return parms;
    }

    /// <summary>
    /// Pulls a symbol toward the current local position of symbol index 1 at half scale, so
    /// _jackpotSymbols needs at least two entries.
    /// </summary>
    private TweenParms GetMoveToCenterParams(float rotationAngle)
    {
        TweenParms parms = new TweenParms();
        var endPos = _jackpotSymbols[1].transform.localPosition; //Center symbol
        parms.Prop("localPosition", endPos);
        parms.Prop("localScale", new Vector3(0.5f, 0.5f, 1));
        
        PlugQuaternion quaternion = new PlugQuaternion(new Vector3(0, 0, rotationAngle));
        parms.Prop("rotation", quaternion);
        parms.Ease(Holoville.HOTween.EaseType.EaseOutQuart);
        return parms;
    }

    /// <summary>
    /// The delay is applied only when positive, so the default of 0 starts the tween immediately.
    /// </summary>
    private TweenParms GetScaleParams(float delay = 0f)
    {
        TweenParms parms = new TweenParms();
        parms.Prop("localScale", new Vector3(1, 1, 1));
        parms.Ease(Holoville.HOTween.EaseType.EaseOutQuad);
        if (delay > 0) parms.Delay(delay);
        return parms;
    }

    /// <summary>
    /// Spins by _rotationAngles degrees about Z, with Beyond360 so values above 360 produce extra
    /// turns.
    /// </summary>
    private TweenParms GetRotationParams(float delay = 0f)
    {
        TweenParms parms = new TweenParms();
        PlugQuaternion quaternion = new PlugQuaternion(new Vector3(0, 0, _rotationAngles));
        quaternion.Beyond360(true);
        parms.Prop("rotation", quaternion);
        parms.Ease(Holoville.HOTween.EaseType.EaseOutCubic);
        if (delay > 0) parms.Delay(delay);
        return parms;
    }

    public void Play(float delay, string firstText, string winnerName, string winningsAmount, Action doneCb)
    {
        _doneCb = doneCb;
        StartCoroutine(PlayCor(delay, firstText, winnerName, winningsAmount));
    }

    /// <summary>
    /// Plays the left then the right system at each index, waiting timeBetweenFireworks after each,
    /// and stops as soon as the time limit passes. With time 1 and interval 0.25 that is about four
    /// bursts. _rightFireworks is read with the left array's indices, so it must be at least as
    /// long.
    /// </summary>
    private IEnumerator PlayFireworks(float time, float timeBetweenFireworks = 0.25f)
    {
        var endTime = Time.time + time;
        while (Time.time < endTime)
        {
            for (int i = 0; i < _leftFireworks.Length; i++)
            {
                _leftFireworks[i].Play();
                yield return new WaitForSeconds(timeBetweenFireworks);
                if (Time.time >= endTime) yield break;
                _rightFireworks[i].Play();
                yield return new WaitForSeconds(timeBetweenFireworks);
                if (Time.time >= endTime) yield break;
            }
        }
    }

    private IEnumerator PlayCor(float delay, string firstText, string winnerName, string winningsAmount)
    {
        yield return new WaitForSeconds(delay - 0.2f);
    }


    /// <summary>
    /// Sets _animateSymbolHighlights and moves the mask's U offset from 0.6 + offset by
    /// scrollModifier per second; the default -0.6 with offset 0 reaches 0.0 after one second. It
    /// optionally feeds elapsed seconds to _ColorScroll. It runs once per frame until
    /// _animateSymbolHighlights is set false.
    /// </summary>
    protected IEnumerator AnimateSymbolHighlight(Material mat, float offset, bool animateColorScroll = true, float scrollModifier = -0.6f)
    {
        _animateSymbolHighlights = true;
        float xPos = 0.6f + offset;
        float colorScrollT = 0f;
        mat.SetFloat("_ColorScroll", colorScrollT);
        while (_animateSymbolHighlights)
        {
            colorScrollT += Time.deltaTime;
            mat.SetFloat("_ScrollU", xPos);
            if(animateColorScroll) mat.SetFloat("_ColorScroll", colorScrollT); 
            xPos += Time.deltaTime * scrollModifier;
            yield return 0;
        }
    }

    void OnDestroy()
    {
        // Materials created with new are not freed along with the object, so each copy made in
        // Awake is destroyed here and its slot cleared.
        if (_symbolHighlightsMats != null)
        {
            for (int i = 0, count = _symbolHighlightsMats.Length; i < count; ++i)
            {
                if (_symbolHighlightsMats[i] != null)
                {
                    Destroy(_symbolHighlightsMats[i]);
                    _symbolHighlightsMats[i] = null;
                }
            }
        }
    }
} // class
