/*
 * Drives the on-screen expansion of symbols that the ExpandingSymbols mechanic has marked, and the
 * sound that goes with it. When each reel stops, SetSymbolsFlags marks that reel's symbols. Then
 * Expand plays the animation, either at once for that reel or for all reels together once every
 * reel has stopped, depending on _expandOnReelsStop. Both methods read the same [reel, row] grid
 * from the mechanic. They set _wasModifiedDuringExpanding on the reel view's symbols, which other
 * views read to leave expanded cells alone.
 */
using UnityEngine;

using FC;
using FC.Reels;

public class ExpandingSymbolsView: MonoBehaviour
{

    /// <summary>
    /// Written into the slot view's _expandingAnimationDelay each time a symbol actually expands.
    /// </summary>
    const float EXPAND_TIME = 0.25f;

    /// <summary>
    /// When true, every reel expands together in OnReelsStopped; when false, each reel expands in
    /// OnReelStop as it lands. Flags are set per reel in both modes.
    /// </summary>
    public bool _expandOnReelsStop = true;

    public FCSoundClip _sound;
    public FCSoundClip _noExpandSound;
    
    SlotMachine _slotMachine;
    SymbolCollectionManagerModel _symbolCollMgr;
    /// <summary>
    /// Its _symbolsToExpand grid is indexed [reelId, row]; a null cell or one with _symbolValue 0
    /// means nothing to expand there.
    /// </summary>
    ExpandingSymbols _expandingSymbols;

    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _symbolCollMgr = _slotMachine._symbolCollectionManager._model;
        _expandingSymbols = _slotMachine._model.GetCustomMechanics<ExpandingSymbols>();
        if (_expandingSymbols == null)
        {
            UnityEngine.Debug.LogError("Expanding symbols mechanics not found.");
        }
        // Matching unsubscriptions are in OnDestroy, since SlotMachine.instance outlives this
        // component.
        _slotMachine.OnReelsStopped += OnReelsStopped;
        _slotMachine.OnReelStop += OnReelStop;
    }

    void OnDestroy()
    {
        _slotMachine.OnReelsStopped -= OnReelsStopped;
        _slotMachine.OnReelStop -= OnReelStop;
    }

    void OnReelsStopped()
    {
        // In per-reel mode the expansion has already happened in OnReelStop, so this handler does
        // nothing.
        if (!_expandOnReelsStop) return;
        var numReels = _slotMachine._model._numReels;
        for (var reelId = 0; reelId < numReels; ++reelId)
        {
            Expand(reelId);
        }
    }

    void OnReelStop(int reelId)
    {
        // Flags are set before the mode check so they are in place as soon as the reel lands, even
        // when the expansion animation waits for all reels.
        SetSymbolsFlags(reelId);
        if (_expandOnReelsStop) return;
        Expand(reelId);
    }

    void Expand(int reelId)
    {
        // The visible row count comes from reel 0 and is used for every reel.
        var firstReel = _slotMachine._model._reels[0];
        var numSymbolsVisible = firstReel._numSymbolsVisible;
        for (var symbolId = 0; symbolId < numSymbolsVisible; ++symbolId)
        {
            // Rows are scanned top to bottom; the break at the end means only the first non-empty
            // cell on a reel is handled.
            var symbolToExpand = _expandingSymbols._symbolsToExpand[reelId, symbolId];
            if (symbolToExpand != null && symbolToExpand._symbolValue != 0)
            {
                // Expanding
                if (symbolToExpand._willExpand)
                {
                    var numSymbolsTotal = _slotMachine._model._reels[reelId]._view._symbolsFromTopToBottom.Length;
                    // The view array is offset by one from the grid, so visible row r is element r
                    // + 1, e.g. row 0 uses element 1.
                    var symbol = _slotMachine._model._reels[reelId]._view._symbolsFromTopToBottom[symbolId + 1];
                    _slotMachine._model._view._expandingAnimationDelay = EXPAND_TIME;

                    var symbolInfo = _symbolCollMgr.GetSymbolForSymbolId(symbolToExpand._symbolValue);
                    if (symbolInfo._expandingSymbolAnimation != null)
                    {
                        // Every symbol on the reel is flagged, then the one playing the expanding
                        // animation is cleared. Readers of the flag therefore skip all cells the
                        // expansion covers except its source.
                        for (var i = 0; i < numSymbolsTotal; ++i)
                        {
                            _slotMachine._model._reels[reelId]._view._symbolsFromTopToBottom[i]._wasModifiedDuringExpanding = true;
                        }
                        symbol.PlayExpandableSymbolAnim(symbolInfo, symbol.transform.position, symbolId);
                        symbol._wasModifiedDuringExpanding = false;
                    }
                    else
                    {
                        // Without a dedicated expanding animation, the reel's middle symbol plays
                        // the effect instead of the matched row's symbol.
                        var middleSysmbol = _slotMachine._model._reels[reelId]._view._symbolsFromTopToBottom[firstReel._middleSymbol];
                        middleSysmbol.PlayExpandableSymbolAnim(symbolInfo, middleSysmbol.transform.position, symbolId);
                    }

                    // Falls back to the global default expanding-wild sound when no clip is
                    // assigned here.
                    var sound = _sound._audioClip != null ? _sound : AudioPlayer.instance._globalAudio._defaultExpandingWildSound;
                    AudioPlayer.instance.PlaySoundEffect(sound);
                }
                else
                {
                    // A marked symbol that does not expand only gets a sound, and only if one is
                    // assigned.
                    if (_noExpandSound._audioClip != null) 
                    {
                        AudioPlayer.instance.PlaySoundEffect(_noExpandSound);
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Repeats the flag-setting part of Expand for one reel, without animation, delay or sound. It
    /// uses the same first-non-empty-cell rule and the same r + 1 offset.
    /// </summary>
    void SetSymbolsFlags(int reelId)
    {
        for (var symbolId = 0; symbolId < _slotMachine._model._reels[0]._numSymbolsVisible; ++symbolId)
        {
            var symbolToExpand = _expandingSymbols._symbolsToExpand[reelId, symbolId];
            if (symbolToExpand != null && symbolToExpand._symbolValue != 0)
            {
                if (symbolToExpand._willExpand)
                {
                    var numSymbolsTotal = _slotMachine._model._reels[reelId]._view._symbolsFromTopToBottom.Length;
                    var symbol = _slotMachine._model._reels[reelId]._view._symbolsFromTopToBottom[symbolId + 1];
                    var symbolInfo = _symbolCollMgr.GetSymbolForSymbolId(symbolToExpand._symbolValue);
                    if (symbolInfo._expandingSymbolAnimation != null)
                    {
                        for (var i = 0; i < numSymbolsTotal; ++i)
                        {
                            _slotMachine._model._reels[reelId]._view._symbolsFromTopToBottom[i]._wasModifiedDuringExpanding = true;
                        }
                        symbol._wasModifiedDuringExpanding = false;
                    }
                }
                break;
            }
        }
    }

}
