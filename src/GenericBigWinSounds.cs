/*
 * Plays a win sound chosen by how many times the bet a win pays, for ordinary spins, the end of
 * free spins and minigame prizes. Awake subscribes to SlotMachine and BigWinText events, which
 * OnDestroy removes. Awake also builds the combined list: global defaults first, then this
 * machine's own sounds. The playing AudioSource is kept so that a new spin, a click on the big-win
 * text or disabling the machine can fade it out.
 */
using UnityEngine;
using System.Collections.Generic;

public class GenericBigWinSounds : MonoBehaviour
{
    private SlotMachine _slotMachine;
    private BigWinText _bigWin;
    private AudioSource _bigWinMusicSource;
    private AudioSource _normalWinMusicSource;

    private const float _musicFadedVolume = 0.01f;
    private RangedSound[] _allNormalBigWinSounds;

    /// <summary>
    /// _end is an exclusive upper limit on the win as a multiple of the last bet. -1 matches any
    /// multiple, so an entry with -1 catches every win that reaches it in the list.
    /// </summary>
    [System.Serializable]
    public class RangedSound
    {
        public FCSoundClip _clip;
        public float _end = -1f;
    }

    public RangedSound[] _machineSpecialWinSounds;
    public bool _playSoundOnFreeSpinsAvailable = false;

    private bool _musicFaded;

    private void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _bigWin = BigWinText.instance;

        _slotMachine.OnBeforeDisable += OnBeforeDisable;
        _slotMachine.OnResetForSpin += OnResetForSpin;
        _slotMachine.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
        _slotMachine.OnEndFreeSpins += OnEndFreeSpins;
        _slotMachine.OnEndMinigame += OnEndMinigame;
        _slotMachine.ShouldPlayWinAccents += ShouldPlayWinAccents;

        _bigWin.ShouldPlayBigWinSound += BigWinShouldPlayBigWinSound;
        _bigWin.OnStopScoreAnimation += BigWinOnStopScoreAnimation;
        _bigWin.OnUserClicked += BigWinOnUserClicked;


