using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

#if (UNITY_IPHONE || UNITY_ANDROID)
using UnityEngine.SocialPlatforms;
#endif

[RequireComponent(typeof(CanvasGroup))]
public class UILobby:MonoBehaviour{
    #region Exposed to Inspector
    public GameObject _content;
    public RectTransform _pageRoot;//The root for the pages

    public GameObject _pagePrefab;//Page Prefab
    public GameObject _defaultTile;//Tile Prefab
    public GameObject _emptyTile;//Empty Prefab
    public GameObject _promoTile; //PromoTile Prefab

    public int _maxPagesVisible = 3;//how many pages are in memory at a given time
    public int _pagePadding = 10;//Padding between pages

    public Button _nextButton;//the next button
    public Button _prevButton;//the prev button
    public bool _useNextPrevButtons = true;//Use the Next and Prev buttons?
    public float _btnFadeTimeIn = 0.7f;//Time for the button to fade in after swiiping/dragging
    public float _btnFadeTimeOut = 0.3f;//Time for the button to fade out after swiiping/dragging

    public bool _startPlayingAfterJump;
    public GameObject _preloader;

    public bool _useMask = true;
    public bool _useLocalData = true;//use data stored on ths prefab
    public GameObject[] _enableOnLoad;//loading screen

    public bool _loaded;
    public bool _locked;
    public UITileBase _highestUnlockedTheme;

    public RectTransform _backgroundRectTrasnform;

    public GameObject _maskPanel;
    #endregion
    #region Public vars
    [HideInInspector]public List<UITileBase> _tiles = new List<UITileBase>();
    #endregion
    #region Private/Protected vars
    //View stuff
    private UICenterOnChild _center;
    //--------------------------------------
    //Locked Level vars
    private bool _updateLockedLevel;
    private bool _jumpToTheme;
    private string _jumpToThemeId;
	//--------------------------------------
	
    //View stuff
    private List<string> _themes = new List<string>();
    [System.Serializable]public class Page{//Page that holds a column/item, Useful for when you want multiple items vertically
		public int _id;//which page it is.  NOT Z. DONT USE THAT!
		public UIPage _page;//When a page is created and populates, it gets put in here.
		public List<Column> _columnList = new List<Column>();
		public Page(){}

		public void Add(Column col){
			_columnList.Add(col);
		}
	}

    protected int _columnsPerPage = 3;
    protected int _itemsPerColumn = 2;
    private LayoutElement _rootLayout;
    //Pages
    private readonly List<Page> _pages = new List<Page>();//page list
    private Mask _pageMask;
    private Image _pageImageMask;
    private bool _needReload = true;  //records whether we need to load in the centered pages.
    private RectTransform _rectTrans;
    private RectTransform _scrollRect;
    //Sprite Masking stuff
    private List<GameObject> _spriteMasks;
    //Defreeze animation masking stuff
    private FCSymbolMask[] _animationMasks; 
    private static UILobby _inst;
    private ScrollRect _scrollView;
    private CanvasGroup _group;

    private List<Column> _lobbyData = new List<Column>();//each object represents a different column in the lobby. can have multiple "parents" or tiles

    #endregion

    public RectTransform rect {
        get {
            if (_rectTrans == null){
                _rectTrans = this.gameObject.GetComponent<RectTransform>();
            }
            return _rectTrans;
        }
    }
    public static UILobby instance{
        get{
            if(_inst == null){
				_inst = FindObjectOfType<UILobby>();
			}
            return _inst;
        }
    }

    public static string path { get { return "TileLobby/Themes/"; } }

//*************************************************************************************************************

