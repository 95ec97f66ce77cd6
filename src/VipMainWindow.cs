/*
 * Full-screen window that lists every VIP level and shows progress toward the next one. BeforeShow
 * builds one info row per level from the highest down to 0, starts a scroll coroutine, sizes the
 * progress bar, sets the texts and hides the list (mask off, alpha 0). AfterShow hides the slot
 * reels, lobby masks and off-screen animations, then fades the list in over 0.5 s; Hide turns
 * those three back on. HideDelayed fades the list out over 0.2 s before calling Hide and ignores
 * repeat calls while the fade runs. The static instance is set in Awake, and VipManagerView checks
 * it to avoid opening a second window.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class VipMainWindow : FullScreenWindow
{
    #region Fields

    public Image _progressBarFill;
    public TextBoxProxy _vipPointsAmount;
    public TextBoxProxy _vipPointsPercent;
    public TextBoxProxy _subtext;
    public Image _highlightBox;

    [SerializeField] public MaxVipEnabledState[] _maxLevelEnabledState;

    public VipLevelInfoPrefab _levelInfoPrefab;
    public LayoutGroup _vipLevelInfoLayoutGroup;
    public CanvasGroup _vipLevelInfoLayoutCanvasGroup;
    public Mask _vipLevelInfoLayoutMask;
    public ScrollRect _vipLevelInfoScrollRect;
    public Canvas _canvas;
    public RectTransform _panelMain;

    public static VipMainWindow instance;

    #endregion

    #region Structs

    /// <summary>
    /// Pairs a scene object with an on or off flag for the max VIP level state.
    /// </summary>
    [System.Serializable]
    public struct MaxVipEnabledState
    {
        public GameObject _gameObject;
        public bool _enabled;
    };

    #endregion
    
    #region Inspector Properties
    
    /// <summary>
    /// Full width of the fill image as set in the prefab, read in Awake; every progress width is a
    /// fraction of it.
    /// </summary>
    private float _progressBarFilledLength;

    public override void Awake()
    {
        // Published before base.Awake runs, so the instance is set from the first moment the
        // window exists.
        instance = this;
        base.Awake();

        if (_canvas != null)
        {
            _canvas.worldCamera = CameraLocator.instance._ui;
        }

        _progressBarFilledLength = _progressBarFill.rectTransform.sizeDelta.x;
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    protected override void AfterShow()
    {
        // The three scene parts are only hidden when the window has actually been shown.
        if (_shown)
        {
            if (UILobby.instance != null)
            {
                UILobby.instance.HideAnimationMasks();
            }

            if (SlotMachine.instance != null)
            {
                SlotMachine.instance._uiManagerSlotMachine._reels.gameObject.SetActive(false);
            }

            if (OffScreenCameras.instance != null)
            {
                OffScreenCameras.instance._animationsRoot.gameObject.SetActive(false);
            }

            if (_vipLevelInfoLayoutCanvasGroup != null)
            {
                // Fades from the current alpha, which BeforeShow set to 0, up to 1 over 0.5 s, and
                // turns the mask on when the tween starts, so the list is clipped during the fade.
                DOTween.To(() => { return _vipLevelInfoLayoutCanvasGroup.alpha; },
                        x => _vipLevelInfoLayoutCanvasGroup.alpha = x, 1f, 0.5f)
                    .SetEase(Ease.Linear).SetDelay(0.0f).OnStart(() =>
                    {
                        if (_vipLevelInfoLayoutMask != null)
                            _vipLevelInfoLayoutMask.enabled = true;
                    });
            }
        }
    }

    public override void Hide(bool overrideAdvance, bool runPendingActions)
    {
        // After the base Hide, it turns back on the objects that AfterShow switched off, each one
        // null-checked.
        base.Hide(overrideAdvance, runPendingActions);

        if (UILobby.instance != null)
        {
            UILobby.instance.ShowAnimationMasks();
        }

        if (SlotMachine.instance != null)
        {
            SlotMachine.instance._uiManagerSlotMachine._reels.gameObject.SetActive(true);
        }

        if (OffScreenCameras.instance != null)
        {
            OffScreenCameras.instance._animationsRoot.gameObject.SetActive(true);
        }

    }

    protected override void BeforeShow()
    {
        base.BeforeShow();

        VipManagerModel vipManagerModel = Brain.instance._vipManagerModel;
        VipManagerView viewInstance = VipManagerView.instance;

        int maxLevel = vipManagerModel.GetMaxLevel();
        int currentLevel = vipManagerModel.GetCurrentLevel();

        // Rows are made from the highest level down, so the highest level comes first in the
        // layout; the sprite is read by index i, so _vipBigSprites needs maxLevel + 1 entries.
        // Without a layout group, each row stays unparented and an error is logged.
        for (int i = maxLevel; i >= 0; i--)
        {
            VipLevelInfoPrefab vipInfoLevelPrefab = Instantiate(_levelInfoPrefab);
            vipInfoLevelPrefab.SetVipLevelInfoPrefab(vipManagerModel, viewInstance._vipBigSprites[i], i);

            if (_vipLevelInfoLayoutGroup != null)
            {
                vipInfoLevelPrefab.transform.SetParent(_vipLevelInfoLayoutGroup.transform, false);
                vipInfoLevelPrefab.transform.localScale = Vector3.one;
            }
            else
            {
                FC.Debug.LogError("Layout group not set.");
            }
        }

        // The scroll coroutine is started before the progress values are worked out and takes
        // effect a frame later.
        StartCoroutine(ScrollToRightPosition(currentLevel, maxLevel));
        
        float current = vipManagerModel.GetCurrentPointsForLevel();
        float next = vipManagerModel.GetPointsForNextLevel();
        // Progress within the level, e.g. 250 / 1000 = 0.25, shown as "25%". Above 0.99 it shows
        // 99%, and any non-zero value below 0.01 shows 1%.
        float progressValue = current / next;

        if (progressValue > 0.99f)
        {
            _vipPointsPercent.text = "99%";
        }
        else if (progressValue < 0.01f && progressValue > 0f)
        {
            _vipPointsPercent.text = "1%";
        }
        else
        {
            _vipPointsPercent.text = Mathf.RoundToInt((progressValue * 100)).ToString("N0") + "%";
        }

        // At the top level the bar is drawn full and the percent worked out above is replaced by
        // "100%".
        if (currentLevel == vipManagerModel.GetMaxLevel())
        {
            _progressBarFill.rectTransform.sizeDelta =
                new Vector2(_progressBarFilledLength, _progressBarFill.rectTransform.sizeDelta.y);
            _vipPointsAmount.text = string.Format("MAX VIP level");
            _vipPointsPercent.text = "100%";
        }
        else
        {
            float filledLength = progressValue * _progressBarFilledLength;

            // The bar is never drawn narrower than 10% of full width: with a full width of 200,
            // progress 0.03 gives 6, which is drawn as 20.
            if (filledLength < _progressBarFilledLength * 0.1f)
            {
                _progressBarFill.rectTransform.sizeDelta = new Vector2(_progressBarFilledLength * 0.1f,
                    _progressBarFill.rectTransform.sizeDelta.y);
            }
            else
            {
                _progressBarFill.rectTransform.sizeDelta =
                    new Vector2(filledLength, _progressBarFill.rectTransform.sizeDelta.y);
            }

            // Shows the remaining points with group separators, e.g. 1000 - 250 gives "750 to next
            // VIP level".
            _vipPointsAmount.text = string.Format("{0} to next VIP level", (next - current).ToString("N0"));
        }

        // The list stays hidden and unclipped until AfterShow fades it in.
        if (_vipLevelInfoLayoutMask != null)
        {
            _vipLevelInfoLayoutMask.enabled = false;
        }

        if (_vipLevelInfoLayoutCanvasGroup != null)
        {
            _vipLevelInfoLayoutCanvasGroup.alpha = 0;
        }
    }

    /// <summary>
    /// Runs one frame after BeforeShow. Below level 5 the list scrolls to current / max, e.g. level
    /// 2 of 10 gives 0.2; from level 5 up it sits at 1, the top, where the highest levels are.
    /// </summary>
    IEnumerator ScrollToRightPosition(float currentLevel, float maxLevel)
    {
        yield return null;

        if (currentLevel < 5)
        {
            _vipLevelInfoScrollRect.verticalNormalizedPosition = currentLevel / maxLevel;
        }
        else
        {
            _vipLevelInfoScrollRect.verticalNormalizedPosition = 1;
        }
    }

    private bool _isHiding = false;

    public void HideDelayed()
    {
        // The flag is cleared only when the fade-out tween completes.
        if (_isHiding)
        {
            return;// ignore the double click on close button
        }

        _isHiding = true;
        
        if (_vipLevelInfoLayoutCanvasGroup != null)
        {
            // Fades the list to 0 over 0.2 s, then clears the flag, turns the mask off and hides
            // the window.
            DOTween.To(() => { return _vipLevelInfoLayoutCanvasGroup.alpha; },
                x => _vipLevelInfoLayoutCanvasGroup.alpha = x, 0f, 0.2f)
                .SetEase(Ease.Linear).OnComplete(() =>
                {
                    _isHiding = false;
                    
                    if (_vipLevelInfoLayoutMask != null)
                        _vipLevelInfoLayoutMask.enabled = false;
                    Hide();
                });
        }
    }

    protected override void BeforeClose()
    {
        base.BeforeClose();
    }

    #endregion
}
