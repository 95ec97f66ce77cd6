/*
 * Shows one symbol as a paytable entry. LoadSymbol first sets the artwork, either an instanced
 * custom animation or a copied tk2d sprite. It then fills or hides the payout panel, optionally
 * moving it under the symbol, and finally sets the background. Payout values come from the current
 * SlotMachine's spin resolver payout table.
 */
using UnityEngine;
using UnityEngine.UI;

public class PaytableSymbol : MonoBehaviour
{
    public Transform _symbolPosition;
    public tk2dSprite _symbol;
    public Image _background;

    public Transform _panelPayouts;
    public TextBoxProxy _line1;
    public TextBoxProxy _line2;
    public TextBoxProxy _line3;
    public TextBoxProxy _line4;

    public Vector3 _tallSymbolScaleX3 = new Vector3(1f, 1f, 1f);
    public Vector3 _tallSymbolScaleX2 = new Vector3(1f, 1f, 1f);
    public Vector3 _symbolScaleX1 = new Vector3(1f, 1f, 1f);

    /// <summary>
    /// The background is set last, so when an Image is assigned its final state equals
    /// showBackground, even though the payout branches switch it off.
    /// </summary>
    public void LoadSymbol(Symbol symbol, bool showBackground = true, bool showExpandedView = false, bool showPayouts = true, bool ignoreScale = false, bool showPayoutsUnder = false)
    {
        SetSymbolView(symbol, showExpandedView, ignoreScale);

        if (showPayouts)
        {
            SetPayouts(symbol);
            // showPayoutsUnder applies only when payouts are requested. The panel is repositioned
            // even if SetPayouts has just hidden it.
            if(showPayoutsUnder)
            {
                SetPayoutPosUnder();
            }
        }
        else
        {
            _panelPayouts.gameObject.SetActive(false);
            _background.enabled = false;
        }        

        if (_background != null)
        {
            _background.enabled = showBackground;
        }
    }

    /// <summary>
    /// payouts is indexed by match count minus one: index 4 is five of a kind, down to index 1 for
    /// two of a kind. A symbol with no table entry, or with a five-of-a-kind payout of zero or
    /// less, gets no panel. Example: {0, 0, 5, 20, 100} shows 5: 100, 4: 20 and 3: 5 and hides the
    /// two-of-a-kind line.
    /// </summary>
    private void SetPayouts(Symbol symbol)
    {
        SlotMachine machine = SlotMachine.instance;
        SlotMachineSpinResolverModel spinResolverModel = machine._spinResolver;

        float bets = machine._themeConfig._use1024Paylines ? 1 : 1;

        float[] payouts = null;
        if(spinResolverModel._payoutTable.ContainsPayout(symbol._value))
           payouts = spinResolverModel._payoutTable.GetPayout(symbol._value)._payouts;

        if (payouts == null || payouts[4] <= 0)
        {
            _panelPayouts.gameObject.SetActive(false);
            _background.enabled = false;
            return;
        }

        _line1.text = string.Format("5: {0}", payouts[4] * bets);
        _line2.text = string.Format("4: {0}", payouts[3] * bets);
        _line3.text = string.Format("3: {0}", payouts[2] * bets);
        
        if (payouts[1] > 0)
        {
            _line4.gameObject.SetActive(true);
            _line4.text = string.Format("2: {0}", payouts[1] * bets);
        }
        else
        {
            _line4.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Gives the panel the symbol position's anchors, pivot and width. It then puts the symbol 70
    /// units above and the panel 70 units below that shared anchor point, with both at the symbol's
    /// x.
    /// </summary>
    private void SetPayoutPosUnder()
    {
        RectTransform pane = _panelPayouts.GetComponent<RectTransform>();
        RectTransform pos = _symbolPosition.GetComponent<RectTransform>();

        pane.anchorMin = pos.anchorMin;
        pane.anchorMax = pos.anchorMax;
        pane.pivot = pos.pivot;
        pos.anchoredPosition = new Vector2(pos.anchoredPosition.x, 70);
        pane.anchoredPosition = new Vector2(pos.anchoredPosition.x, -70);
        pane.sizeDelta = new Vector2(pos.sizeDelta.x, pane.sizeDelta.y);
    }

    /// <summary>
    /// Symbols flagged for a custom animation hide the tk2d sprite and get a new instance of an
    /// animation, moved to the UI layer under _symbolPosition. That animation is the expanding one
    /// for the expanded view; otherwise it is the static one, or the regular one when there is no
    /// static. Other symbols copy their sprite, or their expanding frame, into _symbol.
    /// </summary>
    private void SetSymbolView(Symbol symbol,bool showExpandedView, bool ignoreScale)
    {
       if (symbol._useCustomAnimationForSprite)
       {
            _symbol.gameObject.SetActive(false);

            SymbolAnimation revealAnimation = symbol._symbolStatic != null ? symbol._symbolStatic : symbol._symbolAnimation;
            if (showExpandedView)
            {
                revealAnimation = symbol._expandingSymbolAnimation;
            }

            SymbolAnimation revealAnimationObject = Instantiate(revealAnimation);
            if (revealAnimationObject != null)
            {
                revealAnimationObject.name = "paytable-animation";
                HelperMethods.ChangeLayer(revealAnimationObject.gameObject, Layers.uiLayer, true);
                revealAnimationObject._t.SetParent(_symbolPosition, false);
                revealAnimationObject._t.localPosition = new Vector3(0f, 0f, -30);
                if (!ignoreScale)
                {
                    // Hint-based scale: tall or expanding symbols use the x3 scale when
                    // _symbolHeight is 3 and the x2 scale for any other height, and ordinary
                    // symbols use _symbolScaleX1.
                    revealAnimationObject._t.localScale = symbol._paytableHints._isTallSymbol || symbol._paytableHints._isExpandingSymbol ?
                        (symbol._paytableHints._symbolHeight == 3 ? _tallSymbolScaleX3 : _tallSymbolScaleX2) : _symbolScaleX1;
                }
                else
                {
                    revealAnimationObject._t.localScale = new Vector3(1f, 1f, 1f);
                }
                    
            }
       }
       else
       {
            if(showExpandedView)
            {
                Utils.CopyStyleSprite(symbol._expandingAnimationFrame, _symbol, false);
            }
            else
            {
                Utils.CopyStyleSprite(symbol._sprite, _symbol, false);
            }

            if (_symbol != null)
            {
                // Plain sprites get a fixed scale, 0.8 when ignoreScale is set and 0.7 otherwise;
                // paytable hints are not consulted here.
                if(ignoreScale)
                {
                    _symbol.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
                }
                else
                {
                    _symbol.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                }
            }
        }      
    }
}