    void Awake(){
        _inst = this;
        _group = GetComponent<CanvasGroup>();
        _center = GetComponentInChildren<UICenterOnChild>();
        _scrollView = GetComponentInChildren<ScrollRect>();
        _scrollRect = _scrollView.transform as RectTransform;
        _rootLayout = _pageRoot.GetComponent<LayoutElement>();
        _pageMask = GetComponentInChildren<Mask>();
        if(_center != null){
            _center.onFinished += OnViewFinished;
            _center.onCenter += OnViewCentered;
        }
        if(_pageMask != null){
            _pageImageMask = _pageMask.GetComponent<Image>();
        }
        if(_rootLayout == null){
            _rootLayout = _pageRoot.gameObject.AddComponent<LayoutElement>();
        }

        if (GameSettings.instance != null) {
            _columnsPerPage = GameSettings.instance._columnsPerPage;
            _itemsPerColumn = GameSettings.instance._itemsPerColumn;
        }
        else {
            Debug.LogError("GameSettings.instance == null");
        }

        // we are wanting an aspect close to 1.33/1.333/4:3 but want to work with aspects that are larger. below 1.34 and its too writhny
        RectTransform rt = _pageRoot.parent.GetComponent<RectTransform>();
        if (CameraLocator.instance._ui.aspect < 1.34f) {
            rt.localScale = Vector3.one;
        }

        SlotMachineLobbyConfig[] themes = GameSettings.instance._themes;
        for (int p = 0, pLen = themes.Count(); p < pLen; p++){
            _themes.Add(themes[p]._id);
        }
    }

	//Set the callbacks when the tuning data gets loaded
    void Start() {//Start
        TuningDataManager.instance.AddOnGotTuningDataCallback(OnDataLoaded);
        TweenAlpha.Begin(gameObject, 0.3f, 1.0f).from = 0.0f;
	}

	//Initialize things
	void OnEnable(){
        _preloader.SetActive(true);
        for (int e = 0, eLen = _enableOnLoad.Length; e < eLen; e++) {
            _enableOnLoad[e].SetActive(false);
        }
        if (_pageMask != null){
            _pageMask.enabled = _useMask;
            _pageImageMask.enabled = _useMask;
        }
		if (_updateLockedLevel){
            _updateLockedLevel = false;
            ResetLockedStatus();
        }

		//Jumps to theme if the param _jumpToTheme is true from a deep link
        if (_jumpToTheme){
            SelectTheme(_jumpToThemeId, 0.25f, false);
            _jumpToTheme = false;
        }

         FullScreenWindow._onOtherWindowClosed += OnOtherWindowClosed;
		FullScreenWindow._onOtherWindowClosing += OnOtherWindowClosing;
		FullScreenWindow._onOtherWindowOpened += OnOtherOpened;
		FullScreenWindow._onOtherWindowOpening += OnOtherOpening;
	}
	void OnDisable() {
        FullScreenWindow._onOtherWindowClosed -= OnOtherWindowClosed;
		FullScreenWindow._onOtherWindowClosing -= OnOtherWindowClosing;
		FullScreenWindow._onOtherWindowOpened -= OnOtherOpened;
		FullScreenWindow._onOtherWindowOpening -= OnOtherOpening;
    }

//*************************************************************************************************************
	public void Disable(){
		_group.blocksRaycasts = false;
	}

	public void Enable() {
		_group.blocksRaycasts = true;
	}

	/* Destroys the pages in the lobby on exit.  SHOULD BE CALLED WHEN CHANGING SCENES */
	public void UnloadPages(){
		//for each page that is not null, destroy it.
		for (int p = 0, pLen = _pages.Count; p < pLen; p++){
			UIPage pg = _pages[p]._page;
			if(pg != null){
	            if(pg.gameObject != _center.centeredObject){
					Destroy(pg.gameObject);
					_pages[p]._page = null;
	            }
			}
		}
		UiManager.instance.UnloadAssets(0.05f);
	}

    public void Hide() {
		_group.blocksRaycasts = false;
        TweenAlpha.Begin(gameObject,0.1f, 0f).onFinished = OnFinishHiding;
    }

    private void OnFinishHiding() {
		//for each page that is not null, destroy it.
		for (int p1 = 0, pLen = _pages.Count; p1 < pLen; p1++){
			UIPage pg = _pages[p1]._page;
			if(pg != null){
				Destroy(pg.gameObject);
				_pages[p1]._page = null;
			}
		}
		_content.SetActive(false);
		gameObject.SetActive(false);
		_pages.Clear();
		_needReload = true;
		UiManager.instance.UnloadAssets(0.05f);
    }

    public void Show() {
		_group.blocksRaycasts = true;
		_content.SetActive(true);
		gameObject.SetActive(true);
		TweenAlpha.Begin(gameObject, 0.1f, 1f).onFinished = null;
		if (_needReload){
            Rebuild();
        } else {
			foreach(Page pages in _pages){
				if(pages._page	!=	null){
					pages._page.UpdateBorders();
				}
			}
		}
    }

    private void OnOtherOpened(iWindow obj) {
	}