        // Create an array that makes a runtime combination of the default ranged sounds which are auto inserted on everything
        RangedSound[] defaultBigWinSounds = AudioPlayer.instance._globalAudio._rangedBigWinSounds;
        List<RangedSound> allBigWinSounds = new List<RangedSound>();
        allBigWinSounds.AddRange(defaultBigWinSounds);
        // Order matters because GetRangedSound returns the first match: a default entry matches
        // before any machine entry that covers the same multiple.
        allBigWinSounds.AddRange(_machineSpecialWinSounds);
        _allNormalBigWinSounds = allBigWinSounds.ToArray();
    }

    private void OnDestroy()
    {
        _slotMachine.OnBeforeDisable -= OnBeforeDisable;
        _slotMachine.OnResetForSpin -= OnResetForSpin;
        _slotMachine.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
        _slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
        _slotMachine.OnEndMinigame -= OnEndMinigame;
        _slotMachine.ShouldPlayWinAccents -= ShouldPlayWinAccents;

        _bigWin.ShouldPlayBigWinSound -= BigWinShouldPlayBigWinSound;
        _bigWin.OnStopScoreAnimation -= BigWinOnStopScoreAnimation;
        _bigWin.OnUserClicked -= BigWinOnUserClicked;
    }

    /// <summary>
    /// Answers false to the slot machine's win-accent query.
    /// </summary>
    private bool ShouldPlayWinAccents()
    {
        return false;
    }

    private void OnBeforeDisable()
    {
        if (_bigWinMusicSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_bigWinMusicSource, 1f, 0f, 0f, false);
            _bigWinMusicSource = null;
        }

        if (_normalWinMusicSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_normalWinMusicSource, 1f, 0f, 0f, false);
            _normalWinMusicSource = null;
        }
    }

    /// <summary>
    /// Fades any playing win music with 0.3 as the first fade argument (OnBeforeDisable uses 1),
    /// then drops the handle so later resets leave that source alone.
    /// </summary>
    private void OnResetForSpin()
    {
        if (_bigWinMusicSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_bigWinMusicSource, 0.3f, 0f, 0f, false);
            _bigWinMusicSource = null;
        }

        if (_normalWinMusicSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_normalWinMusicSource, 0.3f, 0f, 0f, false);
            _normalWinMusicSource = null;
        }
    }

    private void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary)
    {
        // Spins that award minigame plays play no tier here; spins that award free spins play
        // none unless _playSoundOnFreeSpinsAvailable is set.
        if (summary._minigamePlays != 0)
        {
            return;
        }
        
        if (summary._freeSpins != 0 && !_playSoundOnFreeSpinsAvailable)
        {
            return;
        }

        if (_slotMachine._model._isFreeSpinning && _slotMachine._model._numFreeSpins <= 0)
        {
            return;
        }

        if (summary._totalPayout <= 0)
        {
            return;
        }

        TryPlayRangedSound(_allNormalBigWinSounds, summary._totalPayout, false);
    }

    /// <summary>
    /// A machine with its own sounds uses only those for the free-spin total, skipping the global
    /// defaults; otherwise the combined list is used.
    /// </summary>
    private void OnEndFreeSpins(double winAmount)
    {
        if (_machineSpecialWinSounds.Length > 0)
        {
            TryPlayRangedSound(_machineSpecialWinSounds, winAmount, false);
        }
        else
        {
            TryPlayRangedSound(_allNormalBigWinSounds, winAmount, false);
        }
    }

    /// <summary>
    /// Same choice as OnEndFreeSpins, keyed on the prize quantity; a null prize plays nothing.
    /// </summary>
    private void OnEndMinigame(MiniGameBase game, TreasurePrize prize)
    {
        if (prize == null)
        {
            return;
        }

        if (_machineSpecialWinSounds.Length > 0)
        {
            TryPlayRangedSound(_machineSpecialWinSounds, prize._quantity, false);
        }
        else
        {
            TryPlayRangedSound(_allNormalBigWinSounds, prize._quantity, false);
        }
    }

    // BIGWIN SUBSCRIBERS
    private bool BigWinShouldPlayBigWinSound()
    {
        return false;
    }

    private void BigWinOnStopScoreAnimation()
    {
        
    }

    /// <summary>
    /// Clicking the big-win text stops win music the same way a new spin does.
    /// </summary>
    private void BigWinOnUserClicked()
    {
        OnResetForSpin();
    }

    /// <summary>
    /// Returns true if a real sound was played, else false.
    /// </summary>
    private bool TryPlayRangedSound(RangedSound[] sounds, double winAmount, bool bigWin)
    {
        // The start callback stores the AudioSource in the field chosen by bigWin and lowers
        // coin-hit volume to 0.4. The finish callback restores it to 1 and clears that field.
        // BigWinText is told when the sound starts and when it ends.
        RangedSound rangedSound = GetRangedSound(sounds, winAmount);
        if (rangedSound != null)
        {
            BigWinText.instance.NotifyBigWinSoundStarted();
            AudioPlayer.instance.PlaySoundEffect(rangedSound._clip, 0f, 1f, delegate(AudioSource obj)
            {
                if(bigWin)
                {
                    _bigWinMusicSource = obj;
                }
                else
                {
                    _normalWinMusicSource = obj;
                }
                SpewManager.instance._coinHitVolume = 0.4f;
            }, delegate(AudioSource obj)
            {
                BigWinText.instance.NotifyBigWinSoundFinished();
                SpewManager.instance._coinHitVolume = 1f;
                if (bigWin)
                {
                    _bigWinMusicSource = null;
                }
                else
                {
                    _normalWinMusicSource = null;
                }
            });
            return true;
        }
        return false;
    }

    /// <summary>
    /// Divides by the last bet to get the multiple. Example: bet 100 and win 1500 give 15, so with
    /// ends 10, 25 and -1 the 25 entry is returned. A zero bet gives infinity or NaN, which only a
    /// -1 entry matches. No match returns null.
    /// </summary>
    private RangedSound GetRangedSound(RangedSound[] sounds, double winAmount)
    {
        double n = winAmount / SlotMachine.instance._model._lastBetAmount;
        foreach (RangedSound sound in sounds)
        {
            if (n < sound._end || sound._end == -1f)
            {
                return sound;
            }
        }
        return null;
    }
}
