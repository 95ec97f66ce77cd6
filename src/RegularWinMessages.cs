/*
 * Drives two win effects. The first is a floating "+amount" popup spawned from a prefab, with
 * child particles stretched to the text width. The second is a random congratulatory label with a
 * random colour gradient and random in and out tweens. Awake records the label's starting world
 * position and hides it. ShowRandom runs a coroutine that restores the label, animates it in,
 * holds it, animates it out and hides it again. The static instance is set by whichever component
 * ran Awake last.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class RegularWinMessages : MonoBehaviour {

    public static RegularWinMessages instance;

    public TextBoxProxy _text;
    public tk2dTextMesh _textMesh;
    public List<GradientColor> _textColors;
    public Transform _winAmountPrefab;
    /// <summary>
    /// Converts font size into particle X scale per character of the win text.
    /// </summary>
    public const float _magicTextMultiplier = 0.075f;

    string[] winTexts = new string[]{
      "You did it!"
    , "Good job!"
    , "Well done!"
    , "Super"
    , "Excellent!"
    , "Awesome!"
    , "Great"
    , "Insane"
    };

	private Transform _textTransform;
    private Vector3 _targetPos ;

    void Awake ()
    {
        instance = this;
        if(_text != null)
        {
            _textTransform = _text.transform;
            // Saved once here. ShowRandomCor resets the label to this position each time, so
            // leftover offsets from a previous tween do not accumulate.
            _targetPos = _textTransform.position;
            _text.gameObject.SetActive(false);
        }
    }

    public void ShowWinAmount(double amount, float particleDestroyTime = 1.6f, float destroyTime = 1f)
    {
        CreditBalance cb = LobbyTopBar.instance._creditBalance;
        // Spawns at the credit balance text position, offset by -550 on z.
        ShowWinAmount(amount, cb._textBox.transform.position + new Vector3(0,0,-550), particleDestroyTime, destroyTime);
    }

    public void ShowWinAmount(double amount, Vector3 spawnPosition, float particleDestroyTime = 1.6f, float destroyTime = 1f)
    {
        if(_winAmountPrefab != null)
        {
            Transform winAmount = Instantiate(_winAmountPrefab,spawnPosition,Quaternion.identity) as Transform;
            if(winAmount != null)
            {
                TextBoxProxy text = winAmount.GetComponent<TextBoxProxy>();
                // N0 rounds and adds group separators for the current culture, so 12345.6 becomes
                // "+12,346".
                if(text != null) text.text = "+" + amount.ToString("N0");

                // Width estimate: "+12,346" has 7 characters, so with font size 36 the X scale is
                // 7 × 36 × 0.075 / 2 = 9.45.
                float val = text.text.Length * (text._tmpro.fontSize*_magicTextMultiplier/2) ;
                ParticleSystem[] particles = winAmount.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < particles.Length; i++) {
                    particles[i].transform.localScale = new Vector3(val,1,1);
                }
                // Particles stop on their own timer, separately from the movement tween and the
                // object's destruction.
                StartCoroutine(StopParticleTimer(particles, particleDestroyTime));
                // Because the property is relative, the popup starts 200 units below its spawn
                // point and eases back up over 2s. It is destroyed destroyTime seconds after
                // arriving.
                HOTween.From(winAmount, 2f, new TweenParms()
                    .Prop("localPosition", new Vector3(0, -200, 0),true)
                    .Ease(EaseType.EaseOutCubic)
                    .OnComplete(()=>{
                        Destroy(winAmount.gameObject,destroyTime);
                    }));

                // Tweening from transparent white with a two-loop yoyo fades the text in and then
                // back out over about 2s.
                HOTween.From(text, 1f, new TweenParms()
                    .Prop("color", new Color(1,1,1,0)) 
                    .Loops(2, LoopType.Yoyo)
                    .Ease(EaseType.EaseInOutQuint));
            }
        }
    }

    public IEnumerator StopParticleTimer(ParticleSystem[] particles, float time)
    {
        yield return new WaitForSeconds(time);
        for (int i = 0; i < particles.Length; i++) {
            // If the popup has already been destroyed, its particle systems compare equal to null
            // and are skipped.
            if(particles[i] != null)
                particles[i].Stop();
        }
    }

    public void ShowRandom()
    {
        StartCoroutine(ShowRandomCor());
    }

    IEnumerator ShowRandomCor()
    {
        _text.gameObject.SetActive(true);
        // The integer form of Random.Range excludes the maximum, so every index from 0 to Length-1
        // can be picked.
        string winText = winTexts[Random.Range(0,winTexts.Length)];
        _text.text = winText;
        if(_textColors != null)
        {
            GradientColor gradient = _textColors[Random.Range(0,_textColors.Count)];
            _textMesh.color = gradient.color1;
            _textMesh.color2 = gradient.color2;
        }

        // Restores scale, position and rotation, because the previous out animation may have left
        // the scale at zero.
        _textTransform.localScale = Vector3.one;
        _textTransform.position = _targetPos; 
        _textTransform.rotation = Quaternion.identity;

        AnimateInLabel();
        // The in tween takes 0.3s and the label holds until 2s. The 0.4s wait covers the 0.3s out
        // tween, so the label hides at 2.4s.
        yield return new WaitForSeconds(2f);
        AnimateOutLabel();
        yield return new WaitForSeconds(0.4f);
        _text.gameObject.SetActive(false);
    }

    void AnimateInLabel()
    {
        float time = 0.3f;
        int numAnims = 5;
        // Yields 0 to 4. Cases 1 and 4 are the same pop-in, so that animation is chosen 2 times in
        // 5.
        int rand = Random.Range(0,numAnims);
        switch(rand){

            case 0:
                // Starts 200 units below the target and springs up to it with overshoot.
                _textTransform.position += new Vector3(0,-200,0);
                HOTween.To(_textTransform, time, new TweenParms()
                    .Prop("position", _targetPos)
                    .Ease(EaseType.EaseOutBack));
                break;
            case 1:
                _textTransform.localScale = Vector3.zero;
                HOTween.To(_textTransform, time, new TweenParms()
                    .Prop("localScale", Vector3.one)
                    .Ease(EaseType.EaseOutBack));
                break;
            case 2:
                _textTransform.localScale = new Vector3(3,3,3);
                HOTween.To(_textTransform, time, new TweenParms()
                    .Prop("localScale", Vector3.one)
                    .Ease(EaseType.EaseOutBack));
                break;
            case 3:
                // Captures both gradient colours before making them transparent, then fades each
                // back to its opaque value.
                Color c1 = _textMesh.color;
                Color c2 = _textMesh.color2;
                Color clear = _textMesh.color;
                clear.a = 0;
                Color clear2 = _textMesh.color2;
                clear2.a = 0;
                _textMesh.color = clear;
                _textMesh.color2 = clear2;
                HOTween.To(_textMesh, time, new TweenParms()
                    .Prop("color", c1)
                    .Ease(EaseType.Linear));
                HOTween.To(_textMesh, time, new TweenParms()
                    .Prop("color2", c2)
                    .Ease(EaseType.Linear));
                break;
            case 4:
                _textTransform.localScale = Vector3.zero;

                HOTween.To(_textTransform, time, new TweenParms()
                    .Prop("localScale", Vector3.one)
                    .Ease(EaseType.EaseOutBack));
                break;

        }
    }

    void AnimateOutLabel()
    {
        float time = 0.3f;

        int numAnims = 2;
        // Picks 0 or 1: shrink to zero, or fade both gradient colours to transparent.
        int rand = Random.Range(0,numAnims);
        switch(rand){
            case 0:
                HOTween.To(_textTransform, time, new TweenParms()
                    .Prop("localScale", Vector3.zero)
                    .Ease(EaseType.Linear));
                break;
            case 1:
                Color c = _textMesh.color;
                c.a = 0;
                Color c2 = _textMesh.color2;
                c2.a = 0;
                HOTween.To(_textMesh, time, new TweenParms()
                    .Prop("color", c)
                    .Ease(EaseType.Linear));
                HOTween.To(_textMesh, time, new TweenParms()
                    .Prop("color2", c2)
                    .Ease(EaseType.Linear));
                break;
        }
    }

    [System.Serializable]
    public struct GradientColor
    {
        public Color color1;
        public Color color2;
    }
}