	private void OnOtherOpening(iWindow obj) {
		//disable sprite mask
		_spriteMasks = new List<GameObject>();
		SpriteMask[] sms = GetComponentsInChildren<SpriteMask>();
		foreach(SpriteMask sm in sms){
			sm.gameObject.SetActive(false);
			_spriteMasks.Add(sm.gameObject);
		}
	}

	private void OnOtherWindowClosing() {
	}

	private void OnOtherWindowClosed() {
		//Re enable sprite mask
		foreach(GameObject go in _spriteMasks){
			if(go != null && go.gameObject != null){
				go.gameObject.SetActive(true);
			}
		}
		_spriteMasks.Clear();
	}



    private void OnDataLoaded(TuningData data) {
		if (_needReload){
			Rebuild();
        } else {
			ResetLockedStatus();
			SelectTheme(HelperMethods.GetLastMachineOrHighestPlayable());
        }

	}

//*************************************************************************************************************
    private void OnViewCentered(GameObject go){
		SetLockStatus(false);
        GetNextPages();
        CheckButtons();
    }
    private void OnViewFinished(){
		SetLockStatus(false);
        GetNextPages();
        DestroyPages();
        CheckButtons();
    }
    private void CheckButtons(){
        if(_useNextPrevButtons == false){return;}

        int centeredPage = _center.centeredObject == null ? _center.selected : _center.centeredObject.GetComponent<UIPage>()._id;
        //swap buttons if first or last
        if (centeredPage >= _pages.Count - 1){
            if (_nextButton.interactable){
                _nextButton.interactable = false;
                TweenAlpha.Begin(_nextButton.gameObject, _btnFadeTimeOut, 0);
            }
        } else if (!_nextButton.interactable){
            _nextButton.interactable = true;
            TweenAlpha.Begin(_nextButton.gameObject, _btnFadeTimeIn, 1);
        }

        if (centeredPage == 0){
            if (_prevButton.interactable){
                _prevButton.interactable = false;
                TweenAlpha.Begin(_prevButton.gameObject, _btnFadeTimeOut, 0);
            }
        } else if (!_prevButton.interactable){
            _prevButton.interactable = true;
            TweenAlpha.Begin(_prevButton.gameObject, _btnFadeTimeIn, 1);
        }
    }

//*************************************************************************************************************

    //GETTA
    public int GetCountOfPages() {return _pages == null ? 0 : _pages.Count;}

    public void SetLockStatus(bool locked) {
        _locked = locked;
    }


//*************************************************************************************************************

    public void LeftTabClicked() {
        if (!_locked) {
            _center.CenterOnPrev();
        } else {
			FC.Debug.Log("Lobby is locked!  Cannot tab to the left!");
        }
    }

    public void RightTabClicked() {
			if (!_locked){
           _center.CenterOnNext();
         } else {
			FC.Debug.Log("Lobby is locked!  Cannot tab to the right!");
         }
    }


//*************************************************************************************************************
//In case the playeragain window's onclick clicks to play ANOTHER theme. We're adding the highest unlocked theme in the playeragain window so that he doesn't pick something that he would've unlocked right aftr a few spins
    public void SetThemeUnlockPromo() {
        //update the themes.  This will check if somebody can play the "highest unlocked theme".
	    ResetLockedStatus();
    }


//*************************************************************************************************************
    //hides animation masks
    public void HideAnimationMasks() {
        _animationMasks = GetComponentsInChildren<FCSymbolMask>();
        for (int a = 0, aLen = _animationMasks.Length; a < aLen; a++) {
            _animationMasks[a].gameObject.SetActive(false);
        }
    }


