/*
 * Fades a uGUI Image in and out in response to UiManager's black-screen event. Awake starts a
 * coroutine that waits for UiManager to exist and then subscribes, and OnDestroy unsubscribes. A
 * fade-out enables the image and tweens it to _fadeOutColor. A fade-in tweens back to _fadeInColor
 * and then disables the image.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Holoville.HOTween;

public class uGUIFadeController : MonoBehaviour
{
    public Image _fadeView;
    public Color _fadeInColor = new Color(0, 0, 0, 0);
    public Color _fadeOutColor = new Color(0, 0, 0, 3);
    public float _fadeInDuration = 0.3f;
    public float _fadeOutDuration = 0.65f;

    #region Unity overrides

    void Awake()
    {
        if (_fadeView == null)
        {
            FC.Debug.LogError("[uGUIFadeController] Fade view must not be null");
        }

        StartCoroutine(SubscribeUIManagerEvts());
    }

    void OnDestroy()
    {
        if (UiManager.instance != null)
        {
            UiManager.instance._onBlackScreenChanged -= OnFadeChanged;
        }
    }

    #endregion

    #region Private functions

    IEnumerator SubscribeUIManagerEvts()
    {
        while(UiManager.instance == null)
        {
            // Polls every 0.2 s, so the subscription can lag UiManager's creation by up to that
            // long.
            yield return new WaitForSeconds(0.2f);
        }
        UiManager.instance._onBlackScreenChanged += OnFadeChanged;
        yield return 0;
    }
    
    protected void OnFadeChanged(bool isFadedOut)
    {
        if (isFadedOut)
        {
            // The image is enabled before tweening because the fade-in path leaves it disabled.
            _fadeView.enabled = true;
            HOTween.To(_fadeView, _fadeOutDuration, new TweenParms().Prop("color", _fadeOutColor));
        }
        else
        {
            // Coroutines cannot start on an inactive GameObject, so an inactive object jumps
            // straight to the faded-in state.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(FadeIn());
            }
            else
            {
                _fadeView.color = _fadeInColor;
                _fadeView.enabled = false;
            }
        }
    }

    private IEnumerator FadeIn()
    {
        // Waits for the color tween to finish before disabling the image, so the fade stays
        // visible for its full duration.
        yield return StartCoroutine(
            HOTween.To(_fadeView, 
                       _fadeInDuration, 
                       new TweenParms().Prop("color", 
                                             _fadeInColor)).WaitForCompletion());
        _fadeView.enabled = false;
        yield return 0;
    }

    #endregion
}
