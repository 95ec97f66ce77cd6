/*
 * Builds and navigates the slot machine's paytable window. Just before the window shows,
 * BeforeShow sorts the visible symbols into buckets. It then creates PaytablePages in a fixed
 * order: theme pages, symbol grids, tall symbols, special symbols, whole-screen, expanding,
 * paylines, and a tournament page. Each page is appended to _pages, so creation order is
 * navigation order. Back and forward buttons cycle through _pages with wraparound, and the shown
 * page pushes its caption into the shared caption boxes. A request to open at a given layout made
 * before pages exist is stored and replayed once BeforeShow finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class Paytable : FullScreenWindow
{
    /// <summary>
    /// Serializable so arrays of it can be stored in the theme config's _paytablePages; _singlePage
    /// on any entry makes BeforeShow skip every generated symbol and payline page.
    /// </summary>
    [System.Serializable]
    public class CustomPageInfo{
        public string _captionText;
        public string _detailsText;
        public Sprite _sprite;
        public bool _singlePage;
    }

    public PaytablePage _pagePrefab;
    public PaytableSymbol _symbolPrefab;
    public PaytablePayline _paylinePrefab;

    public Transform _backButton;
    public Transform _forwardButton;
    public Canvas _canvas;
    public RectTransform _panelMain;

    public Transform _rootPages;
    public TextBoxProxy _caption;
    public TextBoxProxy _captionDetails;

    /// <summary>
    /// When true, wild, bonus and scatter symbols are left out of the high-symbol grid and each
    /// gets its own description page instead.
    /// </summary>
    public bool _oneSpecialSymbolPerPage = true;
    /// <summary>
    /// Page size for payline pages; 45 lines at 30 per page give pages of 30 and 15.
    /// </summary>
    public int _maxNumberOfPaylinesPerPage = 30;
    /// <summary>
    /// Page size for CreateTallSymbolsPages.
    /// </summary>
    public int _tallSymbolsPerPage = 2;
    /// <summary>
    /// Grid size for CreateSymbolsPages; a list of 8 becomes pages of 6 and 2.
    /// </summary>
    public int _symbolsPerPage = 6;

    /// <summary>
    /// Template for the ways-to-pay page; tokens such as %MIN_BET% and %SPECIAL% are substituted by
    /// FormatWaysToPayText.
    /// </summary>
    [Multiline]
    public string _waysToPayText = "Playing ways to pay machine.";
    /// <summary>
    /// Fallback used by SetCaption whenever a page's caption is empty, and the caption on every
    /// symbol-grid page.
    /// </summary>
    public string _defaultCaptionText = "PAY TABLE";

    /// <summary>
    /// Pages in display order; CreatePage appends, and all navigation indexes into this list.
    /// </summary>
    List<PaytablePage> _pages = new List<PaytablePage>();
    /// <summary>
    /// -1 means no page shown yet, so the first SyncShowPage call is never stopped by its same-page
    /// check.
    /// </summary>
    int _currentPage = -1;

    /// <summary>
    /// Index opened at the end of BeforeShow; set by SetPageToLayout.
    /// </summary>
    int _startPage;
    /// <summary>
    /// Deferred SetPageToLayout call captured while pages don't exist yet; BeforeShow invokes it
    /// after building them. Only the latest request is kept.
    /// </summary>
    System.Action _setStartPage;
    /// <summary>
    /// Set once BeforeShow has built the pages; until then SetPageToLayout defers itself.
    /// </summary>
    bool _isSetup;

    SlotMachine _slotMachine;

    public static Paytable instance;

    /// <summary>
    /// Registers the singleton before base.Awake, caches the slot machine, and points the window's
    /// animated transform at the main panel with no expand-from origin. An assigned canvas renders
    /// through the UI camera.
    /// </summary>
    public override void Awake()
    {
        instance = this;
        base.Awake();

        _slotMachine = SlotMachine.instance;
        _t = _panelMain.transform;
        _expandFromPosition = null;

        if (_canvas != null) {
            _canvas.worldCamera = CameraLocator.instance._ui;
        }
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    protected override void BeforeShow()
    {
        if (_slotMachine == null)
        {
            Debug.LogError("SlotMachine is null.");
            // Returning here leaves _isSetup false, so any SetPageToLayout request stays deferred.
            return;
        }

        // A copy, so the bucketing and later passes work on a snapshot of the model's symbol list.
        List<Symbol> allSymbols = new List<Symbol>(_slotMachine._symbolCollectionManager._model._symbols);
        List<Symbol> wholeScreenSymbols = new List<Symbol>();
        List<Symbol> tallSymbols = new List<Symbol>();
        List<Symbol> expandingSymbols = new List<Symbol>();
        List<Symbol> hiSymbols = new List<Symbol>();
        List<Symbol> normalMidSymbols = new List<Symbol>();
        List<Symbol> normalLowSymbols = new List<Symbol>();

        for(int i = 0; i < allSymbols.Count; ++i)
        {
            Symbol symbol = allSymbols[i];

            // Hidden symbols get no bucket and so no generated symbol page.
            if (symbol._paytableHints._hidden)
                continue;

            bool symbolUsed = false;
            // Buckets are checked in priority order: expanding, then whole-screen, then tall, then
            // by value range. A whole-screen symbol with _duplicateInAllList also falls through
            // into the value buckets.
            if (symbol._paytableHints._isExpandingSymbol)
            {
                expandingSymbols.Add(symbol);
                symbolUsed = true;
            }

            if (symbol._paytableHints._wholeScreen && !symbolUsed)
            {
                wholeScreenSymbols.Add(symbol);

                if (symbol._paytableHints._duplicateInAllList)
                    symbolUsed = false;
                else
                    symbolUsed = true;
            }

            if(!symbolUsed)
            {
                if (symbol._paytableHints._isTallSymbol)
                {
                    tallSymbols.Add(symbol);
                }
                else if (symbol._value <= SymbolValue.Normal_Diamond)
                {
                    if (symbol._paytableHints._isMidSymbol)
                    {
                        normalMidSymbols.Add(symbol);
                    }
                    else
                    {
                        normalLowSymbols.Add(symbol);
                    }
                }
                else if (symbol._value <= SymbolValue.Hi_Boss)
                {
                    normalMidSymbols.Add(symbol);
                }
                else
                {
                    hiSymbols.Add(symbol);
                }
            }
        }

        // SymbolSort orders by descending value, so the highest-valued symbols come first on each
        // page.
        wholeScreenSymbols.Sort(SymbolSort);
        tallSymbols.Sort(SymbolSort);
        hiSymbols.Sort(SymbolSort);
        normalMidSymbols.Sort(SymbolSort);
        normalLowSymbols.Sort(SymbolSort);

        bool skipOtherPages = false;
        // Theme-authored pages come first; a _singlePage entry sets the flag so only they, plus
        // any tournament page, are shown.
        CreateThemeSpecificPages(ref skipOtherPages);

        if (!skipOtherPages)
        {
            if (!_oneSpecialSymbolPerPage)
            {
                CreateSymbolsPages(hiSymbols);
            }
            else
            {
                // Special symbols are removed here because CreateSpecialSymbolsPages gives each
                // one its own page below.
                CreateSymbolsPages(hiSymbols.FindAll(s => s._value != SymbolValue.Hi_Wild && s._value != SymbolValue.Hi_Bonus && s._value != SymbolValue.Hi_Scatter));
            }

            CreateTallSymbolsPages(tallSymbols);
            CreateSymbolsPages(normalMidSymbols);
            CreateSymbolsPages(normalLowSymbols);

			
			
            if (_oneSpecialSymbolPerPage)
            {
                // Passed the full unsorted list; that method does its own hidden and expanding
                // filtering and picks out wild, bonus and scatter.
                CreateSpecialSymbolsPages(allSymbols);
            }

            CreateWholeScreenSymbolsPages(wholeScreenSymbols);
            CreateExpandingSymbolsPages(expandingSymbols);
            CreatePaylinesPages();

        }

        // tournament page, not dependent on game content - just show it anyway
        if (TournamentDataManager.instance.InTournament())
        {
            CreateTournamentPage();
        }

        // Pages are marked built before the deferred request is replayed; otherwise
        // SetPageToLayout would just defer itself again.
        _isSetup = true;
        if(_setStartPage != null)
        {
            _setStartPage();
        }
        // If the replayed request already showed _startPage, this call returns early on the
        // same-page check.
        SyncShowPage(_startPage);
    }

    /// <summary>
    /// Once fully shown, the reels and off-screen animations are disabled while the paytable covers
    /// them; Hide turns them back on.
    /// </summary>
    protected override void AfterShow()
    {
        base.AfterShow();
        if(_shown)
        {
            _slotMachine._uiManagerSlotMachine._reels.gameObject.SetActive(false);
            OffScreenCameras.instance._animationsRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Re-enables the reels and animations whatever the window's state, undoing AfterShow.
    /// </summary>
    public override void Hide(bool overrideAdvance, bool runPendingActions)
    {
        base.Hide(overrideAdvance, runPendingActions);
        _slotMachine._uiManagerSlotMachine._reels.gameObject.SetActive(true);
        OffScreenCameras.instance._animationsRoot.gameObject.SetActive(true);
    }

    /// <summary>
    /// Adds one CustomPage per theme entry in array order. A null or empty array adds nothing and
    /// leaves skipOtherPages false.
    /// </summary>
    void CreateThemeSpecificPages(ref bool skipOtherPages)
    {
        CustomPageInfo[] pages = _slotMachine._themeConfig._paytablePages;

        if(pages == null || pages.Length == 0)
        {
            return;
        }

        for(int i = 0; i < pages.Length; ++i)
        {
            CustomPageInfo pageInfo = pages[i];
            if(pageInfo._singlePage)
            {
                skipOtherPages = true;
            }

            PaytablePage page = CreatePage();
            page.SetData(this, PaytablePage.Layout.CustomPage, pageInfo);
            page.SetCaption(pageInfo._captionText, pageInfo._detailsText);
        }
    }

    /// <summary>
    /// A page closes when k+1 is a multiple of _symbolsPerPage or at the last symbol. With 8
    /// symbols and 6 per page, pages close at k=5 and k=7. The same buffer is cleared after each
    /// page receives it through SetData.
    /// </summary>
    void CreateSymbolsPages(List<Symbol> symbols)
    {
        if(symbols.Count == 0)
        {
            return;
        }

        List<Symbol> symbolBuffer = new List<Symbol>();

        for (int k = 0; k < symbols.Count; ++k)
        {
            symbolBuffer.Add(symbols[k]);
            
            if ((k + 1) % _symbolsPerPage == 0 || k == symbols.Count - 1)
            {
                if (symbolBuffer.Count != 0)
                {
                    PaytablePage pageScript = CreatePage();
                    pageScript.SetData(this, PaytablePage.Layout.Symbols, symbolBuffer, _symbolPrefab);
                    SetSymbolsCaption(pageScript);
                    symbolBuffer.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Same chunking as CreateSymbolsPages using _tallSymbolsPerPage; an empty list never enters
    /// the loop. Themes whose tall symbols span more than two rows use the full-height layout.
    /// </summary>
    void CreateTallSymbolsPages(List<Symbol> symbols)
    {
        List<Symbol> symbolBuffer = new List<Symbol>();

        for (int k = 0; k < symbols.Count; ++k)
        {
            symbolBuffer.Add(symbols[k]);

            if ((k + 1) % _tallSymbolsPerPage == 0 || k == symbols.Count - 1)
            {
                if (symbolBuffer.Count != 0)
                {
                    PaytablePage pageScript = CreatePage();
                    if (_slotMachine._themeConfig._tallSymbolHeight > 2)
                    {
                        pageScript.SetData(this, PaytablePage.Layout.TallSymbolsFull, symbolBuffer, _symbolPrefab);
                    }
                    else
                    {
                        pageScript.SetData(this, PaytablePage.Layout.TallSymbols, symbolBuffer, _symbolPrefab);
                    }
                    
                    SetSymbolsCaption(pageScript);
                    symbolBuffer.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Adds one fixed-text page, and only while a tournament is running.
    /// </summary>
    void CreateTournamentPage()
    {
        if (TournamentDataManager.instance.InTournament())
        {
            PaytablePage pageScript = CreatePage();

            string caption = "JACKPOT TOURNAMENT!";
            string details = "Bet BIG for a chance to win the JACKPOT!";

            pageScript.SetData(this, PaytablePage.Layout.Tournament);
            pageScript.SetCaption(caption, details);
        }
    }

    /// <summary>
    /// Symbol-grid pages share the default caption. The details give the payline count, or for
    /// ways-to-pay machines 243 ways on 3x5 reels and 1024 otherwise.
    /// </summary>
    void SetSymbolsCaption(PaytablePage page)
    {
        string captionDetails;

        if(!_slotMachine._themeConfig._use1024Paylines)
        {
            captionDetails = string.Format("This game plays {0} lines.", SlotMachine.instance._spinResolver._payLines.Count);
        }
        else
        {
            int numWays = (_slotMachine._themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config3x5) ? 243 : 1024;
            captionDetails = string.Format("This game plays {0} ways.", numWays);
        }
            
        page.SetCaption(_defaultCaptionText, captionDetails);
    }

    /// <summary>
    /// One page per expanding symbol, in the model's order, since this list isn't sorted.
    /// </summary>
    void CreateExpandingSymbolsPages(List<Symbol> symbols)
    {
        for(int i = 0; i < symbols.Count; i++)
        {
            PaytablePage pageScript = CreatePage();
            Symbol incomingSymbol =  symbols[i];

            pageScript.SetData(this, PaytablePage.Layout.ExpandingSymbol, incomingSymbol, _symbolPrefab);
            pageScript.SetCaption(GetSymbolCaption(incomingSymbol),"Chance to EXPAND making its entire reel WILD!");
        }
    }

    /// <summary>
    /// One description page per whole-screen symbol; the tall hint picks the tall layout.
    /// </summary>
    void CreateWholeScreenSymbolsPages(List<Symbol> symbols)
    {
        Symbol symbol;
        for (int i = 0; i < symbols.Count; ++i)
        {
            symbol = symbols[i];
            PaytablePage pageScript = CreatePage();

            if (symbol._paytableHints._isTallSymbol)
            {
                pageScript.SetData(this, PaytablePage.Layout.TallSymbolWithDescription, symbol, _symbolPrefab);
            }
            else
            {
                pageScript.SetData(this, PaytablePage.Layout.SymbolWithDescription, symbol, _symbolPrefab);
            }

            pageScript.SetCaption(GetSymbolCaption(symbol), GetSymbolCaptionDetails(symbol));
        }
    }

    /// <summary>
    /// Walks the model's list and gives each visible, non-expanding wild, bonus or scatter its own
    /// description page, in model order.
    /// </summary>
    void CreateSpecialSymbolsPages(List<Symbol> symbols)
    {
        Symbol symbol;
        Symbol specialSymbolUsed;
        for (int i = 0; i < symbols.Count; ++i)
        {
            symbol = symbols[i];

            if (symbol._paytableHints._hidden || symbol._paytableHints._isExpandingSymbol)
                continue;

            specialSymbolUsed = null;

            switch (symbol._value)
            {
                case SymbolValue.Hi_Wild:
                    specialSymbolUsed = symbol;
                    break;
                case SymbolValue.Hi_Bonus:
                    specialSymbolUsed = symbol;
                    break;
                case SymbolValue.Hi_Scatter:
                    specialSymbolUsed = symbol;
                    break;

                default:
                    break;
            }

            if (specialSymbolUsed != null)
            {
                PaytablePage pageScript = CreatePage();

                if (specialSymbolUsed._paytableHints._isTallSymbol)
                {
                    pageScript.SetData(this, PaytablePage.Layout.TallSymbolWithDescription, symbol, _symbolPrefab);
                }
                else
                {
                    pageScript.SetData(this, PaytablePage.Layout.SymbolWithDescription, symbol, _symbolPrefab);
                }

                pageScript.SetCaption(GetSymbolCaption(symbol), GetSymbolCaptionDetails(symbol));
            }
        }
    }

    /// <summary>
    /// Ways-to-pay machines get one text page built from _waysToPayText. Otherwise paylines are
    /// chunked by _maxNumberOfPaylinesPerPage, and each page gets the index of its first line. With
    /// 45 lines at 30 per page, i=29 gives start 0, and i=44 gives 44/30*30 = 30.
    /// </summary>
    void CreatePaylinesPages()
    {
        if (_slotMachine._themeConfig._use1024Paylines)
        {
            PaytablePage pageScript = CreatePage();
            pageScript.SetData(this, PaytablePage.Layout.Paylines1024, FormatWaysToPayText(_waysToPayText));
            int numWays = (_slotMachine._themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config3x5) ? 243 : 1024;
            pageScript.SetCaption(string.Format("{0} WAYS TO WIN", numWays), string.Empty);
        }
        else
        {
            List<int[]> paylinesUsed = new List<int[]>();
            List<int[]> paylines = SlotMachine.instance._spinResolver._payLines;
            int totalPaylines = paylines.Count;

            for (int i = 0; i < totalPaylines; ++i)
            {
                int[] payline = paylines[i];
                paylinesUsed.Add(payline);

                if ((i + 1) % _maxNumberOfPaylinesPerPage == 0 || i == totalPaylines - 1)
                {
                    PaytablePage pageScript = CreatePage();

                    int startIndex = (i / _maxNumberOfPaylinesPerPage) * _maxNumberOfPaylinesPerPage;
                    pageScript.SetData(this, PaytablePage.Layout.Paylines, paylinesUsed, startIndex, _slotMachine._themeConfig._reelConfigId, _paylinePrefab);

                    // Details mention special symbols paying anywhere only if the machine has one;
                    // an empty string makes SetCaption hide the details box.
                    string captionDetails = GetSpecialSymbolNames() != string.Empty ? FormatWaysToPayText("All pays left to right except %SPECIAL% which pay ANY.") : string.Empty;
                    pageScript.SetCaption(string.Format("{0} PAY LINES", totalPaylines), captionDetails);

                    paylinesUsed.Clear();
                }
            }
        }
    }

    /// <summary>
    /// The symbol's authored caption wins, then fixed titles for bonus and scatter. A wild named
    /// Ruby becomes WILD RUBY; one named Wild falls through to the generic form, WILD SYMBOL.
    /// </summary>
    string GetSymbolCaption(Symbol symbol)
    {
        if (symbol._paytableHints._caption != string.Empty)
        {
            return symbol._paytableHints._caption;
        }

        switch(symbol._value)
        {
            case SymbolValue.Hi_Bonus:
                return GetBonusGameName().ToUpper() + " BONUS";

            case SymbolValue.Hi_Scatter:
                return "FREE SPINS";

            case SymbolValue.Hi_Wild:
                if(symbol._name.ToUpper() != "WILD")
                    return "WILD " + symbol._name.ToUpper();
                break;
        }

        return (symbol._name + " symbol").ToUpper();
    }

    /// <summary>
    /// Authored details win. Otherwise bonus text depends on the bonus game type, scatter quotes
    /// the free-spin amount, and wild lists the bonus and scatter names. Other symbols get an empty
    /// string, which hides the details box.
    /// </summary>
    string GetSymbolCaptionDetails(Symbol symbol)
    {
        if (symbol._paytableHints._captionDetails != string.Empty)
        {
            return symbol._paytableHints._captionDetails;
        }

        switch(symbol._value)
        {
            case SymbolValue.Hi_Bonus:
                switch (_slotMachine._themeConfig._bonusGameType)
                {
                    case SlotMachineBonusGameType.OldBonus:
                    case SlotMachineBonusGameType.Pachinko:
                        return "WIN BIG with 10 FREE Pachinko Balls!";
                    case SlotMachineBonusGameType.ProgressivePick:
                        return "Find the PRIZE to WIN BIG!";
                    default:
                        return "WIN BIG with the " + _slotMachine._themeConfig._name + " BONUS GAME!";

                }

            case SymbolValue.Hi_Scatter:
                return "Go for BIG WINS with " + GetFreeSpinsAmount() + " FREE SPINS!";

            case SymbolValue.Hi_Wild:
                return "Substitutes for ALL symbols except " + GetBonusAndScatterNames() + ".";
        }

        return string.Empty;
    }

    /// <summary>
    /// Pachinko and OldBonus read as pachinko. Otherwise the mini-game prefab's MiniGameBase name
    /// is used if present and non-empty, falling back to the theme name.
    /// </summary>
    public static string GetBonusGameName()
    {
        SlotMachine slotMachine = SlotMachine.instance;
        if (slotMachine._themeConfig._bonusGameType == SlotMachineBonusGameType.Pachinko || slotMachine._themeConfig._bonusGameType == SlotMachineBonusGameType.OldBonus)
        {
            return "pachinko";
        }
        else
        {
            MiniGameBase miniGameBase = slotMachine._themeConfig._genericMiniGamePrefab.GetComponent<MiniGameBase>();
            if(miniGameBase != null && miniGameBase._name != string.Empty)
            {
                return miniGameBase._name;
            }
            
            return slotMachine._themeConfig._name;
        }
    }

    /// <summary>
    /// Without custom free-spin mechanics the text is 5. If _on5Amount differs from _on2Amount, say
    /// 10 and 5, it reads up to 10; otherwise the shared value is shown.
    /// </summary>
    public static string GetFreeSpinsAmount()
    {
        SlotMachine slotMachine = SlotMachine.instance;
        CustomFreeSpins customFreeSpins = slotMachine._model.GetCustomMechanics<CustomFreeSpins>();

        if(customFreeSpins == null)
        {
            return 5.ToString();
        }
        else if(customFreeSpins._on5Amount != customFreeSpins._on2Amount)
        {
            return "up to " + customFreeSpins._on5Amount;
        }
        else
        {
            return customFreeSpins._on2Amount.ToString();
        }
    }

    /// <summary>
    /// Parents without keeping world placement, then resets local scale and position so each page
    /// sits at the root's origin. Appending here makes creation order the page order.
    /// </summary>
    PaytablePage CreatePage()
    {
        PaytablePage instance = GameObject.Instantiate(_pagePrefab);

        instance._t.SetParent(_rootPages, false);
        instance._t.localScale = Vector3.one;
        instance._t.localPosition = Vector3.zero;

        _pages.Add(instance);
        return instance;
    }

    /// <summary>
    /// Requests for the current page return before anything changes. Otherwise the index is
    /// clamped, only the matching page is activated, and its caption is copied to the shared boxes.
    /// </summary>
    void SyncShowPage(int pageIndex)
    {
        if (_currentPage == pageIndex)
            return;

        pageIndex = Mathf.Clamp(pageIndex, 0, _pages.Count);

        for (int i = 0; i < _pages.Count; ++i)
        {
            if (i == pageIndex)
            {
                _pages[i].gameObject.SetActive(true);
                SetCaption(_pages[i]._captionText, _pages[i]._detailsText);
                _currentPage = pageIndex;
            }
            else
            {
                _pages[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides back on the first page and forward on the last.
    /// </summary>
    void SyncButtonsState()
    {
        _backButton.gameObject.SetActive(_currentPage != 0);
        _forwardButton.gameObject.SetActive(_currentPage != _pages.Count - 1);
    }

    /// <summary>
    /// An empty caption falls back to _defaultCaptionText, and empty details hide the details box
    /// rather than show blank text. Either box may be unassigned.
    /// </summary>
    public void SetCaption(string caption, string details)
    {
        if (_caption != null) {
            _caption.text = (caption != string.Empty) ? caption : _defaultCaptionText;
        }

        if (_captionDetails != null) {
            if (details != string.Empty)
            {
                _captionDetails.gameObject.SetActive(true);
                _captionDetails.text = details;
            }
            else
            {
                _captionDetails.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Steps back, wrapping from the first page to the last.
    /// </summary>
    public void BackOnClick()
    {
        int targetPage = _currentPage - 1;
        if (targetPage < 0)
            targetPage = _pages.Count - 1;

        SyncShowPage(targetPage);
    }

    /// <summary>
    /// Steps forward, wrapping from the last page to the first.
    /// </summary>
    public void ForwardOnClick()
    {
        int targetPage = _currentPage + 1;
        if (targetPage > _pages.Count - 1)
            targetPage = 0;

        SyncShowPage(targetPage);
    }

    /// <summary>
    /// Opens the page with the given layout after skipping numPageSkips earlier matches; with 1,
    /// the second page of that layout is chosen. Called before pages exist, it stores itself for
    /// BeforeShow to replay. It records _startPage so BeforeShow opens there. No match logs an
    /// error.
    /// </summary>
    public void SetPageToLayout(PaytablePage.Layout layout, int numPageSkips)
    {
        if(!_isSetup)
        {
            _setStartPage = () => { SetPageToLayout(layout, numPageSkips); };
            return;
        }

        for(int i = 0; i < _pages.Count; ++i)
        {
            if(_pages[i]._currentLayout == layout)
            {
                // Post-decrement: the test sees the count before it drops, so 0 selects the first
                // page of this layout.
                if(numPageSkips-- == 0)
                {
                    _startPage = i;
                    SyncShowPage(i);
                    return;
                }
            }
        }

        Debug.LogError("Paytable.SetPageToLayout Error: page not found");
    }

    /// <summary>
    /// Descending by value, so List.Sort puts higher values first.
    /// </summary>
    int SymbolSort(Symbol x, Symbol y)
    {
        if (x._value > y._value)
        {
            return -1;
        }
        else if (x._value < y._value)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Substitutes each known token; tokens absent from the input leave it unchanged, and tokens
    /// whose helper returns empty are removed.
    /// </summary>
    string FormatWaysToPayText(string input)
    {
        string output = input;

        // N0 gives group separators and no decimals; 2500 becomes 2,500 in en-US.
        output = output.Replace("%MIN_BET%", _slotMachine._model._minBetAmount.ToString("N0"));
        output = output.Replace("%PAYLINES_LITERAL%", GetNumberOfPaylinesLiteral());
        output = output.Replace("%SPECIAL%", GetSpecialSymbolNames());
        output = output.Replace("%BASEBET%", GetBaseBet());

        return output;
    }

    /// <summary>
    /// Spells out the ways count for 3x5 and 4x5 ways-to-pay machines; any other case yields empty.
    /// </summary>
    string GetNumberOfPaylinesLiteral()
    {
        if (_slotMachine._themeConfig._use1024Paylines)
        {
            if (_slotMachine._themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config3x5)
            {
                return "two hundred and forty-three";
            }
            else if (_slotMachine._themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config4x5)
            {
                return "one thousand and twenty-four";
            }
        }

        return string.Empty;
    }
    /// <summary>
    /// Fixed base-bet figures for ways-to-pay 3x5 (30) and 4x5 (40); empty otherwise.
    /// </summary>
    string GetBaseBet()
    {
        if (_slotMachine._themeConfig._use1024Paylines)
        {
            if (_slotMachine._themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config3x5)
            {
                return 30.ToString();
            }
            else if (_slotMachine._themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config4x5)
            {
                return 40.ToString();
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Joins the upper-cased names of bonus, scatter, special-1 and star symbols with " &amp; ",
    /// grouped by that value order and then by model order; hidden symbols are included. Empty
    /// means the machine has none.
    /// </summary>
    string GetSpecialSymbolNames()
    {
        List<Symbol> wholeScreenSymbols = new List<Symbol>(_slotMachine._symbolCollectionManager._model._symbols);
        SymbolValue[] specialSymbolUsed = { SymbolValue.Hi_Bonus, SymbolValue.Hi_Scatter, SymbolValue.Hi_Special1 , SymbolValue.Xp_Star};
        string symbolString = string.Empty;

        foreach (SymbolValue special in specialSymbolUsed)
        {
            foreach (Symbol symbol in wholeScreenSymbols)
            {
                if (symbol._value == special)
                {
                    if (symbolString != string.Empty)
                    {
                        symbolString += " & ";
                    }

                    symbolString += symbol._name.ToUpper();
                }
            }
        }

        return symbolString;
    }

    /// <summary>
    /// Same join limited to bonus and scatter, used for the wild's substitution text.
    /// </summary>
    public static string GetBonusAndScatterNames()
    {
        List<Symbol> wholeScreenSymbols = new List<Symbol>(SlotMachine.instance._symbolCollectionManager._model._symbols);
        SymbolValue[] specialSymbolUsed = { SymbolValue.Hi_Bonus, SymbolValue.Hi_Scatter };
        string symbolString = string.Empty;

        foreach (SymbolValue special in specialSymbolUsed)
        {
            foreach (Symbol symbol in wholeScreenSymbols)
            {
                if (symbol._value == special)
                {
                    if (symbolString != string.Empty)
                    {
                        symbolString += " & ";
                    }

                    symbolString += symbol._name.ToUpper();
                }
            }
        }

        return symbolString;
    }
}
