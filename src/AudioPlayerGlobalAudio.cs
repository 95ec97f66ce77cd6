using System;
using UnityEngine;

/// <summary>
/// The game-wide sounds and music, set on the GameSettings object (GameSettings.GetGlobalAudio).
/// Every clip slot starts as an empty FCSoundClip, as a serialized field does, so callers can read
/// _audioClip before anything is assigned; playing an empty slot does nothing.
/// </summary>
public class AudioPlayerGlobalAudio : MonoBehaviour
{
    [Serializable]
    public class PrizeSound
    {
        public TreasurePrizeType _type;
        public FCSoundClip _sound = new FCSoundClip();
    }

    public FCMusicClip _lobbyMusic = new FCMusicClip();
    public FCMusicClip _unlockMusic = new FCMusicClip();
    public FCSoundClip _lobbyAmbience = new FCSoundClip();

    public FCSoundClip _uiButtonClick = new FCSoundClip();
    public FCSoundClip _spinButtonClick = new FCSoundClip();
    public FCSoundClip _menuSlideOpenIn = new FCSoundClip();
    public FCSoundClip _menuSlideClosedOut = new FCSoundClip();
    public FCSoundClip _menuPageSlideLeft = new FCSoundClip();
    public FCSoundClip _menuCoins = new FCSoundClip();
    public FCSoundClip _menuGift = new FCSoundClip();
    public FCSoundClip _themeEnterSound = new FCSoundClip();
    public FCSoundClip _unlockKeyHit = new FCSoundClip();
    public FCSoundClip _unlockPopUp = new FCSoundClip();
    public FCSoundClip _unlockUnlock = new FCSoundClip();
    public FCSoundClip _jackpotStart = new FCSoundClip();
    public FCSoundClip _bigWinSound = new FCSoundClip();
    public FCSoundClip _coinAccentStart = new FCSoundClip();
    public FCSoundClip _coinAccentLoop = new FCSoundClip();
    public FCSoundClip _coinAccentEnd = new FCSoundClip();

    public FCSoundClip _defaultReelStart = new FCSoundClip();
    public FCSoundClip _defaultReelStop = new FCSoundClip();
    public FCSoundClip _defaultSuspenseSound = new FCSoundClip();
    public FCSoundClip _defaultToBonusSound = new FCSoundClip();
    public FCSoundClip _defaultToScatterSound = new FCSoundClip();
    public FCSoundClip _defaultWildSymbolHit = new FCSoundClip();
    public FCSoundClip _defaultExpandingWildSound = new FCSoundClip();
    // One hit per landed scatter/bonus symbol, indexed by how many have landed this spin.
    public FCSoundClip[] _defaultScatterSymbolHits = EmptyClips(5);
    public FCSoundClip[] _defaultBonusSymbolHits = EmptyClips(5);

    // Picked at random by PlayRandomSoundEffect.
    public FCSoundClip[] _coinHit = EmptyClips(1);
    public FCSoundClip[] _starAccent = EmptyClips(1);
    public FCSoundClip[] _winLineWoosh = EmptyClips(1);
    public FCSoundClip[] _goodPickSounds = EmptyClips(1);

    public GenericBigWinSounds.RangedSound[] _rangedBigWinSounds = new GenericBigWinSounds.RangedSound[0];
    public PrizeSound[] _prizeSounds = new PrizeSound[0];

    /// <summary>
    /// The sound of the prize type; a type without its own sound gets the coins sound.
    /// </summary>
    public FCSoundClip GetSoundForPrize(TreasurePrizeType type)
    {
        for (int i = 0; i < _prizeSounds.Length; i++)
        {
            if (_prizeSounds[i]._type == type)
                return _prizeSounds[i]._sound;
        }
        return _menuCoins;
    }

    static FCSoundClip[] EmptyClips(int count)
    {
        FCSoundClip[] clips = new FCSoundClip[count];
        for (int i = 0; i < count; i++)
            clips[i] = new FCSoundClip();
        return clips;
    }
}
