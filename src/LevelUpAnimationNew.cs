/*
 * Drives a level-up chest pick on top of a shared LevelUpModel that decides the prizes.
 * StartAnimation builds one view per prize, and ShowChestsCor then scales the chests in and
 * enables picking. Each chest click reveals the next prize in list order, so which chest is
 * clicked never changes what is won. When the pick count is reached, ShowAllPrizes waits for a
 * click, shrinks the chests and enters PrizeResult, which WaitForShowingResult lets a caller yield
 * on. Callers then use AssignPrizes to grant the winners and FinalizeAnim to destroy the views.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Holoville.HOTween;

using ZENLANIX;
using Debug = ZENLANIX.Debug;


public class LevelUpAnimationNew : MonoBehaviour
{
  public List<TreasurePrizeAnimator> _prizeViewPrefabs;

  public TextBoxProxy _levelLabel;
  public TextBoxProxy _acceptButtonLabel;

  public GameObject _chestsRoot;
  public GameObject _userInputListener;
  public Transform _chestsArt;
  public Transform[] _chestsPositions;

  public TreasureChestButton[] _chests;

  public Transform _burstPrefab;

  public GameObject[] _enabledGameObjects;
  public GameObject _acceptButtonHighlight;

  private const float _musicFadedVolume = 0.01f;

  private Transform _t;
  private SpewManager _spewManager;

  // Actually contains the treasure prize assigned to each chest.
  private List<TreasurePrize> _winningPrizes;

  private List<TreasurePrizeAnimator> _prizeViews = new List<TreasurePrizeAnimator>();

  private enum State
  {
    Default = 0,

    WaitingToStart,
    StarsMovingToCenter,
    LabelAnimation,
    PrizeAnimation,
    PrizePick,
    PrizeShowAll,
    PrizeResult,
  };
  /// <summary>
  /// Every assignment stores the old value in _prevState, which WaitForShowingResult reads;
  /// assigning the same state twice makes both fields equal.
  /// </summary>
  private State _state
  {
    get
    {
      return __state;
    }
    set
    {
      _prevState = __state;
      __state = value;
    }
  }
  private State __state;
  private State _prevState;

  private List<Transform> _animLevelUpStars = new List<Transform>();


  // Handles all level up logic.
  protected static LevelUpModel _model;


  private const string TEXT_OPEN = "Open!";
  private const string TEXT_OPENED = "Play on!";

  private bool _userClicked;
  private bool _musicFaded = false;

  private int _numChestsPicked;



  /// <summary>
  /// The model is static, so it is built once and shared by every instance, while GeneratePrizes
  /// runs on each Awake so each instance works from a freshly generated prize list.
  /// </summary>
  void Awake()
  {
    if (_model == null)
    {
      _model = new LevelUpModel(Brain.instance);
    }
    _model.GeneratePrizes();
  }



  void Start()
  {
    _t = transform;

    _spewManager = SpewManager.instance;

    InitChests();
  }



  #region Public Methods.

  /// <summary>
  /// The pick counter restarts at 0 so each run reveals from the first prize; chest clicks only
  /// arrive once Start's InitChests has subscribed them.
  /// </summary>
  public void StartAnimation()
  {
    _state = State.WaitingToStart;
    _numChestsPicked = 0;

    // Fanfare is started at this point.
    AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._jackpotStart, 0, 1.5f);
    CreatePrizeViews();

    UpdateText();

    // Update instructions.
    if (_acceptButtonLabel != null)
    {
      _acceptButtonLabel.text = TEXT_OPEN;
    }

    StartCoroutine(ShowChestsCor());
  }



  public IEnumerator WaitForShowingResult()
  {
    // Yields once per frame until the state is PrizeResult or the state before the current one was
    // PrizeShowAll; ShowAllPrizes sets PrizeResult only after its closing shrink tween.
    do
    {
      yield return 1;
    } while (_state != State.PrizeResult && _prevState != State.PrizeShowAll);
  }



  /// <summary>
  /// Relies on CreatePrizeViews having filled _winningPrizes; the first _numOfPrizesToPick entries
  /// are granted with SyncType.Model, while ShowAndGivePrize gives the same objects with
  /// SyncType.View during the reveal.
  /// </summary>
  public void AssignPrizes()
  {
    for (int i = 0; i < _model._numOfPrizesToPick; i++)
    {
      TreasurePrize prize = _winningPrizes[i];
      prize.GivePrize(null, SyncType.Model);
    }
  }



  public void FinalizeAnim()
  {
    DestroyPrizeViews();
  }
  #endregion



  private void CreatePrizeViews()
  {
    // The lists are kept parallel: _prizeViews[i] shows _model._prizesToGive[i], and the first
    // _numOfPrizesToPick of them are the winners.
    if (_prizeViews != null)
    {
      _prizeViews.Clear();
    }


    // Prizes.
    for(int i = 0; i < _model._prizesToGive.Count; i++) 
    {
      TreasurePrizeWeight prize = _model._prizesToGive[i];
      TreasurePrizeAnimator prizeView = CreateViewForPrize(prize);
      _prizeViews.Add(prizeView);
    }


    _winningPrizes = new List<TreasurePrize>();
    for (int i = 0; i < _model._numOfPrizesToPick; i++)
    {
      // Each winner is a new copy of the definition prefab for that prize type, placed under the
      // same parent as its view and given the model's quantity.
      TreasurePrize t = TreasurePrizeDefinitions.instance._prizeDict[_model._prizesToGive[i]._type];
      TreasurePrize prize = (TreasurePrize)Instantiate(t);
      prize.transform.parent = _prizeViews[i].transform.parent;
      _winningPrizes.Add(prize);
      prize._quantity = _model._prizesToGive[i]._quantity;
    }
  }



  private TreasurePrizeAnimator CreateViewForPrize(TreasurePrizeWeight prize)
  {
    // The first prefab whose _type matches is used; the copy starts inactive under _chestsRoot
    // until ShowPrize activates and positions it.
    TreasurePrizeAnimator viewPrefab = _prizeViewPrefabs.Find((TreasurePrizeAnimator pw) => { return pw._type == prize._type; });
    if (viewPrefab == null)
    {
      Debug.LogError("Prize view not found for: " + prize._type);
      return null;
    }

    TreasurePrizeAnimator prizeView = (TreasurePrizeAnimator)Instantiate(viewPrefab);
    prizeView.transform.parent = _chestsRoot.transform;
    prizeView.gameObject.SetActive(false);


    return prizeView;
  }



  private void DestroyPrizeViews()
  {
    if (_prizeViews != null)
    {
      foreach (TreasurePrizeAnimator prizeView in _prizeViews)
      {
        Destroy(prizeView.gameObject);
      }

      _prizeViews.Clear();
    }
  }



  IEnumerator ShowChestsCor()
  {
    _state = State.PrizeAnimation;
    _chestsRoot.SetActive(true);
    Transform chestsT = _chestsRoot.transform;
    chestsT.localScale = Vector3.one;
    _chestsArt.localScale = Vector3.one;


    Tweener tween;
    // From plays the root's scale from zero up to its current value of one over a second with an
    // EaseOutBack overshoot; the label grows from 0.4 to 1 after a 0.1 second delay.
    tween = HOTween.From(chestsT, 1, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutBack));

    Transform labelT = _levelLabel.transform;
    labelT.localScale = new Vector3(0.4f, 0.4f, 1);
    HOTween.To(labelT, 1, new TweenParms().Delay(0.1f).Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack));


    // Chests.
    foreach (TreasureChestButton c in _chests)
    {
      c._t.localScale = Vector3.one;
    }

    yield return StartCoroutine(tween.WaitForCompletion());

    // Enable gameobjects.
    foreach (GameObject o in _enabledGameObjects)
    {
      o.SetActive(true);
    }


    // Pick a chest.
    foreach (TreasureChestButton c in _chests)
    {
      c.enabled = true;
      c.SetForPicking();
      c.Highlight();
    }
    _state = State.PrizePick;
  }



  IEnumerator ShowAllPrizes()
  {
    _state = State.PrizeShowAll;

    // The 2.5 second pause gives the last reveal time for its 0.8 second grow and one second give
    // delay before input is taken.
    yield return new WaitForSeconds(2.5f);

    // Wait for input before passing to result.
    _userClicked = false;
    // _userClicked is cleared first so an earlier click cannot skip this wait; GUIUserClicked, or
    // the accept button outside PrizePick, sets it.
    _userInputListener.SetActive(true);
    while (!_userClicked)
    {
      yield return 1;
    }
    _userInputListener.SetActive(false);


    // Hide prizes.
    for (int i = 0; i < _winningPrizes.Count; i++)
    {
      TreasurePrizeAnimator prizeView = _prizeViews[i];
      prizeView.StopHighlight();
    }

    // Disable gameobjects.
    foreach (GameObject o in _enabledGameObjects)
    {
      o.SetActive(false);
    }

    // PrizeResult is set only in OnComplete, after the 0.2 second shrink, so waiting callers
    // resume once the chests are hidden.
    HOTween.To(_chestsRoot.transform, 0.2f, new TweenParms()
          .Prop("localScale", Vector3.zero)
          .Ease(EaseType.Linear)
          .OnComplete(() =>
          {
            _chestsRoot.SetActive(false);

            _state = State.PrizeResult;
          })
    );
  }



  private void InitChests()
  {
    _chestsRoot.SetActive(false);

    // Init chests.
    foreach (TreasureChestButton chest in _chests)
    {
      chest.OnClick += ChestButtonClicked;
      chest.MakeDisabled();
    }
  }



  private void HideChest(TreasureChestButton chest)
  {
    HOTween.To(chest._t, 0.7f, new TweenParms()
          .Prop("localScale", new Vector3(1, 0, 1))
          .Ease(EaseType.Linear)
    );
  }



  /// <summary>
  /// num is the pick order index into _prizeViews, and parent is the clicked chest, whose position
  /// shifted 50 units along -Z places both the burst and the prize view.
  /// </summary>
  IEnumerator ShowPrize(int num, Transform parent)
  {
    // Show prize FX 
    if (_burstPrefab != null)
    {
      Transform fx = (Transform)Instantiate(_burstPrefab);
      fx.position = parent.position + new Vector3(0, 0, -50f);
    }
    

    TreasurePrizeAnimator prizeView = _prizeViews[num];
    Transform prizeViewT = prizeView.transform;
    prizeViewT.gameObject.SetActive(true);
    prizeViewT.localScale = new Vector3(0, 0, 0);
    prizeViewT.position = parent.position + new Vector3(0, 0, -50f);

    HOTween.To(prizeViewT, 0.8f, new TweenParms()
          .Prop("localScale", new Vector3(1, 1, 1))
          .Ease(EaseType.EaseOutBack)
    );

    // Prize highlight.
    if (num < _model._numOfPrizesToPick)
    {
      prizeView.Highlight();
    }
    // Prize not won, dim its color.
    else
    {
      prizeView._sprite.color = new Color(0.6f, 0.6f, 0.6f);
    }


    // Play sound
    if (num < _winningPrizes.Count)
    {
      TreasurePrize winningPrize = _winningPrizes[num];
      AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(winningPrize._type));
    }

    yield return new WaitForSeconds(1f);
  }



  private void UpdateText()
  {
    if (_levelLabel != null)
    {
      // Shows the level one above _expLevel: an _expLevel of 4 reads LEVEL 5.
      _levelLabel.text = "LEVEL " + (Brain.instance._xp._expLevel + 1);
    }
  }



  #region GUI Methods.
  public void GUIAcceptButtonClicked()
  {
    // Outside the picking phase this button only counts as the click that ShowAllPrizes waits for.
    if (_state != State.PrizePick)
    {
      _userClicked = true;
      return;
    }

    // Pick all the chests to show the rewards in one second.
    foreach (TreasureChestButton chest in _chests)
    {
      if (!chest._wasPicked)
      {
        // Each call advances _numChestsPicked, so the remaining chests take the remaining prizes
        // in order; the pick that reaches _numOfPrizesToPick starts ShowAllPrizes.
        ChestButtonClicked(chest);
      }
    }
  }



  public void GUIUserClicked()
  {
    _userClicked = true;
  }



  void ChestButtonClicked(TreasureChestButton chestButton)
  {
    // Nothing happens if the prize at the current pick index is already marked picked or this
    // chest was already opened; the third chest clicked always reveals _prizesToGive[2].
    if (_model._prizesToGive[_numChestsPicked]._wasPicked)
    {
      return;
    }
    if (chestButton._wasPicked)
    {
      return;
    }


    HideChest(chestButton);

    // StartCoroutine runs ShowAndGivePrize up to its first yield at once, so the prize is marked
    // picked before the counter moves on.
    StartCoroutine(ShowAndGivePrize(_numChestsPicked, chestButton));

    chestButton._wasPicked = true;

    // Already chosen all prizes. Time for glory!
    _numChestsPicked++;
    // Reaching the pick count ends picking: the chests are disabled, the label switches to the
    // play-on text and the closing sequence starts.
    if (_numChestsPicked == _model._numOfPrizesToPick)
    {
      // Disable all chests.
      foreach (TreasureChestButton chest in _chests)
      {
        chest.MakeDisabled();
        chest.StopHighlight();
      }

      if (_acceptButtonHighlight != null)
      {
        _acceptButtonHighlight.SetActive(false);
      }

      // Update instructions.
      if (_acceptButtonLabel != null)
      {
        _acceptButtonLabel.text = TEXT_OPENED;
      }

      // Pause and return chest.
      StartCoroutine(ShowAllPrizes());
    }
  }



  IEnumerator ShowAndGivePrize(int i, TreasureChestButton chestButton)
  {
    TreasurePrizeWeight p = _model._prizesToGive[i];
    p._wasPicked = true;

    StartCoroutine(ShowPrize(i, chestButton._t));

    // Chests past the winning count only show their prize.
    if (i >= _winningPrizes.Count)
    {
      yield break;
    }

    // A winner is moved onto its view, then after one second is linked to that view and given with
    // SyncType.View.
    _winningPrizes[i].transform.position = _prizeViews[i].transform.position;
    yield return new WaitForSeconds(1f);

    TreasurePrize prize = _winningPrizes[i];
    TreasurePrizeAnimator prizeView = _prizeViews[i];
    prize._view = prizeView;
    prize.GivePrize(null, SyncType.View);
  }
  #endregion
}
