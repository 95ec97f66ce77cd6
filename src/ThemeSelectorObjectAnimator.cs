/*
 * Animates a theme selection item. While idle it hovers and gently pulses in scale. On request it
 * opens its cover with a flip, a vertex skew, fading sprites, opening particles and a move toward
 * the screen centre. Start captures the cover and icon mesh vertices and colours plus the hover
 * origin. Animate and PlayShortAnimation set _animating, which stops the hover in Update, advances
 * the timer that AnimateCoverPerspective reads, and makes both entry points ignore further calls.
 * ResetAnimation restores the captured vertices, colours, transforms and sorting order so the item
 * can animate again.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class ThemeSelectorObjectAnimator : MonoBehaviour
{
    public GameObject _bookObject;
    public GameObject _cover;
    public GameObject _coverBack;
    public GameObject _particlesForOpeningPrefab;
    public GameObject _coverIcon;
    public GameObject _labelIcon, _labelRibbonIcon;
    public GameObject _borderSmall, _borderLarge;
    
    public float _animationTime = 3f;
    public float _coverTargetAngle = 90f;
    public float _coverVerticesPerspectiveDistance = 100f;

    private GameObject _particles;
    private Vector3[] _coverMeshVertices, _coverIconMeshVertices;
    private bool _animating = false;
    private float _timeSinceAnimationStart = 0f;
    private Color _coverInitialColor = Color.white, _coverIconInitialColor = Color.white;

    public bool _hover = true;
    public Transform _hoveringObjectTransform;
    /// <summary>
    /// Static counter shared by all instances, so successive items started alternate between phase
    /// 0 and pi.
    /// </summary>
    private static int _phaseOffsetIndex = 0;
    private float _phaseOffset;
    private Vector3 _hoveringObjectInitialPosition = new Vector3();
    private Vector3 _hoveringSpeed;
    private float _time;
    
    void Start()
    {
        if (_cover != null && _coverIcon != null)
        {
            _coverMeshVertices = GetVertices(_cover);
            _coverIconMeshVertices = GetVertices(_coverIcon);

            tk2dSprite coverSprite = _cover.GetComponent<tk2dSprite>();
            if (coverSprite != null)
            {
                _coverInitialColor = coverSprite.color;
            }
            tk2dSprite coverIconSprite = _coverIcon.GetComponent<tk2dSprite>();
            if (coverIconSprite != null)
            {
                _coverIconInitialColor = coverIconSprite.color;
            }
        }

        if (_hover)
        {
            _hoveringObjectInitialPosition = _hoveringObjectTransform.localPosition;
            _phaseOffset = (_phaseOffsetIndex++ % 2) == 0 ? 0f : Mathf.PI;
            // Each axis speed is random in -1 to 1 radians per second, giving each item its own
            // drift; a value near 0 leaves that axis almost still.
            _hoveringSpeed = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
        }
    }
    
    void Update()
    {
        // Frame time is capped at 0.33 s, so a long stall does not make the hover jump.
        _time += Mathf.Min(Time.deltaTime, 0.33f);

        if (_animating)
        {
            _timeSinceAnimationStart += Time.deltaTime;
        }
        if (!_animating && _hover && _hoveringObjectTransform != null)
        {
            // Hover
            float amount = 5f;
            Vector3 pos = _hoveringObjectInitialPosition;
            // Offsets reach up to 5 units on x and y, cosine on x and sine on y at separate
            // speeds. The scale below swings between 0.97 and 1.03.
            pos.x += amount * Mathf.Cos(_hoveringSpeed.x * _time + _phaseOffset);
            pos.y += amount * Mathf.Sin(_hoveringSpeed.y * _time + _phaseOffset);
            
            // Combined hover and scale
            float scaleAmount = 0.03f;
            float scale = 1f + scaleAmount * Mathf.Sin(_hoveringSpeed.z * _time + _phaseOffset);
            _hoveringObjectTransform.localScale = new Vector3(scale, scale, 1f);

            _hoveringObjectTransform.localPosition = pos;
        }
    }

    /// <summary>
    /// Destroys the opening particles made by PlayOpeningParticles; only the most recently created
    /// instance is held in _particles.
    /// </summary>
    public void OnDisable()
    {
        if (_particles != null)
        {
            Destroy(_particles);
        }
    }

    /// <summary>
    /// Lighter variant of Animate that only fades the cover icon to transparent over 0.4 s and
    /// spawns the particles, leaving the cover, vertices and position untouched.
    /// </summary>
    public void PlayShortAnimation()
    {
        if (_animating)
        {
            return;
        }

        _animating = true;
        _timeSinceAnimationStart = 0f;

        if (_coverIcon != null)
        {
            tk2dSprite sprite = _coverIcon.GetComponent<tk2dSprite>();
            if (sprite != null)
            {
                HOTween.To(sprite, 0.4f,
                        new TweenParms().Prop("color", new Color(0, 0, 0, 0)));
            }
            else
                Debug.LogError("sprite is null");
        }

        PlayOpeningParticles();
    }

    public void Animate()
    {
        if (_animating)
        {
            return;
        }

        _animating = true;
        _timeSinceAnimationStart = 0f;

        // Turns the cover to _coverTargetAngle about Y in three quarters of _animationTime. With 3
        // s that is a 2.25 s flip, while the skew and the move run the full 3 s.
        HOTween.To(_cover.transform, _animationTime * 0.75f,
                new TweenParms().Prop("localRotation", new Vector3(0f, _coverTargetAngle, 0f)).Ease(EaseType.Linear));

        StartCoroutine(AnimateCoverPerspective());

        PlayOpeningParticles();

        tk2dSprite sprite = _cover.GetComponent<tk2dSprite>();
        if (sprite != null)
        {
            // Half grey at half alpha; ResetAnimation restores the colour captured in Start.
            sprite.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        }
        else
            Debug.LogError("sprite is null");
        
        tk2dSprite iconSprite = _coverIcon.GetComponent<tk2dSprite>();
        if (iconSprite != null)
        {
            // Raises the icon's sorting order while it fades; ResetAnimation puts it back to 0 and
            // kills its tweens.
            iconSprite.SortingOrder = 1;

            HOTween.To(iconSprite, 0.4f,
                    new TweenParms().Prop("color", new Color(0, 0, 0, 0)));
        }
        else
            Debug.LogError("sprite is null");
        
        // Move to front and center after flip - since there is no second page in the theme slection menu
        Vector3 movePos = new Vector3(Brain._screenWidth / 2f, 384f, -300f);
        // Moves to x at half of Brain._screenWidth, y 384 and z -300, and scales by 4, both over
        // the full animation time.
        HOTween.To(_hoveringObjectTransform.transform, _animationTime,
                new TweenParms().Prop("position", movePos).Ease(EaseType.Linear));
        float scale = 4f;
        HOTween.To(_hoveringObjectTransform.transform, _animationTime,
                new TweenParms().Prop("localScale", new Vector3(scale, scale, scale)).Ease(EaseType.Linear));

        UiManager.instance.FadeFromWhite(2.5f, _animationTime);

        tk2dSprite _labelIconSprite = _labelIcon.GetComponent<tk2dSprite>();
        if (_labelIconSprite != null)
        {
            HOTween.To(_labelIconSprite, 0.4f,
                    new TweenParms().Prop("color", new Color(1, 1, 1, 0)));
        }
        
        tk2dSprite _labelRibbonIconSprite = _labelRibbonIcon.GetComponent<tk2dSprite>();
        if (_labelRibbonIconSprite != null)
        {
            HOTween.To(_labelRibbonIconSprite, 0.4f,
                    new TweenParms().Prop("color", new Color(1, 1, 1, 0)));
        }
    }
    
    public void ResetAnimation()
    {
        _animating = false;
        _timeSinceAnimationStart = 0f;

        _cover.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        tk2dSprite coverSprite = _cover.GetComponent<tk2dSprite>();
        if (coverSprite != null)
        {
            coverSprite.color = _coverInitialColor;
        }
        
        _coverIcon.SetActive(true);
        _coverIcon.transform.localEulerAngles = new Vector3(0f, 0f, 0f);

        // Writes the vertex arrays captured in Start back to the meshes, undoing the skew from
        // AnimateCoverPerspective.
        ResetVertices(_cover, ref _coverMeshVertices);
        ResetVertices(_coverIcon, ref _coverIconMeshVertices);


        tk2dSprite _labelIconSprite = _labelIcon.GetComponent<tk2dSprite>();
        if (_labelIconSprite != null)
        {
            HOTween.To(_labelIconSprite, 0.4f,
                    new TweenParms().Prop("color", new Color(1, 1, 1, 1)));
        }
        
        tk2dSprite _labelRibbonIconSprite = _labelRibbonIcon.GetComponent<tk2dSprite>();
        if (_labelRibbonIconSprite != null)
        {
            HOTween.To(_labelRibbonIconSprite, 0.4f,
                    new TweenParms().Prop("color", new Color(1, 1, 1, 1)));
        }

        _hoveringObjectTransform.localPosition = _hoveringObjectInitialPosition;
        _hoveringObjectTransform.localScale = Vector3.one;

        // Set sorting order back to original
        tk2dSprite iconSprite = _coverIcon.GetComponent<tk2dSprite>();
        iconSprite.SortingOrder = 0;
        // The icon's colour tween is killed before the captured colour is assigned, so a running
        // fade cannot overwrite it.
        HOTween.Kill(iconSprite);
        iconSprite.color = _coverIconInitialColor;
    }

    void PlayOpeningParticles()
    {
        if (_particlesForOpeningPrefab != null)
        {
            // Each call creates a new particle object parented to the hovering transform at its
            // origin. It is tweened to zero local rotation over half the animation and toward (7,
            // -3, -375) over 90% of it.
            _particles = (GameObject)Instantiate(_particlesForOpeningPrefab);
            _particles.transform.parent = _hoveringObjectTransform;
            _particles.transform.localPosition = Vector3.zero;

            HOTween.To(_particles.transform, _animationTime/2f,                
                new TweenParms().Prop("localRotation", new Vector3(0f, 0f, 0f)).Ease(EaseType.Linear));

            HOTween.To(_particles.transform, _animationTime * 0.9f,
                new TweenParms().Prop("localPosition", new Vector3(7f, -3f, -375f)).Ease(EaseType.Linear));
        }
    }

    IEnumerator AnimateCoverPerspective()
    {
        // The skew grows linearly from 0 to _coverVerticesPerspectiveDistance across
        // _animationTime, driven by the timer that Update advances; 3 s and 100 give an offset of
        // 50 at 1.5 s. Each yield waits one frame.
        while (_timeSinceAnimationStart < _animationTime)
        {
            float vOffset = 0f;
            float halfTime = _animationTime;
            vOffset = Mathf.Lerp(0f, _coverVerticesPerspectiveDistance, _timeSinceAnimationStart / halfTime);
            SetVerticesPerspectiveDistance(_cover, ref _coverMeshVertices, vOffset);
            SetVerticesPerspectiveDistance(_coverIcon, ref _coverIconMeshVertices, vOffset);

            yield return 1;
        }

        yield return null;
    }

    /// <summary>
    /// Sets vertices 1 and 3 to their captured y plus distance and leaves the rest as they are. A
    /// mesh with fewer than four vertices is written back unchanged.
    /// </summary>
    void SetVerticesPerspectiveDistance(GameObject go, ref Vector3[] vert, float distance)
    {
        if(go == null || vert == null)
        {
            return;
        }

        MeshFilter mf = go.GetComponent<MeshFilter>();
        if (mf != null)
        {
            // MeshFilter.mesh returns this object's own mesh instance, so these edits do not reach
            // other users of the shared mesh.
            Vector3[] newVertices = mf.mesh.vertices;
            
            if (newVertices.Length >= 4 && vert.Length >= 4)
            {
                newVertices[1].y = vert[1].y + distance;
                newVertices[3].y = vert[3].y + distance;
            }

            mf.mesh.vertices = newVertices;
        }
    }

    /// <summary>
    /// Mesh.vertices returns a copy, so this snapshot survives later edits to the mesh. Returns
    /// null when there is no object or no MeshFilter.
    /// </summary>
    Vector3[] GetVertices(GameObject go)
    {
        if (go != null)
        {
            MeshFilter mf = go.GetComponent<MeshFilter>();
            if (mf != null)
            {
                // Important to use vertices instead of sharedMesh.vertices as this gives the wrong vertices
                return mf.mesh.vertices;
            }
        }

        return null;
    }

    void ResetVertices(GameObject go, ref Vector3[] vert)
    {
        if(go == null || vert == null)
        {
            return;
        }

        MeshFilter mf = go.GetComponent<MeshFilter>();
        if (mf != null)
        {
            mf.mesh.vertices = vert;
        }
    }
}