    //shows animation masks
    public void ShowAnimationMasks() {
        for (int a = 0, aLen = _animationMasks.Length; a < aLen; a++){
            FCSymbolMask gi = _animationMasks[a];
            if (gi != null){
                gi.gameObject.SetActive(true);
            }
        }
    }
//*************************************************************************************************************
    //The dataset we generated earlier is used in this function.  
    [ContextMenu("Rebuild")]
    public void Rebuild() {//Rebuild
		FC.Debug.Log("-- Lobby Rebuild");
		if(!_loaded){
			_loaded = true;
			UiManager.instance.SetUiButtonsToProperStatus();
		}
		
        _lobbyData.Clear();

		if(_useLocalData){
	        List<Tile> _allThemesList = new List<Tile>(){
	            //Make sure that promos is always at the beginning
				new Tile(false,UnityEngine.Random.value >= 0.5f?"promos":"promos2", true, false)
	        };

	        foreach (var theme in _themes) {
	            _allThemesList.Add(new Tile(false, theme, false, false));
	        }

	        //Set up the lobbyData.
	        if (_itemsPerColumn == 1){
	            for (int i = 0; i < _allThemesList.Count; i++) {// Create 1 column per item.  Count=9, so we create 9 columns that each has 1 tile in them
	                _lobbyData.Add(new Column(_allThemesList[i],null));
	            }
	        } else {//putting 2 tiles in a column.
	            for (int i = 0, count2=-0; i < _allThemesList.Count; i++) {
	                if(count2 >= _columnsPerPage){// if we're at the max columns for a page, add the number of columns that we need to move to the next page and inc by 1 so that we're on a new page
	                    i += _columnsPerPage;
	                    count2 = 0;
	                }
	                int tileId = i + _columnsPerPage;//because the first Tile is the same id as the parent.  
	                if (i > _allThemesList.Count - 1) {break;}
	                    _lobbyData.Add(new Column(_allThemesList[i],
	                                                _allThemesList[i].tall?null:
															(tileId<_allThemesList.Count?_allThemesList[tileId]:null)
											));
						count2++;
	            }
	        }
		}

        if (_lobbyData == null || _lobbyData.Count == 0){
            FC.Debug.LogWarning("LobbyData is empty");
            return;
        }

        // calculate number of pages, this is based on the number of columns returned when we asked the lobby how many items should be per column
        int pageCount = (int)Math.Ceiling((_lobbyData.Count / (float)_columnsPerPage));
        _pages.Clear();
        for (int i = 0;i < pageCount; i++){
            Page page = new Page();
            page._id = i;
            _pages.Add(page);
        }

		int ptr = 0;//pointer for _pages
        for (int i = 0, iLen = _lobbyData.Count; i < iLen; i++){
			Page pg = _pages[ptr];//check if we need another page
			Column col = _lobbyData[i];
			if(pg._columnList.Count >= _columnsPerPage){//if the current "page" is too full, move on to the next page.
				ptr++;
				if(ptr > _pages.Count-1){//safety check.  Like hell this ever happens
					ptr = _pages.Count-1;
				}
				pg = _pages[ptr];
			}
            if (pg != null) {
				pg.Add(col);
			}
        }

		_pageRoot.sizeDelta = new Vector2((_scrollRect.sizeDelta.x + _pagePadding) * _pages.Count, _scrollRect.sizeDelta.y);
        //get last played theme or highest playable if the last played theme does not exist
        string lastPlayedTheme = HelperMethods.GetLastMachineOrHighestPlayable();
		if(_themes.Contains(lastPlayedTheme) == false){
			lastPlayedTheme = UiManager.GetFirstTheme();
		}
        //Set the view
        if (_needReload){
			Page centered = FindThemeOnPage(lastPlayedTheme);
			int minId = 0;
			int maxId = _maxPagesVisible;
			int loadedId = 0;
			if(centered != null){
	            minId = Mathf.Max(0, centered._id - 1);
	            maxId = minId + _maxPagesVisible;
				loadedId = centered._id;//track number of the page that's centered. NOT TO BE CONFUSED WITH _id;
			}
            maxId =  Mathf.Min(_pages.Count-1,maxId);
			_center.SetSelected(loadedId);

            for (int i = minId, iLen = maxId; i < iLen; i++) {
                GetPage(i, _pages);
            }
            _needReload = false;
        }
	    SelectTheme(lastPlayedTheme);
        _preloader.SetActive(false);
        for (int e = 0, eLen = _enableOnLoad.Length; e < eLen; e++) {
            _enableOnLoad[e].SetActive(true);
        }
    }


