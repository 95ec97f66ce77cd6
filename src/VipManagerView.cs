/*
 * Lobby-side VIP controller: it keeps the lobby badge (crown sprite, progress bar, percent text)
 * in step with VipManagerModel and opens the VIP main window and pop-ups. Start binds the model,
 * subscribes to level-up, points-changed and bottom-bar hide/show events, draws the badge once and
 * sets the static instance. The badge is redrawn only while _badgeShown is true, which follows the
 * bottom bar's hide and show. Windows open through UiManager.TryShowingFullscreenWindow; when a
 * pop-up cannot open now, it is queued as a close callback on the current full-screen window so it
 * retries later.
 */
using UnityEngine;
using UnityEngine.UI;

public class VipManagerView : MonoBehaviour
{
    public Sprite[] _vipBigSprites;
    public Image _vipLobbyImage;
    public Image _progressBar;
    public Image _progressBarBackground;
    public TextBoxProxy _progressBarText;
    public Canvas _canvas;
    public VipMainWindow _mainWindow;
    public VipPopUpWindow _popUpWindow;

    bool _badgeShown = false;

    float _progressBarFilledLength;

    private VipManagerModel _model;

    public static VipManagerView instance;

    void Start()
    {
        _model = Brain.instance._vipManagerModel;

        // On a level up, shows the pop-up with the number of levels gained, then resets the
        // lobby's locked status with 0 if a lobby exists.
        _model._onVipLevelUp += (levelDiff) =>
        {
            ShowVipLevelUpPopUp(levelDiff);
            if (UILobby.instance != null)
            {
                UILobby.instance.ResetLockedStatus(0);
            }
        };

        if (_canvas != null)
        {
            _canvas.worldCamera = CameraLocator.instance._ui;
        }

        // Full bar width read once from the layout; later widths are fractions of it.
        _progressBarFilledLength = _progressBar.rectTransform.sizeDelta.x;

        // Counts the badge as visible at start, so the first UpdateVipStatusBadge call draws it.
        _badgeShown = true;

        LobbyBottomBar.instance._onHideComplete += OnBottomBarHideComplete;
        LobbyBottomBar.instance._onShowComplete += OnBottomBarShowComplete;

        UpdateVipStatusBadge();

        _model._onVipPointsAmountChanged += UpdateVipStatusBadge;

        instance = this;

        TuningDataManager.instance
            .AddOnGotTuningDataCallback(OnTuningDataLoaded);
    }

    private void OnTuningDataLoaded(TuningData data)
    {
        // This only logs when VIP is unsupported; it changes nothing else.
        if (!_model.IsVipSupported())
        {
            FC.Debug.Log(
                "VipManagerView.GotTuningData: vip is not supported, so no vip manager view for now.");
            return;
        }
    }

    public void ForceOpenVipWindow()
    {
        ShowVipMainWindow();
    }

    public void OpenVipWindow(bool fromLobbyBadge = false)
    {
        // A badge click is ignored while a full-screen window is showing; otherwise the window
        // expands from the badge image.
        if (fromLobbyBadge)
        {
            if (UiManager.instance._state == UiState.FullScreenWindow)
            {
                return;
            }
            FullScreenWindow._sExpandFromPosition = _vipLobbyImage.transform;
        }

        ShowVipMainWindow();
    }

    public void OnBottomBarHideComplete()
    {
        _badgeShown = false;
    }

    public void OnBottomBarShowComplete()
    {
        _badgeShown = true; // must be first to allow the visual updates
        UpdateVipStatusBadge();
    }

