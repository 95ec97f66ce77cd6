using System;
using System.Collections.Generic;
using UnityEngine;
using FC;
using URandom;

public class CustomOverlaySymbols : CustomMechanics
{
    //this is the max overlay symbols that gets placed on each board.
    const int _MAX_SYMBOLS = 5;

    //delegate that gets fired when checking to place an overlay symbol
    public Func<int,int,bool> ShouldPlaceOverlaySymbols;
    
    //weights when figuring out how manys tars to place on a board
    private int[] weights = { 400,310,215,50,15,10 };
    private ShuffleBagCollection<int> _prizeBag;
    private SlotMachine _slotMachine;

    // a collection of our data for each reel
    private List<ReelConfig> _reelConfigs;

    //the reel configs are what we use to keep track of all the symbols on our reels
    private class ReelConfig
    {
        //we set this variable before a spin, keeps track of what position we place our star
        public int _passingOverlaySymbolPos;
        //the star gameobject that is placed in setUp
        public SlotReelSymbol _passingOverlaySymbol;
        //this is a tracking variable so we know which parent the star belongs to
        public SlotReelSymbol _passingOverlaySymbolParent;
        //what kind of symbol is this?  xpstar is the standard, but we can look up other types of symbols here
        public SymbolValue _passingOverlaySymbolValue;
    }

    protected override void Init()
    {
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
        _slotMachine = _model._view;

        _slotMachine.OnSpinStart += OnSpinStart;
        _reelConfigs = new List<ReelConfig>();

        foreach(SlotReelDistance reel in _slotMachine._reels)
        {
            // add callback
            reel.OnCycleSymbol += OnCycleSymbol;

            ReelConfig reelConfig = new ReelConfig();
            reelConfig._passingOverlaySymbolValue = SymbolValue.Xp_Star;
            _reelConfigs.Add(reelConfig);
        }
    }

    public override void Unload()
    {
        _slotMachine.OnSpinStart -= OnSpinStart;
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;

        foreach (SlotReelDistance reel in _slotMachine._reels)
        {
            // remove callback
            reel.OnCycleSymbol -= OnCycleSymbol;
        }
    }

    // create our shuffle bag, based on weights
    void InitPrizeBag()
    {
        // Rebuilt every spin so each spin draws from a full bag rather than one depleted by
        // earlier spins.
        _prizeBag = new ShuffleBagCollection<int>(_model._brain._secureRnd._rand);
        for (int i = 0; i < _MAX_SYMBOLS; i++)
        {
            // Adds value i (0..4 stars) with its weight, so 0 stars is the most likely draw.
            _prizeBag.Add(i, weights[i]);
        }
    }

