/*
 * Builds one page of a slot machine's paytable. PaytablePage holds one serialized layout object
 * per page style. Awake collects them and hides their roots; SetData then shows only the layouts
 * whose _layout matches the requested Layout and passes them an untyped argument array whose
 * expected shape differs per layout. A chosen layout fills itself by instantiating PaytableSymbol
 * or PaytablePayline prefabs under its root, or by setting text and images. SetCaption stores
 * caption text and forwards it to the layout picked by the latest SetData, and the static helpers
 * build a symbol's description and subcaption strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PaytablePage : MonoBehaviour
{
    /// <summary>
    /// Page styles a layout object can serve; PaytablePage.SetData compares the requested value
    /// against each layout's _layout field to decide which one to show.
    /// </summary>
    public enum Layout
    {
        None,
        Symbols,
        TallSymbols,
        TallSymbolAndSymbols,
        SymbolWithDescription,
        TallSymbolWithDescription,
        ExpandingSymbol, 
        Paylines,
        Paylines1024,
        TallSymbolsFull,
        CustomPage,
        Tournament,

        END_ENUM
    }

    /// <summary>
    /// Base for every page style: _layout names the style it serves and _t is the root that
    /// PaytablePage shows or hides, and a layout with a null _t is skipped by both Awake and
    /// SetData. The base SetData and SetCaption do nothing, so a subclass that does not override
    /// one of them ignores that call.
    /// </summary>
    [Serializable]
    public class BaseLayout
    {
        public Layout _layout;
        public Transform _t;

        public virtual void SetData(PaytablePage page, params object[] data)
        { 
        }

        public virtual void SetCaption(string caption, string details = "")
        { 
        }
    }

    [Serializable]
    public class LayoutSymbols : BaseLayout
    {
        public Transform _root;
        public TextBoxProxy _caption;

        /// <summary>
        /// Expects data as {List&lt;Symbol&gt;, PaytableSymbol prefab} and logs and returns on any
        /// other count or type. Each symbol gets its own prefab copy under _root, loaded with
        /// LoadSymbol's defaults, so background and payouts are requested. An empty list adds
        /// nothing.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data)
        {
            if (data == null || data.Length != 2)
            {
                Debug.LogError("Wrong arguments.");
                return;
            }

            List<Symbol> symbols = data[0] as List<Symbol>;
            PaytableSymbol paytableSymbol = data[1] as PaytableSymbol;

            if (symbols == null || paytableSymbol == null)
            {
                Debug.LogError("Wrong argument type.");
                return;
            }

            foreach (var symbol in symbols)
            {
                // Parenting without keeping world position, then forcing unit scale and zero local
                // position, keeps each copy's placement independent of the transform values stored
                // on the prefab.
                var pt = Instantiate<PaytableSymbol>(paytableSymbol);
                pt.transform.SetParent(_root, false);
                pt.transform.localScale = Vector3.one;
                pt.transform.localPosition = Vector3.zero;
                pt.LoadSymbol(symbol);
            }
        }

        /// <summary>
        /// Only the details string reaches this layout's caption box; the caption argument is not
        /// used here.
        /// </summary>
        public override void SetCaption(string caption, string details = "")
        {
            if (_caption != null)
            {
                _caption.text = details;
            }
        }
    }

    [Serializable]
    public class LayoutCustomPage : BaseLayout
    {
        public Transform _root;
        public Image _image;
        public Button _closeButton;

        /// <summary>
        /// Expects data as {Paytable.CustomPageInfo}. The close button is wired to the owning
        /// paytable's close handler through page._paytable, which PaytablePage.SetData stores
        /// before it calls this method. The page sprite is applied after that.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data)
        {
            if (data == null || data.Length != 1)
            {
                Debug.LogError("Wrong arguments.");
                return;
            }
            
            Paytable.CustomPageInfo pageInfo = data[0] as Paytable.CustomPageInfo;

            if (pageInfo == null)
            {
                Debug.LogError("Wrong argument type.");
                return;
            }

            if (_closeButton != null)
            {
                _closeButton.onClick.AddListener(page._paytable.CloseButtonOnClick);
            }

            SetImage(pageInfo._sprite);
        }

        /// <summary>
        /// Can be called on its own to replace the page sprite; it does nothing when no Image is
        /// assigned.
        /// </summary>
        public void SetImage(Sprite sprite)
        {
            if (_image != null)
            {
                _image.sprite = sprite;
            }
        }
    }

    [Serializable]
    public class LayoutTallSymbols : BaseLayout
    {
        public Transform _root;
        public TextBoxProxy _caption;

        /// <summary>
        /// Same argument shape and per-symbol instancing as LayoutSymbols; this class also backs
        /// the _layoutTallSymbolsFull field.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data)
        {
            if (data == null || data.Length != 2)
            {
                Debug.LogError("Wrong arguments.");
                return;
            }
        
            List<Symbol> symbols = data[0] as List<Symbol>;
            PaytableSymbol paytableSymbol = data[1] as PaytableSymbol;

            if (symbols == null || paytableSymbol == null)
            {
                Debug.LogError("Wrong argument type.");
                return;
            }

            foreach (var symbol in symbols)
            {
                var pt = Instantiate<PaytableSymbol>(paytableSymbol);
                pt.transform.SetParent(_root, false);
                pt.transform.localScale = Vector3.one;
                pt.transform.localPosition = Vector3.zero;
                pt.LoadSymbol(symbol);
            }
        }

        public override void SetCaption(string caption, string details = "")
        {
            if (_caption != null)
            {
                _caption.text = details;
            }
        }
    }

    [Serializable]
    public class LayoutTallSymbolAndSymbols : BaseLayout
    {
        public Transform _root;

        public override void SetData(PaytablePage page, params object[] data)
        {
            if (data == null || data.Length != 2)
            {
                Debug.LogError("Wrong arguments.");
                return;
            }
        }
    }

    [Serializable]
    public class LayoutSymbolWithDescription : BaseLayout
    {
        public Transform _root;
        public Transform _pos;
        public TextBoxProxy _caption;
        public TextBoxProxy _text;

        /// <summary>
        /// Expects {Symbol, PaytableSymbol prefab}. Builds a single symbol with no background and a
        /// fixed scale, then fills the body from GenerateBodyText and sets a subcaption that is
        /// hidden when it is empty.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data)
        {
            if (data == null || data.Length != 2)
            {
                Debug.LogError("Wrong arguments.");
                return;
            }

            Symbol symbol = data[0] as Symbol;
            PaytableSymbol paytableSymbol = data[1] as PaytableSymbol;

            if (symbol == null || paytableSymbol == null)
            {
                Debug.LogError("Wrong argument type.");
                return;
            }

            PaytableSymbol pt = Instantiate<PaytableSymbol>(paytableSymbol);
            pt.transform.SetParent(_root, false);
            pt.transform.localScale = Vector3.one;
            pt.transform.localPosition = Vector3.zero;

            // Payouts are listed under the symbol only when the symbol is not special and its
            // hints allow payouts on a whole page. For example, a non-special symbol with
            // _showPayoutsOnWholePage false ends with isNotSpecial false, so LoadSymbol hides its
            // payout panel.
            bool isNotSpecial = !Symbol.IsSpecialSymbol(symbol._value);
			if (!symbol._paytableHints._showPayoutsOnWholePage)
				isNotSpecial = false;
				
            // Positional flags: no background, normal rather than expanded view, payouts per
            // isNotSpecial, fixed scale instead of hint-based scale, and payouts placed under the
            // symbol per isNotSpecial.
            pt.LoadSymbol(symbol, false, false, isNotSpecial, true, isNotSpecial);

            if (_text != null)
            {
                _text.text = PaytablePage.GenerateBodyText(symbol);
            }

            if (_caption != null)
            {
                string captionText = PaytablePage.GenerateSubcaptionText(symbol);
                // An empty subcaption hides the caption object instead of showing a blank box. A
                // non-empty one switches the object back on, because an earlier call on the same
                // layout may have hidden it.
                if (captionText != string.Empty)
                {
                    _caption.gameObject.SetActive(true);
                    _caption.text = captionText;
                }
                else
                {
                    _caption.gameObject.SetActive(false);
                }
            }
        }
    }

    [Serializable]
    public class LayoutTallSymbolWithDescription : BaseLayout
    {
        public Transform _root;
        public Transform _pos;
        public TextBoxProxy _caption;
        public TextBoxProxy _text;

        /// <summary>
        /// Same argument shape as LayoutSymbolWithDescription, but the symbol is shown without
        /// background or payouts and is scaled from its paytable hints (ignoreScale false). The
        /// body is the raw _desc rather than GenerateBodyText, so _bodyText hints and the
        /// special-symbol texts do not apply.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data)
        {
            if (data == null || data.Length != 2)
            {
                Debug.LogError("Wrong arguments.");
                return;
            }

            Symbol symbol = data[0] as Symbol;
            PaytableSymbol paytableSymbol = data[1] as PaytableSymbol;

            if (symbol == null || paytableSymbol == null)
            {
                Debug.LogError("Wrong argument type.");
                return;
            }

            PaytableSymbol pt = Instantiate<PaytableSymbol>(paytableSymbol);
            pt.transform.SetParent(_root, false);
            pt.transform.localScale = Vector3.one;
            pt.transform.localPosition = Vector3.zero;
            pt.LoadSymbol(symbol, false, false, false, false);

            _text.text = symbol._desc;
        }

        public override void SetCaption(string caption, string details = "")
        {
            if (_caption != null)
            {
                _caption.text = details;
            }
        }
    }

    [Serializable]
    public class LayoutExpandingSymbol : BaseLayout
    {
        public Transform _rootExpanded;
        public Transform _rootNormal;
        public TextBoxProxy _text;
        public TextBoxProxy _caption;

        /// <summary>
        /// Expects {Symbol, PaytableSymbol prefab} and builds two copies of the prefab. One shows
        /// the expanded artwork under _rootExpanded and is scaled from the tall-symbol hints. The
        /// other shows the normal artwork under _rootNormal at a fixed scale. Both show payouts
        /// only for non-special symbols.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data)
        {
            if (data == null || data.Length != 2)
            {
                Debug.LogError("Wrong arguments.");
                return;
            }

            Symbol symbol = data[0] as Symbol;
            PaytableSymbol paytableSymbol = data[1] as PaytableSymbol;

            if (symbol == null || paytableSymbol == null)
            {
                Debug.LogError("Wrong argument type.");
                return;
            }

            bool showPayout = !Symbol.IsSpecialSymbol(symbol._value);

            {
                PaytableSymbol symbolExpanded = Instantiate<PaytableSymbol>(paytableSymbol);
                // The prefab root must carry a RectTransform, because the as-cast yields null
                // otherwise and the next line throws. A zero sizeDelta makes the rect exactly the
                // area spanned by its anchors inside the parent.
                var trans = symbolExpanded.transform as RectTransform;
                trans.SetParent(_rootExpanded, false);
                trans.localScale = Vector3.one;
                trans.localPosition = Vector3.zero;
                trans.sizeDelta = Vector2.zero;
                // Flags: no background, expanded view and payouts when the symbol is not special;
                // scale follows the hints because ignoreScale keeps its default of false.
                symbolExpanded.LoadSymbol(symbol, false, true, showPayout);
            }

            {
                PaytableSymbol symbolNormal = Instantiate<PaytableSymbol>(paytableSymbol);
                var trans = symbolNormal.transform as RectTransform;
                trans.SetParent(_rootNormal, false);
                trans.localScale = Vector3.one;
                trans.localPosition = Vector3.zero;
                trans.sizeDelta = Vector2.zero;
                // Same as the expanded copy, but with the normal view and ignoreScale true, which
                // gives this copy a fixed scale.
                symbolNormal.LoadSymbol(symbol, false, false, showPayout, true);
            }

            _text.text = PaytablePage.GenerateBodyText(symbol);
        }

        public override void SetCaption(string caption, string details = "")
        {
            if (_caption != null)
            {
                _caption.text = details;
            }
        }
    }    

    [Serializable]
    public class LayoutPaylines : BaseLayout
    {
        public Transform _root;
        public TextBoxProxy _caption;
        public Color[] _colors;

        /// <summary>
        /// Expects {List&lt;int[]&gt; paylines, int offset, int reel config id, PaytablePayline
        /// prefab}. offset is the zero-based index of this page's first payline within the whole
        /// set, so numbers and colours carry on across pages. The two int entries are unboxed
        /// before the null check, so a missing or non-int value throws instead of logging.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data)
        {
            if (data == null || data.Length != 4)
            {
                Debug.LogError("Wrong arguments.");
                return;
            }

            List<int[]> paylines = data[0] as List<int[]>;
            int offset = (int)data[1];
            SlotReelModel.ReelConfigId config = (SlotReelModel.ReelConfigId)(int)data[2];
            PaytablePayline paytablePaylinePrefab = data[3] as PaytablePayline;

            if (paylines == null || paytablePaylinePrefab == null)
            {
                Debug.LogError("Wrong argument type.");
                return;
            }

            for (int i = 0; i < paylines.Count; i++)
			{
				int[] pos = paylines[i];

                // Colours cycle every six paylines and fall back to the first colour when _colors
                // has fewer entries, so _colors needs at least one. Example: offset 7 gives label
                // 8 and colorIndex 1, which uses _colors[1] when there are two or more colours and
                // _colors[0] otherwise.
                int colorIndex = offset % 6;
                var pt = Instantiate<PaytablePayline>(paytablePaylinePrefab);
                Color c = colorIndex < _colors.Length ? _colors[colorIndex] : _colors[0];
                pt.Set(offset + 1, config, pos, c);
                // _t is assigned in PaytablePayline.Awake, which Unity runs during Instantiate
                // when the prefab is active.
                pt._t.SetParent(_root, false);
                pt._t.localScale = Vector3.one;
                offset++;
            }
        }

        public override void SetCaption(string caption, string details = "")
        {
            if (_caption != null)
            {
                _caption.text = details;
            }
        }
    }

    [Serializable]
    public class LayoutPaylines1024 : BaseLayout
    {
        public Transform _root;
        public TextBoxProxy _caption;
        public TextBoxProxy _text;

        /// <summary>
        /// Expects {string}, which is the whole body text and is shown as given; nothing is
        /// instanced under _root.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data)
        {
            if (data == null || data.Length != 1)
            {
                Debug.LogError("Wrong arguments.");
                return;
            }
            
            string bodyText = data[0] as string;

            if (bodyText == null)
            {
                Debug.LogError("Wrong argument type.");
                return;
            }

            _text.text = bodyText;
        }

        public override void SetCaption(string caption, string details = "")
        {
            if (_caption != null)
            {
                _caption.text = details;
            }
        }
    }
    
    [Serializable]
    public class LayoutTournament : BaseLayout
    {
        public Transform _root;
		public TextBoxProxy jackPotValue;
		public TextBoxProxy betDetails;
		
        /// <summary>
        /// Ignores data and reads the prize pool and minimum bet from TournamentDataManager, so
        /// that data has to be loaded before the page is set. "N0" formats with group separators
        /// and no decimals in the current culture; for example, 1234567 becomes 1,234,567 under an
        /// English culture.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data)
        {
			jackPotValue.text = TournamentDataManager._data.prizePool.ToString("N0"); 
			betDetails.text = "Bet " + TournamentDataManager.instance.GetMinBetAmount().ToString("N0") + " or higher to gain tournament points.";
			
        }
    }

    /// <summary>
    /// Record the last layout that SetData matched. Both keep their previous values when a call
    /// matches no layout.
    /// </summary>
    public PaytablePage.Layout _currentLayout;
    public PaytablePage.BaseLayout _currentLayoutGO;
    public TextBoxProxy _caption;
    public TextBoxProxy _details;
    public LayoutSymbols _layoutSymbols;
    public LayoutTallSymbols _layoutTallSymbols;
    public LayoutTallSymbols _layoutTallSymbolsFull;
    public LayoutTallSymbolAndSymbols _layoutTallSymbolAndSymbols;
    public LayoutSymbolWithDescription _layoutSymbolWithDescription;
    public LayoutTallSymbolWithDescription _layoutTallSymbolWithDescription;
    public LayoutExpandingSymbol _layoutExpandingSymbol;
    public LayoutPaylines _layoutPaylines;
    public LayoutPaylines1024 _layoutPaylines1024;
    public LayoutCustomPage _layoutCustomPage;
    public LayoutTournament _layoutTournament;

    [HideInInspector]
    public Transform _t;
    [HideInInspector]
    public string _captionText = string.Empty;
    [HideInInspector]
    public string _detailsText = string.Empty;

    public Paytable _paytable { get; private set; }
    /// <summary>
    /// Filled once in Awake from the serialized layout fields. SetData searches only this list, so
    /// a new layout needs both a field and an entry here.
    /// </summary>
    private List<BaseLayout> _layouts = new List<BaseLayout>();

    /// <summary>
    /// Hides every layout root at start, so only the layout chosen by SetData becomes visible.
    /// Layouts without a root transform stay in the list but are skipped.
    /// </summary>
    private void Awake()
    {
        _t = transform;

        _layouts.Add(_layoutSymbols);
        _layouts.Add(_layoutTallSymbols);
        _layouts.Add(_layoutTallSymbolsFull);
        _layouts.Add(_layoutTallSymbolAndSymbols);
        _layouts.Add(_layoutSymbolWithDescription);
        _layouts.Add(_layoutTallSymbolWithDescription);
        _layouts.Add(_layoutExpandingSymbol);
        _layouts.Add(_layoutPaylines);
        _layouts.Add(_layoutPaylines1024);
        _layouts.Add(_layoutCustomPage);
        _layouts.Add(_layoutTournament);

        foreach (var item in _layouts)
        {
            if (item._t == null)
                continue;
            item._t.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Activates each layout whose _layout equals the requested one, hides the rest, and passes
    /// data through unchanged. If several layouts share the value, each is filled and the last one
    /// in list order becomes current; if none matches, all are hidden. Text from an earlier
    /// SetCaption is not reapplied, so SetCaption has to follow this call.
    /// </summary>
    public void SetData(Paytable paytable, Layout layout, params object[] data)
    {
        _paytable = paytable;

        foreach (var item in _layouts)
        {
            if (item._t == null)
                continue;
            if (item._layout == layout)
            {
                item._t.gameObject.SetActive(true);
                item.SetData(this, data);
                _currentLayout = layout;
                _currentLayoutGO = item;
            }
            else
            {
                item._t.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Forwards to the current layout. Layouts that do not override SetCaption, such as the custom
    /// page, tournament and symbol-with-description layouts, ignore it.
    /// </summary>
    public void SetCaption(string caption, string details = "")
    {
        _captionText = caption;
        _detailsText = details;
        if(_currentLayoutGO != null)
        {
            _currentLayoutGO.SetCaption(caption, details);
        }
    }

    /// <summary>
    /// A non-empty _bodyText hint overrides everything. Otherwise the scatter, wild and bonus
    /// symbols get text built from the current SlotMachine's state: the free spin count, whether
    /// the ExpandingSymbols mechanic is present, and the bonus game type. Every other symbol uses
    /// its _desc.
    /// </summary>
    public static string GenerateBodyText(Symbol symbol)
    {
        SlotMachine machine = SlotMachine.instance;

        if (symbol._paytableHints._bodyText != string.Empty)
        {
            return symbol._paytableHints._bodyText;
        }

        string bodyText = string.Empty;

        switch (symbol._value)
        {
            case SymbolValue.Hi_Scatter:
                {
                    bodyText += string.Format("3+ {0} awards {1} FREE SPINS. \n",
                                            symbol._name.ToUpper(),
                                            Paytable.GetFreeSpinsAmount());

                    // The expanding-wild line is added only when the model has the
                    // ExpandingSymbols custom mechanic.
                    ExpandingSymbols expandingSymbols = machine._model.GetCustomMechanics<ExpandingSymbols>(); 
                    if (expandingSymbols != null)
                    {
                        bodyText += string.Format("WILD SYMBOL always EXPANDS during FREE SPINS!\n");
                    }

                    bodyText += "FREE SPINS may be retriggered. \nFREE SPINS are played at the same Bet Size which triggered the FREE SPINS.";
                    break;
                }                
            case SymbolValue.Hi_Wild:
                {
                    // The same bonus and scatter names fill every {0} placeholder in the wild
                    // texts below, three of them in the plain wild sentence.
                    string names = Paytable.GetBonusAndScatterNames();

                    ExpandingSymbols expandingSymbols = machine._model.GetCustomMechanics<ExpandingSymbols>();
                    if (expandingSymbols != null)
                    {
                        bodyText += string.Format("This is an EXPANDING WILD symbol.\nHas a chance to EXPAND and turn ALL SYMBOLS on its reel WILD!\nSubstitutes for ALL symbols except {0}. ", names);
                    }
                    else
                    {
                        bodyText += string.Format("This is a WILD symbol.\nSubstitutes for ALL symbols except {0}.\nDoes not substitute for {0} to complete winning {0} combinations or activate the FREE SPINS & BONUS GAMES.", names);
                    }
                        
                    break;
                }
            case SymbolValue.Hi_Bonus:
                {
                    // Pachinko and None both get the Pachinko text. Any other bonus type gets the
                    // generic coin-reveal text, with the game's name taken from
                    // Paytable.GetBonusGameName.
                    if (machine._themeConfig._bonusGameType == SlotMachineBonusGameType.Pachinko || machine._themeConfig._bonusGameType == SlotMachineBonusGameType.None)
                    {
                        bodyText += string.Format("3+ {0} awards the PACHINKO BONUS.\n" +
                            "Land each PACHINKO BALL in a BASKET to WIN the corresponding PRIZE!\nWatch out for pegs and other objects which may throw your Pachinko Ball off course.",
                            symbol._name.ToUpper());

                    }
                    else
                    {
                        bodyText += string.Format("3+ {0} awards the {1} BONUS GAME.\n", 
                                                    symbol._name.ToUpper(),
                                                    Paytable.GetBonusGameName());

                        bodyText += "TOUCH to reveal COINS and WIN!\n Revealing a SPECIAL PRIZE awards ALL currently hidden COIN PRIZES!\nRevealing something BAD ends the BONUS.\nTotal Bonus Prize is the sum of ALL revealed COINS.";
                    }
                        
                    break;
                }
            default:
                {
                    bodyText += symbol._desc;
                    break;
                }
        }

        return bodyText;
    }

	/// <summary>
	/// Returns the caption hint as it is; LayoutSymbolWithDescription hides its caption when the
	/// result is empty.
	/// </summary>
	public static string GenerateSubcaptionText(Symbol symbol) 
	{
		return symbol._paytableHints._captionDetails;
	}
}
