/*
 * Full-screen help window that lifts the theme's help symbols off the visible reels to marked
 * positions and fades in a description for each. Setup, run from Start, builds one SymbolEntry per
 * reel that reports a help-symbol index and records each symbol's original layer. On open, an
 * OnStartShow subscriber takes over the show, or the window moves all symbols itself. A close or
 * forced close restores moved symbols. SetupButtons and RevertButtons bring highlighted UI areas
 * forward and change the spin button canvas sorting, and OnClose undoes the depth shift only if it
 * was applied.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Holoville.HOTween;

public class MachineSymbolTutorial : FullScreenWindow {
  public System.Action OnStartShow;
  public System.Action OnCancel;

  [SerializeField] private TextBoxProxy _titleText;
  [SerializeField] private List<Transform> _helpItemPositions;
  public List<TextBoxProxy> _descriptions;
  public tk2dButton _spinButton;

  /// <summary>
  /// Filled in reel order with one entry per reel that reports a help-symbol index; an entry keeps
  /// a null _symbol when that symbol is not visible.
  /// </summary>
  public List<SymbolEntry> _symbols { get; private set; }

  /// <summary>
  /// Once set by a forced close, it blocks every later restore through
  /// AnimationMoveToStartPositions; nothing here clears it after Start.
  /// </summary>
  private bool _forceBack;

  /// <summary>
  /// The window's z at SetupButtons time, kept so OnClose can translate the same buttons back by
  /// exactly the opposite amount.
  /// </summary>
  private float _zTranslation;
  private bool _buttonsMoved;

  #region ICustomBehaviour implementation

  public override void Start() {
    
    // With the slot machine disabled the component removes itself before registering any
    // callbacks.
    if (!SlotMachine.instance.enabled) {
      Destroy(this);
      return;
    }

    AddOnOpenCallback(OnOpen);
    AddOnCloseCallback(OnClose);

    // ForceClose runs whenever UiManager fires this callback; OnDestroy unregisters it.
    UiManager.instance.AddOnMakeActionCallback(ForceClose);

    Setup();

    _forceBack = false;

    if (_spinButton != null) {
      _spinButton.ButtonDownEvent += ButtonSpinReels;
    }

    base.Start();
    DoneLoading();
  }

  /// <summary>
  /// The title is made transparent rather than inactive so ShowTitle can fade it back in, while
  /// descriptions are simply deactivated.
  /// </summary>
  private void HideTexts() {
    Color c = _titleText.color;
    c.a = 0f;
    _titleText.color = c;
    for (int i = 0; i < _descriptions.Count; i++) {
      _descriptions[i].gameObject.SetActive(false);
    }
  }

  #endregion

  void OnDestroy() {

    if (_spinButton != null) {
      _spinButton.ButtonDownEvent -= ButtonSpinReels;
    }

    RemoveOnOpenCallback(OnOpen);
    RemoveOnCloseCallback(OnClose);

    UiManager.instance.RemoveOnMakeActionCallback(ForceClose);
  }

  /// <summary>
  /// An OnStartShow subscriber drives the show step by step; without one, every symbol moves to its
  /// help position at once.
  /// </summary>
  void OnOpen() {
    if (OnStartShow != null) {
      OnStartShow();
    }
    else {
      AnimationMoveToHelpPositions();
    }
  }

  void OnClose() {
    // The z shift is undone only if SetupButtons applied it, so closing without SetupButtons
    // leaves button depth untouched.
    if (_buttonsMoved) {
      _buttonsMoved = false;
      var buttons = UiManager.instance._slotMachineUi._helpScreenHighlightedAreas;
      for (int i = 0; i < buttons.Length; i++) {
        buttons[i].Translate(0f, 0f, -_zTranslation);
      }

      if (Brain._widescreen && LobbyTopBar.instance._paytableButton != null) {
        LobbyTopBar.instance._paytableButton.transform.Translate(0f, 0f, -_zTranslation);
      }
    }

    AnimationMoveToStartPositions();
    if (OnCancel != null)
      OnCancel();
  }

  private void ButtonSpinReels(tk2dButton source) {
    if (source == _spinButton) {
      UiManager.instance.SpinReels();
    }
  }

  /// <summary>
  /// Restores symbols instantly with no tween, hides without animation and clears the dark overlay.
  /// </summary>
  private void ForceClose() {
    AnimationMoveToStartPositions(true);
    HideImmediately();
    UiManager.instance.SetBlackStatus(false, false, 2f, 0f, 0.8f);
    if (OnCancel != null)
      OnCancel();
  }

  private void AnimationMoveToHelpPositions() {
    // Pairs the i-th entry with the i-th help position, so _helpItemPositions needs at least as
    // many items as _symbols.
    for (int i = 0; i < _symbols.Count; i++) {
      _symbols[i]._wasMoved = true;
      MoveToHelpPosition(_symbols[i]._symbol, _helpItemPositions[i]);
    }
  }

  /// <summary>
  /// Keeps the symbol's x and y and only pulls it to the help depth taken from the first help
  /// position.
  /// </summary>
  public void MoveToHelpPositionZOnly(SymbolEntry se) {
    se._wasMoved = true;
    var s = se._symbol;
    MoveToHelpPosition(s, new Vector3(s._t.position.x, s._t.position.y, _helpItemPositions[0].position.z));
  }

  public float HelpPositionZ() {
    return _helpItemPositions[0].position.z;
  }

  private void MoveToHelpPosition(SlotReelSymbol symbol, Transform helpPosition) {
    MoveToHelpPosition(symbol, helpPosition.position);
  }

  /// <summary>
  /// Moves over 0.5 seconds at the current sprite scale and fades the title in on arrival. When a
  /// tall symbol is attached, its layer changes instead of the symbol's, matching how Setup records
  /// _startLayer.
  /// </summary>
  private void MoveToHelpPosition(SlotReelSymbol symbol, Vector3 position) {
    if (symbol != null) {
      symbol.MoveToPosition(position.z, position, 0.5f, symbol._sprite.scale, ShowTitle, string.Empty);
      if (symbol._attachedTallSymbol != null) {
        HelperMethods.ChangeLayer(symbol._attachedTallSymbol.gameObject, LayerMask.LayerToName(gameObject.layer));
      } else {
        HelperMethods.ChangeLayer(symbol.gameObject, LayerMask.LayerToName(gameObject.layer));
      }
    }
  }

  private void ShowTitle() {
    var toColor = _titleText.color;
    toColor.a = 1f;

    HOTween.To(_titleText, 0.25f, new TweenParms()
      .Prop("color", toColor)
      .OnComplete(() => { })
    );
  }

  public void ShowDescription(int descriptionNumber, bool animateNext = true) {
    var desc = _descriptions[descriptionNumber];
    desc.gameObject.SetActive(true);
    var toColor = desc.color;
    toColor.a = 1f;

    // After each fade this chains to the next description when animateNext is true. With 3
    // descriptions, starting at 0 shows 0, then 1, then 2, and stops because 3 is not less than 3.
    HOTween.To(desc, 0.25f, new TweenParms()
      .Prop("color", toColor)
      .OnComplete(() => {
        if (animateNext && descriptionNumber + 1 < _descriptions.Count) {
          ShowDescription(descriptionNumber + 1, true);
        }
      })
    );
  }

  private void AnimationMoveToStartPositions(bool forceBack = false) {
    // After a forced restore, all later restores are skipped.
    if (_forceBack) return;

    if (!forceBack) {
      for (int i = 0; i < _symbols.Count; i++) {
        var s = _symbols[i];
        // Only entries this window moved are restored, to the layer recorded in Setup; the normal
        // path animates over 0.25 seconds, while the forced path below snaps with zero duration.
        if (s._symbol != null && s._wasMoved) {
          s._symbol.RestorePositionNoBlink(true, 0.25f, LayerMask.LayerToName(s._startLayer));
        }
      }
    } else {
      _forceBack = true;
      for (int i = 0; i < _symbols.Count; i++) {
        var s = _symbols[i];
        if (s._symbol != null && s._wasMoved) {
          s._symbol.RestorePositionNoBlink(false, 0f, LayerMask.LayerToName(s._startLayer));
        }
      }
    }
  }

  private bool Setup() {
    _symbols = new List<SymbolEntry>();

    for (int i = 0; i < SlotMachine.instance._reels.Count; i++) {
      var reel = SlotMachine.instance._reels[i];

      // A result of -1 means the reel holds no help symbol; any other value indexes both
      // _descriptions and the theme's help symbol list.
      var helpSymIdx = SlotReelDistance.ContainsHelpSymbol(i);
      if (helpSymIdx != -1) {
        var helpText = _descriptions[helpSymIdx];
        var s = GetHelpSymbolFromReel(reel, helpSymIdx);
        var se = new SymbolEntry() { _symbol = s };
        _symbols.Add(se);
        // A help symbol that is not currently visible leaves the entry's symbol null, and its
        // description is hidden.
        if (s != null) {
          if (se._symbol._attachedTallSymbol != null) {
            se._startLayer = se._symbol._attachedTallSymbol.gameObject.layer;
          } else {
            se._startLayer = se._symbol.gameObject.layer;
          }
          // The description starts active but fully transparent, holding the symbol's hint text,
          // ready for ShowDescription to fade it in.
          helpText.gameObject.SetActive(true);
          var color = helpText.color;
          color.a = 0f;
          helpText.color = color;
          helpText.text = SlotMachine.instance._symbolCollectionManager._model.GetSymbolForSymbolId(se._symbol._symbolValue)._hint;
        } else {
          helpText.gameObject.SetActive(false);
        }
      }
    }

    // Success needs one entry per configured help symbol, and entries with a null symbol still
    // count here.
    var success = (_symbols.Count == SlotMachine.instance._themeConfig._helpScreenSymbols.Length);
    
    if (!success) {
      var found = new List<SymbolValue>();
      for (int i = 0, j = _symbols.Count; i < j; i++) {
        if (_symbols[i]._symbol != null) {
          found.Add(_symbols[i]._symbol._symbolValue);
        }
      }
      // Lists configured help symbols absent from the non-null entries, for the error log.
      var missing = SlotMachine.instance._themeConfig._helpScreenSymbols.Except(found);
      var missingStrings = new List<string>();
      foreach (SymbolValue sv in missing) {
        missingStrings.Add(sv.ToString());
      }
      var deb = "MachineSymbolTutorial: did not find all symbols! " + string.Join(", ", missingStrings.ToArray());
      Debug.LogError(deb);
    }
    return success;
  }

  public void SetupButtons() {
    var ui = UiManager.instance._slotMachineUi;
    // The window's own z becomes the offset, so each highlighted area moves by it and OnClose can
    // subtract it back.
    _zTranslation = transform.position.z;
    _buttonsMoved = true;
    var buttons = ui._helpScreenHighlightedAreas;
    for (int i = 0; i < buttons.Length; i++) {
      buttons[i].Translate(0f, 0f, _zTranslation);
    }
    if (Brain._widescreen && LobbyTopBar.instance._paytableButton != null) {
      LobbyTopBar.instance._paytableButton.transform.Translate(0f, 0f, _zTranslation);
    }
    // The spin button canvas draws on the FSW sorting layer at order 150 while shown;
    // RevertButtons returns it to Default at order 1.
    if (ui._spinButtonCanvas != null) {
      ui._spinButtonCanvas.overrideSorting = true;
      ui._spinButtonCanvas.sortingLayerName = "FSW";
      ui._spinButtonCanvas.sortingOrder = 150;
    }
  }

  public void RevertButtons() {
    var ui = UiManager.instance._slotMachineUi;
    if (ui._spinButtonCanvas != null) {
      ui._spinButtonCanvas.overrideSorting = true;
      ui._spinButtonCanvas.sortingLayerName = "Default";
      ui._spinButtonCanvas.sortingOrder = 1;
    }
  }

  /// <summary>
  /// Returns the first visible symbol whose value matches the configured help symbol at that index,
  /// or null when none matches.
  /// </summary>
  private SlotReelSymbol GetHelpSymbolFromReel(SlotReelDistance reel, int helpSymbolId) {
    var symbols = reel.GetVisibleSymbolHolders();
    for (int i = 0; i < symbols.Length; i++) {
      if (symbols[i]._symbolValue == SlotMachine.instance._themeConfig._helpScreenSymbols[helpSymbolId]) {
        return symbols[i];
      }
    }

    return null;
  }

  /// <summary>
  /// Ties a reel symbol to its original layer and whether the tutorial moved it, so restores touch
  /// only moved symbols.
  /// </summary>
  public class SymbolEntry {
    public SlotReelSymbol _symbol;
    public int _startLayer;
    public bool _wasMoved;
  }
}