    // We use the values generated here and use it in the models
    void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary)
    {
        ModelOnSpinReels();
    }

    // first things first - we place our symobls on the board
    void ModelOnSpinReels()
    {
        _model.LogAction("--------------------------------"); //just a seperator for a spin
        _model.LogAction("CustomOverlaySymbols.ModelOnSpinReels is called");

        InitPrizeBag();
        // place the overlays
        int overlayXpSymbolCount = PlaceOverlaySymbols();
        // do our math!
        HandleOverlaySymbols(overlayXpSymbolCount);
    }

    // figure out a random amount of stars to place and decide what its xp Value is
    int PlaceOverlaySymbols()
    {
        // The bag only holds 0..4, so a board gets at most four stars.
        int overlayXpSymbolCount = _prizeBag.Next();

        _model.LogAction("PlaceOverlaySymbols is called");
        _model.LogActionFormat("Generating {0} exp stars.", overlayXpSymbolCount.ToString());

        SymbolSpriteData[,] finalBoard = _model._symbolCollectionManagerModel._finalBoard;
        int numSymbolsVisible = _model._reels[0]._numSymbolsVisible;
        int numReels = _model._numReels;
        SymbolValue[,] overlaySymbols = new SymbolValue[numReels, numSymbolsVisible];
        OverlayReplacementType[,] overlayConfigTemp = new OverlayReplacementType[numReels, numSymbolsVisible];

        // first things first, we want to nullify all special symbols
        int numSpecialSymbolsPlaced = 0;
        for (int reel = 0; reel < numReels; reel++)
        {
            for (int pos = 0; pos < numSymbolsVisible; pos++)
            {
                // actually we also want to emulate not placing stars on symbols which can be overlayed by special symbols (sequel 3)
                if (Symbol.IsSpecialSymbol(finalBoard[reel, pos]._symbolValue) || (finalBoard[reel, pos]._symbolValue == SymbolValue.None)
                    || (finalBoard[reel, pos]._tallSymbolPosition != -1))
                {
                    overlayConfigTemp[reel, pos] = OverlayReplacementType.Special;
                    numSpecialSymbolsPlaced++;
                }
            }
        }

        // we also want to nullify spots that are on a payline
        List<PaylineResult> results = null;
        if(_model._themeConfig._use1024Paylines)
        {
            results = _model._spinResolver.ProcessSpinResult1024Paylines(finalBoard);
        }
        else
        {
            results = _model._spinResolver.ProcessSpinResult(finalBoard);
        }
        
        for (int p = 0; p < results.Count; p++)
        {
            int symbolSeriesCount = results[p]._reelPositions.Length;
            for (int i = 0; i < symbolSeriesCount; i++)
            {
                int reelPos = results[p]._reelPositions[i];
                int symbolPosition = results[p]._symbolPositions[i];

                // Cells already marked Special keep that mark so they are not counted twice.
                if (overlayConfigTemp[reelPos, symbolPosition] == OverlayReplacementType.None)
                {
                    // this symbol is winning symbol
                    overlayConfigTemp[reelPos, symbolPosition] = OverlayReplacementType.Payline;
                    numSpecialSymbolsPlaced++;
                }
            }
        }

        // figure out if we need to randomize on empty or winning symbols
        int totalSymbols = numReels * numSymbolsVisible;
        // If there are not enough free cells, stars may also land on payline cells, but never on
        // Special cells.
        bool onEmpty = (overlayXpSymbolCount <= totalSymbols - numSpecialSymbolsPlaced);

        SymbolValue overlaySymbol = SymbolValue.None;
        TournamentDataManager tdm = _model._brain._tdm;

        // set to normal by default
        overlaySymbol = SymbolValue.Xp_Star;

        // place overlay symbols randomly from final board results
        for (int i = 0; i < overlayXpSymbolCount; i++)
        {
            int randomReelId;
            int randomPosition;
            int paranoia = 0;
            bool hasOverlay;
            do
            {
                //randomly chooses a reel and symbol
                randomReelId = (int)_model._brain._secureRnd.Range(0,numReels - 1);
                randomPosition = (int)_model._brain._secureRnd.Range(0,numSymbolsVisible - 1);

                paranoia++;
                // Gives up after 1000 tries, and that star still overwrites the last picked cell
                // even if it was blocked.
                if (paranoia >= 1000)
                {
                    FC.Debug.Log("Error when determining random placement of exp stars. Breaking to avoid infinite loop.");
                    break;
                }
                if (onEmpty)
                {
                    // we are on empty, this is fast.
                    hasOverlay = (overlayConfigTemp[randomReelId, randomPosition] != OverlayReplacementType.None);
                }
                else
                {
                    // we are on winning symbols. This is slow. We are doomed.
                    hasOverlay = (overlayConfigTemp[randomReelId, randomPosition] == OverlayReplacementType.Special);
                }

                // call the delegate
                if (ShouldPlaceOverlaySymbols != null)
                {
                    // The delegate can veto a cell, which counts as occupied and forces a new
                    // pick.
                    bool delegateVal = ShouldPlaceOverlaySymbols(randomReelId, randomPosition);
                    if (!delegateVal)
                    {
                        hasOverlay = true;
                    }
                }

            } while (hasOverlay || overlaySymbols[randomReelId, randomPosition] != SymbolValue.None);
            overlaySymbols[randomReelId, randomPosition] = overlaySymbol;
        }

        for (int rd = 0; rd < numReels; rd++)
        {
            for (int pos = 0; pos < numSymbolsVisible; pos++)
            {
                // Hands the chosen layout to each reel so the final symbols show stars when the
                // reel stops.
                _slotMachine._reels[rd]._finalOverlaySymbols[pos] = overlaySymbols[rd, pos];
            }
        }
        return overlayXpSymbolCount;
    }

    // figure out our math!
    void HandleOverlaySymbols(int overlayXpSymbolCount)
    {
        if (overlayXpSymbolCount > 0)
        {
            double bonusExp = 0;
            // Each star is worth 20% of the bet times the VIP multiplier, e.g. bet 100, 3 stars,
            // x1.5 gives 90 xp.
            bonusExp = _model._lastBetAmount * 0.2 * overlayXpSymbolCount * _brain._vipManagerModel.GetCurrentXpMultiplier();

            // These fields are read later by AddOverlaySymbol to label each star with its share of
            // the xp.
            _model._amountStarsXp = overlayXpSymbolCount;
            _model._lastBetAmountStarsXp = bonusExp;
            _model.LogActionFormat("HandleOverlaySymbols: xp {0} -> {1}", _model._xp._expAmount.ToString(), (_model._xp._expAmount + bonusExp).ToString());
            _model._xp.AddExperienceRaw(bonusExp);
        }
        else
        {
            _model._lastBetAmountStarsXp = 0;
            _model._amountStarsXp = 0;
        }
    }

    // this method will execute whenever we cycle a symbol on a reel
    void OnCycleSymbol(int reelId, SlotReelSymbol symbol, SymbolSpriteData newSprite)
    {
        SlotReelDistance reelDistance = _slotMachine._reels[reelId];
        SlotReelModel reelModel = reelDistance._model;
        ReelConfig config = _reelConfigs[reelId];

        // if we are sitting on the parent symbol, remove our pass star
        if(symbol == config._passingOverlaySymbolParent)
        {
            config._passingOverlaySymbol.gameObject.SetActive(false);
            config._passingOverlaySymbolParent = null;
        }

        // if the sprite we are showing has an overlay symbol and we are on a final board symbol, go ahead and show the symbol
        if(newSprite._overlaySymbol != SymbolValue.None && reelDistance.IsFinalBoardSymbol())
        {
            AddOverlaySymbol(newSprite._overlaySymbol, symbol, true, reelModel);
        }

        // if we are passing by our passingOverlaySymbolPos, place the star
        if(reelModel.symbolsToPass == config._passingOverlaySymbolPos && config._passingOverlaySymbol == null && !reelDistance.IsFinalBoardSymbol())
        {
            // if this is a special symbol, account for the count
            if(Symbol.IsSpecialSymbol(newSprite._symbolValue))
            {
                // On a special symbol the target moves one step earlier so the star lands on the
                // next symbol.
                config._passingOverlaySymbolPos--;
            }

            AddOverlaySymbol(config._passingOverlaySymbolValue, symbol, false, reelModel);
        }
    }

    // handle the main logic
    void OnSpinStart()
    {
        // reset for this new spin
        for (int i = 0; i < _slotMachine._model._numReels; i++)
        {
            SlotReelModel reelModel = _slotMachine._reels[i]._model;
            ReelConfig config = _reelConfigs[i];

            // delete the passing overlay symbol
            if(config._passingOverlaySymbol != null)
            {
                // Only the passing star is destroyed here; final-board stars are handled by their
                // CustomOverlayAnimations.
                UnityEngine.Object.Destroy(config._passingOverlaySymbol.gameObject);
                config._passingOverlaySymbolParent = null;
            }


            // randomize new pass pos
            config._passingOverlaySymbolPos = UnityEngine.Random.Range(reelModel._numSymbolsVisible + 2, reelModel.symbolsToPass);
        }
    }

    // add a new GameObject as a child to the currentSpriteSymbol
    void AddOverlaySymbol(SymbolValue overlaySymbolValue, SlotReelSymbol parentSymbol, bool isFinalSymbol, SlotReelModel reelModel)
    {
        ReelConfig config = _reelConfigs[reelModel._reelId];

        // instantiate our new symbol and parent it to our symbol being cycled through
        SlotReelSymbol overlaySymbol = UnityEngine.Object.Instantiate(_slotMachine._symbolPrefab);
        SymbolSpriteData data = _slotMachine._symbolCollectionManager._model.GetSpriteIdForSymbolId(overlaySymbolValue);

        if (overlaySymbol._spriteArt != null)
        {
            overlaySymbol._spriteArt.sprite = data._sprite;
        }
        overlaySymbol.gameObject.layer = LayerMask.NameToLayer(Layers.symbols);
        overlaySymbol.name = string.Format("overlay on {0}", parentSymbol._symbolValue.ToString());
        overlaySymbol._t.parent = parentSymbol._t;
        overlaySymbol._t.localScale = Vector3.one;

        // Negative local z puts the star in front of its parent symbol.
        float offset = -100.0f;

        // the overlay symbol should be placed on top of the reel
        overlaySymbol._t.localPosition = new Vector3(0, 0, parentSymbol._t.localPosition.z + offset);

        // if we are adding this symbol for the final spot, allow it to animate out after we flash it
        if(isFinalSymbol)
        {
            CustomOverlayAnimations animation = overlaySymbol.gameObject.AddComponent<CustomOverlayAnimations>();
            animation._reelId = reelModel._reelId;

            // do we have overwritten xp values?
            if (_slotMachine._model._amountStarsXp > 0)
            {
                // Shows the xp per star, e.g. 90 xp over 3 stars shows 30.
                overlaySymbol.SetExpText(Math.Round(_slotMachine._model._lastBetAmountStarsXp / _slotMachine._model._amountStarsXp));
            }
            else
            {
                overlaySymbol.SetExpText(_slotMachine._model._lastBetAmountStarsXp);
            }
        }
        // the symbol is passing by
        else
        {
            config._passingOverlaySymbol = overlaySymbol;
            config._passingOverlaySymbolParent = parentSymbol;

            // make sure the text is hidden
            overlaySymbol.HideText();
        }

        // configure sizes for slots with 4 reels
        if (reelModel._numSymbolsVisible == 4)
        {
            overlaySymbol._t.localScale = new Vector3(0.75f, 0.75f, 1.0f);
            overlaySymbol._text.transform.localScale = new Vector3(1.2f, 1.2f, 1.0f);
        }
    }
}