	private bool IsThemeUnlocked(string theme){
		if(theme == UiManager.GetFirstTheme()){
			return true;
		}
		if(DataPersister.instance._data.unlockedMachines != null && DataPersister.instance._data.unlockedMachines.Contains(theme)){
			return true;
		}
		return PromoWindow.instance.IsThemeUnlocked(theme);
	}

//The carousel has some pages that are maybe not ready for visualization.  As such, we need to load in the pages when they're needed.  Now they store the next and prev pages.
    public void GetNextPages() {
		//Prepare for the next page. only once page needs to be updated per navigation since center is only 1 page at one time.
		int centeredPage 	= _center.centeredObject == null ?			 0 		:  _center.centeredObject.GetComponent<UIPage>()._id;
		int	nextPage 		= centeredPage + 1;		
		int	prevPage 		= centeredPage - 1;		

		if(nextPage != centeredPage && nextPage < _pages.Count){
			GetPage(nextPage, _pages);
		}
		if(prevPage != centeredPage && prevPage >= 0){
			GetPage(prevPage, _pages);
		}

        //Set the width of the root to fit our page count
        _pageRoot.sizeDelta = new Vector2((_scrollRect.sizeDelta.x + _pagePadding) * _pages.Count, _scrollRect.sizeDelta.y);

		ResetLockedStatus();
	    CheckButtons();
    }

	public void DestroyPages(){
		if(_center == null){return;}
		int centeredPage = _center.centeredObject == null?_center.selected:_center.centeredObject.GetComponent<UIPage>()._id;
        int i = centeredPage - 1;
		int j = centeredPage + 2;
		if (i >= 0) {
            for (int k = 0, kLen = i; k < kLen; k++) {
                UIPage pg = _pages[k]._page;
				if(pg != null){
					Destroy(pg.gameObject);
					_pages[k]._page = null;
				}
            }
        }
			
		if (j < _pages.Count) {
            for (int l = j, clen = _pages.Count; l < clen; l++) {
                UIPage pg = _pages[l]._page;
				if(pg != null){
					Destroy(pg.gameObject);
					_pages[l]._page = null;
				}
            }
        }
		UiManager.instance.UnloadAssets(0.05f);
	}

    private void GetPage(int pageIndex, List<Page> pages) {
        if(_center == null){return;}
        Page page = pages[pageIndex];//get the page corresponding to the index
        if (page._page == null){//if that index is null, then create a new page.
            GameObject go = UITools.AddChild(_pageRoot, _pagePrefab);
			//set siblingIndex to be BEFORE the center or AFTER 
			int siblingIndex = 0;
			if(_center.centeredObject == null){
				siblingIndex = _center.selected;
			}else{
				siblingIndex = _center.centeredObject.GetComponent<UIPage>()._id;
			}//if I'm greater than center, then I'm after, else i'm before.
			
			if(pageIndex >= siblingIndex){
				siblingIndex = _pageRoot.childCount;
			}else{
				siblingIndex = 0;
			}
			go.transform.SetSiblingIndex(siblingIndex);
			
			RectTransform gort = go.transform as RectTransform;
            gort.sizeDelta = new Vector2(_scrollRect.sizeDelta.x+_pagePadding, _scrollRect.sizeDelta.y);
            go.transform.localPosition = new Vector3((_scrollRect.sizeDelta.x + _pagePadding) * pageIndex, 0);
			go.name = "Page_" + page._id.ToString("00", CultureInfo.InvariantCulture)+" / "+pageIndex.ToString("00", CultureInfo.InvariantCulture)+" / "+siblingIndex.ToString("00", CultureInfo.InvariantCulture);
            UIPage pg = go.GetComponent<UIPage>();
            pg._id = page._id;
            pg._center = _center;
            pg._columns = _columnsPerPage;
            page._page = pg;
			//populate the columns
            for (int j = 0,jLen=page._columnList.Count; j<jLen; j++) {//for each column in our list
                Column column = page._columnList[j];//get the column
                UITileBase tile = null;

                //now, add the tiles in the column
                for (int k = 0,kLen=column._tiles.Count; k < kLen; k++) {
                    Tile tileData = column._tiles[k];
                    tile =  pg.AddItem(j, tileData);//
                }
				
				
                // Dummy Space Fix, if this column has only one item in it, and it is not tall, then add an empty one.
                if (_itemsPerColumn != 1 && column._tiles.Count == 1 && !column._tiles[0].tall) {
					UITools.AddChild(tile.transform.parent, _emptyTile);
                }
            }//end for (int j = 0,jLen=page._columnList.Count; j<jLen; j++)
			if(PromoWindow.instance!=null){
				PromoWindow.instance.InitializeLobbyPromos();
			}
        }//end if (page._page == null){

	}


			
	//Resets all tiles
    public void Reset() {
        if(_tiles!=null){
	        for (int i = 0; i < _tiles.Count; i++) {
	            _tiles[i]._waitingForDownload = false;
	        }
        }

        SelectTheme(UiManager.GetFirstTheme());
        ResetLockedStatus();
    }
//*************************************************************************************************************
    //resets the locked status of all tiles
    public void ResetLockedStatus(int startId = 0) {
        _updateLockedLevel = false;//no longer responding to lobby changes. In general.
        if (!gameObject.activeInHierarchy){
            FC.Debug.Log("ThemeSelector: trying to set locked level, but we're disabled.");
            _updateLockedLevel = true;//is that only used outside? shouldn't be used inside this method.
            return;
        }

        int lvl = DataPersister.instance._data.xpLevel;

		//Loop over tiles starting at id.  Default is load everything
        for (int j = startId, jLen=_tiles.Count; j < jLen; j++) {
			UITileBase tso = _tiles[j];
            ResetLockedStatusForTheme(tso, lvl);
        }//end for
    }