    public void UpdateVipStatusBadge()
    {
        if (!_badgeShown)
        {
            return;
        }

        int currentLevel = _model.GetCurrentLevel();

        // The sprite changes only for a level inside the sprite array; otherwise the old sprite
        // stays.
        if (currentLevel >= 0 && currentLevel < _vipBigSprites.Length)
        {
            _vipLobbyImage.sprite = _vipBigSprites[currentLevel];
        }

        float progressValue;

        // At the top level the bar is full and reads "Max"; otherwise the width and text come from
        // points in the level divided by points for the next level.
        if (currentLevel == _model.GetMaxLevel())
        {
            _progressBar.rectTransform.sizeDelta =
                new Vector2(_progressBarFilledLength, _progressBar.rectTransform.sizeDelta.y);
            _progressBarText.text = "Max";
        }
        else
        {
            progressValue =
                (float) _model.GetCurrentPointsForLevel() / (float) _model.GetPointsForNextLevel();
            float filledLength = progressValue * _progressBarFilledLength;

            // The bar is never drawn narrower than 10% of full width: with a full width of 200,
            // progress 0.03 gives 6, which is drawn as 20.
            if (filledLength < _progressBarFilledLength * 0.1f)
            {
                _progressBar.rectTransform.sizeDelta = new Vector2(_progressBarFilledLength * 0.1f,
                    _progressBar.rectTransform.sizeDelta.y);
            }
            else
            {
                _progressBar.rectTransform.sizeDelta =
                    new Vector2(filledLength, _progressBar.rectTransform.sizeDelta.y);
            }

            // Above 0.99 it shows 99% and any non-zero value below 0.01 shows 1%; exactly 0 shows
            // "0%", and 0.456 rounds to "46%".
            if (progressValue > 0.99f)
            {
                _progressBarText.text = "99%";
            }
            else if (progressValue < 0.01f && progressValue > 0f)
            {
                _progressBarText.text = "1%";
            }
            else
            {
                _progressBarText.text = Mathf.RoundToInt((progressValue * 100)).ToString("N0") + "%";
            }
        }
    }

    public Sprite GetBigSpriteForVipLevel(int level)
    {
        // An out-of-range level logs a warning and falls back to sprite 0, so the array must not
        // be empty.
        if (level >= 0 && level < _vipBigSprites.Length)
        {
            return _vipBigSprites[level];
        }
        else
        {
            FC.Debug.LogWarning("VipManagerView.GetBigSpriteForVipLevel: Not a valid level!");
            return _vipBigSprites[0];
        }
    }

    public void ShowVipMainWindow()
    {
        // Because of short-circuiting, TryShowingFullscreenWindow is called only when no main
        // window exists, so at most one window is made here.
        if (!VipMainWindow.instance && UiManager.instance.TryShowingFullscreenWindow())
        {
            Instantiate(_mainWindow);
        }
    }

    public void AnimateVipPoints()
    {
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.VIPPoints));
    }

    #region POPUPS

    public void ShowVipLevelUpPopUp(int levels)
    {
        // The retry lambda captures levels, so a deferred pop-up keeps the same level count.
        if (ShowVipPopUp(() => ShowVipLevelUpPopUp(levels)))
        {
            VipPopUpWindow.instance.SetVipPopUp(VipPopUpWindow.VipPopUpType.LEVEL_UP, levels);
        }
    }

    public void ShowGainVipPointsPopUp()
    {
        if (ShowVipPopUp(ShowGainVipPointsPopUp))
        {
            // After the pop-up is set, a fixed 100 points are added without the multiplier,
            // recorded under level_up with the current server time.
            int gainedPoint = 100;
            VipPopUpWindow.instance.SetVipPopUp(VipPopUpWindow.VipPopUpType.GAIN_POINTS, gainedPoint);
            _model.AddPointsNoMult(gainedPoint, TrackingEventSub2.level_up,
                ServerTimeManager.instance.GetServerTimeUtcNow());
        }
    }

    public void ShowFacebookSyncPopUp()
    {
        if (ShowVipPopUp(ShowFacebookSyncPopUp))
        {
            // Passes a fixed amount of 100 to the pop-up.
            VipPopUpWindow.instance.SetVipPopUp(VipPopUpWindow.VipPopUpType.FACEBOOK_CONNECT, 100);
        }
    }

    public void ShowDecayWarningPopup()
    {
        if (ShowVipPopUp(ShowDecayWarningPopup))
        {
            VipPopUpWindow.instance.SetVipPopUp(VipPopUpWindow.VipPopUpType.DECAY_WARNING, 100);
        }
    }

    private bool ShowVipPopUp(System.Action callBack = null)
    {
        // Returns true only when the pop-up is made now. Otherwise the callback is queued to run
        // when the current full-screen window closes, and the call returns false; with no current
        // window or no callback, the request is dropped.
        if (UiManager.instance.TryShowingFullscreenWindow())
        {
            Instantiate(_popUpWindow);

            return true;
        }

        if (UiManager.instance._currentFullScreenWindow == null || callBack == null)
        {
            return false;
        }

        UiManager.instance._currentFullScreenWindow.AddOnCloseCallback(callBack);

        return false;
    }
    #endregion
}
