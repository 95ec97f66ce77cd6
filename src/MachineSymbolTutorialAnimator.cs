/*
 * Plays a guided tour for the symbol tutorial when it raises OnStartShow. A pointer object flies
 * along curved arcs from a fixed start over each visible help symbol and then to the spin button.
 * Each arrival over a symbol brings that symbol forward, fades in its description and plays a
 * touch sound. At the end the pointer hides, the tutorial's buttons are raised, then reverted, and
 * the window hides. OnCancel kills the running sequence and reverts the buttons if they are
 * raised.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class MachineSymbolTutorialAnimator : MonoBehaviour {
  public Transform _animatingObjectPrefab;
  
	private FCSoundClip[] _touchSounds;
  private readonly Vector3 _initialPosition = new Vector3(-100f, 768f, -2100f);
  private MachineSymbolTutorial _tutorial;
  private Transform _animatingObject;
  /// <summary>
  /// True between the step that raises the tutorial buttons and their revert, so OnCancel reverts
  /// only when needed.
  /// </summary>
  private bool _buttonsSetUp;

  private Sequence _seq;


	void Start () {
    _touchSounds = AudioPlayer.instance._globalAudio._goodPickSounds;
    _tutorial = GetComponent<MachineSymbolTutorial>();
    if (_tutorial != null) {
      _tutorial.OnStartShow += OnStartShow;
      _tutorial.OnCancel += OnCancel;
    }
    if (_animatingObjectPrefab != null) {
      // The pointer is spawned once, parented here and kept inactive until a show starts.
      _animatingObject = (Transform)Instantiate(_animatingObjectPrefab);
      _animatingObject.parent = this.transform;
      _animatingObject.gameObject.SetActive(false);
    }
	}

  void OnDestroy() {
    if (_tutorial != null) {
      _tutorial.OnStartShow -= OnStartShow;
      _tutorial.OnCancel -= OnCancel;
    }
  }

  private void OnStartShow() {
    Animate(_animatingObject);
  }

  private void OnCancel() {
    if (_seq != null) {
      _seq.Kill();
    }
    if (_buttonsSetUp) {
      _buttonsSetUp = false;
      _tutorial.RevertButtons();
    }
  }

  private void Animate(Transform o) {
    _animatingObject.position = _initialPosition;
    _animatingObject.gameObject.SetActive(true);

    List<Vector3> positions = new List<Vector3>();

    positions.Add(_initialPosition);

    // Entries whose help symbol is not visible have no symbol to point at and are skipped.
    List<MachineSymbolTutorial.SymbolEntry> shown = _tutorial._symbols.FindAll(s => s._symbol != null);
		foreach (MachineSymbolTutorial.SymbolEntry symbol in shown) {
      Vector3 positionToMove = symbol._symbol._t.position + new Vector3(0, SlotMachine.instance._symbolHeight / 2, 0);
      positionToMove.z = _initialPosition.z;
      positions.Add(positionToMove);
    }

    Vector3 ButtonPosition = UiManager.instance._slotMachineUi._spinButton.transform.position;
    ButtonPosition.z = _initialPosition.z;
    positions.Add(ButtonPosition);

    // Always 2 (start point and button), so legs with i < shown.Count target symbols and the
    // last targets the button. With 3 symbols: 5 points, 4 legs, legs 0-2 symbols, leg 3 the
    // button.
    int descriptionCount = positions.Count - shown.Count;

    _seq = new Sequence(new SequenceParms().OnComplete(() => {
      // Destroys the pointer 0.1 seconds after the whole sequence finishes.
      Destroy(o.gameObject, 0.1f);
    }));

    for (int i = 0; i < positions.Count - 1; i++) {
      // Each leg bends through a midpoint raised 180 units: from (0,0) to (200,0), the path passes
      // (100,180).
      Vector3 halfPos = (positions[i] + positions[i + 1]) / 2 + new Vector3(0, 180, 0);
      Vector3[] path = new Vector3[] {positions[i], halfPos, positions[i + 1]};

      MachineSymbolTutorial.SymbolEntry sym = null;

      if (i < positions.Count - descriptionCount) {
        sym = shown[i];
        // Descriptions are indexed by the entry's place among all help symbols.
        var desc = _tutorial._descriptions[_tutorial._symbols.IndexOf(sym)];
        if (desc != null) {
          desc.gameObject.SetActive(true);
          // Places the description 100 units below the symbol, at the help depth.
          var descPosition = sym._symbol._t.position + new Vector3(0, -100, 0);
          descPosition.z = _tutorial.HelpPositionZ();
          desc.transform.position = descPosition;
        }
      }

      // Copies the loop index so each completion callback uses its own leg's sound.
      int index = i;

      var tw = HOTween.To(o, 0.7f, new TweenParms()
        .Prop("position", new PlugVector3Path(path, PathType.Curved))
        .OnComplete(() => {
          // On a symbol leg, arrival raises the symbol, fades in only its description and plays
          // the sound at the leg index; the button leg plays the last sound.
          if (sym != null) {
            _tutorial.MoveToHelpPositionZOnly(sym);
            _tutorial.ShowDescription(_tutorial._symbols.IndexOf(sym), false);
						AudioPlayer.instance.PlaySoundEffect(_touchSounds[index], 0f, 1f);
          } else {
						AudioPlayer.instance.PlaySoundEffect(_touchSounds[_touchSounds.Length-1], 0f, 1f);
          }
        })
      );
      _seq.Append(tw);
      // After the button leg, one tween hides the pointer and raises the buttons as it starts, and
      // a following one-second tween reverts them and hides the tutorial.
      if (i == positions.Count - 2) {
        // also scale down and hide parent
        var tw2 = HOTween.To(o, 0.3f, new TweenParms()
          .Prop("localScale", Vector3.zero)
          .OnStart(() => {
            _tutorial.SetupButtons();
            _buttonsSetUp = true;
            o.gameObject.SetActive(false);
          })
        );
        _seq.Append(tw2);

        var tw3 = HOTween.To(o, 1f, new TweenParms()
          .Prop("localScale", Vector3.zero)
          .OnComplete(() => {
            _buttonsSetUp = false;
            _tutorial.RevertButtons();
            _tutorial.Hide();
          })
        );
        _seq.Append(tw3);
      }
    }

    _seq.Play();
  } 
}