	//we need to make this public so the defreeze tile can be unlocked after purchase
    public void ResetLockedStatusForTheme(UITileBase tso, int lvl) {
		bool locked = true;//we start off with everyhting being locked and unlock things as we go.
        string theme = tso._theme;
        if (PromoWindow.instance.IsThemeUnlocked(theme)){//is promowindow unlocked?
            locked = false;
        } else if (DataPersister.instance._data.unlockedMachines != null && DataPersister.instance._data.unlockedMachines.Contains(theme)) {
            locked = false;
        } else if (theme == UiManager.GetFirstTheme()) {//unlock the first theme
            locked = false;
        } else if (tso is UITilePromo) {
            locked = false;
        } else if (Brain.instance._vipManagerModel._allThemesUnlocked == true && UiManager.GetThemeLobbyConfig(theme)._tagType != ThemeSelectorTags.TagType.ComingSoon) {
				locked = false;
        }
        tso._isLocked = locked;
	}//end ResetLockedStatusForTheme

	//Selects a tile and starts that machine (i.e. enters that game)
   //_startPlayingAfterJump -> makes the game start playing immediately after a jump
	public void SelectTheme(string theme, float delay=0.0f, bool startPlaying = false) {
		FC.Debug.Log(string.Format("*********** ThemeSelector: SelectTheme: theme({0}) delay({1}) startPlaying({2})",theme,delay,startPlaying));
		_startPlayingAfterJump = startPlaying;
		if (!gameObject.activeInHierarchy) {
            _jumpToTheme = true;
            _jumpToThemeId = theme;
            return;
        }
        StartCoroutine(JumpToElement(theme, delay));
    }

	private IEnumerator JumpToElement(string theme, float delay=0.0f) {
        SetLockStatus(true);
        if (delay > 0){yield return new WaitForSeconds(delay);}
        //find the page with the theme on it
		Page selectedPage = FindThemeOnPage(theme);
		if(selectedPage != null && selectedPage._page == null){//if we found the page, and that page is not loaded. load it.
			GetPage(selectedPage._id, _pages);
		}
        foreach (UITileBase tile in _tiles) {
            if (tile!=null && tile._theme == theme){
                tile._page.__animateTiles = (delay > 0);
				_center.CenterOn(tile._page._rect, delay==0);//since we can select a theme from anywhere in the library, we're jumping to a specific theme
                if (_startPlayingAfterJump){
                    _startPlayingAfterJump = false;
                    tile.OnPointerClick(null);
                }
                break;
            }
        }
    }


    //finds the page that the theme was added to
    private Page FindThemeOnPage(string theme){
        Page foundPage = null;
        for (int k = 0, kLen = _pages.Count; k < kLen; k++) {//for each page
            Page pagek = _pages[k];//find a valid page and look into it
            if (pagek != null) {//pagek is valid
                for (int l = 0,lLen=pagek._columnList.Count; l < lLen; l++) {//for each column
                    Column column = pagek._columnList[l];//find a valid column and look into it
                    for (int m = 0,mLen=column._tiles.Count; m < mLen; m++) {//for each tile
                        Tile tile = column._tiles[m];
                        if (tile.theme == theme) {
                            foundPage = pagek;//found the theme.  The page in which the theme resides
                        }

                    }//end for loop for tiles
                }//end for loop for columns
            }
        }//end finding which page the theme was added.
        return foundPage;
    }
}
