/*
 * Animates the wild swaps made by CustomRandomSymbols on the same GameObject. When reel 2 finishes
 * stopping and the mechanic has triggered, it spawns the wild animations and overlays a wild on
 * each wild cell of reel 2. It then flies a wild from a side spawn point to each swapped cell, one
 * after another. When all reels stop, reel 2's own symbols are hidden and swapped cells are
 * flagged. Instances are destroyed at the next spin reset or on destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class CustomSymbolStopAnimation : MonoBehaviour
{
	[Serializable]
	public class AnimationEntry
	{
		public SymbolValue _symbolValue;
		public Transform _animation;
	}
	public List<AnimationEntry> _animations = new List<AnimationEntry>();

	public Transform       _wild;
	public FCSoundClip     _wildLand;
	public Transform		_landFx;
	public Transform		_leftSpawn;
	public Transform		_rightSpawn;

	private CustomRandomSymbols _mechanics;

	private SlotMachine _slotMachine;

	private List<Transform>		_instances = new List<Transform>();

	private void Awake()
	{
		this._mechanics = GetComponent<CustomRandomSymbols>();

		this._slotMachine = SlotMachine.instance;

		this._slotMachine.OnResetForSpin			+= this.OnResetForSpin;
		this._slotMachine.OnReelStopLate			+= this.OnReelStopLate;
		this._slotMachine.OnReelsStopped			+= this.OnReelsStopped;
	}

	private void OnDestroy()
	{
		this._slotMachine.OnResetForSpin			-= this.OnResetForSpin;
		this._slotMachine.OnReelStopLate			-= this.OnReelStopLate;
		this._slotMachine.OnReelsStopped			-= this.OnReelsStopped;

		foreach (var instance in this._instances) {
			if (instance != null) {
				UnityEngine.Object.Destroy(instance.gameObject);
			}
		}

		this._instances.Clear();
	}

	private void OnReelStopLate(int reelId)
	{
		if (reelId == 0) {
			// Reel 0 only drops references here; destroying the objects is left to OnResetForSpin
			// and OnDestroy.
			this._instances.Clear();
		}

		if (reelId == 2 && this._mechanics != null && this._mechanics._triggered) {
			foreach (var animation in this._animations) {
				if (animation._symbolValue == SymbolValue.Hi_Wild) {
					// Each Hi_Wild entry is spawned without a parent, not under a reel.
					Transform instance = (Transform)Instantiate(animation._animation);
					this._instances.Add(instance);
				}
			}

			SlotReelDistance reel = this._slotMachine._reels[reelId];
			for (int i = 0; i < reel._model._numSymbolsVisible; i++) {
				if (this._slotMachine._model._symbolCollectionManagerModel._finalBoard[reelId, i]._symbolValue == SymbolValue.Hi_Wild) {
					// Board row i maps to entry i + 1 of _symbolsFromTopToBottom, the same offset
					// used in OnReelsStopped and OnResetForSpin.
					SlotReelSymbol symbol = reel._symbolsFromTopToBottom[i + 1];
					symbol.HideSymbol(0);

					Transform wild = this._wild.InstantiateAsChild(symbol._t);
					this._instances.Add(wild);
				}
			}

			// t numbers the swapped cells reel by reel, top row first, so each flight starts 0.5 s
			// after the previous one.
			int t = 0;
			for (int i = 0; i < this._slotMachine._model._numReels; i++) {
				SlotReelDistance reel2 = this._slotMachine._reels[i];
				for (int j = 0; j < reel2._model._numSymbolsVisible; j++) {
					CustomRandomSymbols.ChangedSymbol symbol = this._mechanics._changedSymbols[i, j];
					if (symbol != null) {
						this.Animate(i, j, t);
						++t;
					}
				}
			}
		}
	}

	private void OnReelsStopped()
	{
		for (int i = 0; i < this._slotMachine._model._numReels; i++) {
			SlotReelDistance reel2 = this._slotMachine._reels[i];
			for (int j = 0; j < reel2._model._numSymbolsVisible; j++) {
				SlotReelSymbol symbol = reel2._symbolsFromTopToBottom[j + 1];
				if (i == 2 && this._mechanics != null && this._mechanics._triggered) {
					// Reel 2's symbols are hidden with animations off while the overlaid wilds
					// show; OnResetForSpin turns the animations back on.
					symbol._playSymbolAnimations = false;
					symbol.HideSymbol(0);
				}

				CustomRandomSymbols.ChangedSymbol t = this._mechanics._changedSymbols[i, j];
				if (t != null) {
					// Each swapped cell's reel symbol is flagged as modified, on every reel.
					symbol._wasModifiedDuringExpanding = true;
				}
			}
		}

		if (this._mechanics != null && this._mechanics._triggered) {
			// Sets a 1.5 s processing delay only on triggered spins.
			this._slotMachine._processingDelay = 1.50f;
		}
	}

	private void OnResetForSpin()
	{
		foreach (var instance in this._instances) {
			if (instance != null) {
				UnityEngine.Object.Destroy(instance.gameObject);
			}
		}

		for (int i = 0; i < this._slotMachine._model._numReels; i++) {
			SlotReelDistance reel = this._slotMachine._reels[i];
			for (int j = 0; j < reel._model._numSymbolsVisible; j++) {
				SlotReelSymbol symbol = reel._symbolsFromTopToBottom[j + 1];
				// Only reel 2's symbols had animations switched off, so only they are switched
				// back on.
				if (i == 2 && symbol != null) {
					symbol._playSymbolAnimations = true;
				}
			}
		}

		this._instances.Clear();
	}

	private void Animate(int reelId, int index, int wildNumber = 0)
	{
		var reel = this._slotMachine._reels[reelId];

		Transform wild = this._wild.InstantiateAsChild(this.transform);
		this._instances.Add(wild);

		wild.gameObject.SetActive(false);

		// The position column counts from the other end: with _numSymbols 5, index 0 reads column
		// 3 and index 2 reads column 1. Lowering z by 200 brings the wild in front.
		Vector3 destination = reel._t.position + this._slotMachine._allSymbolPositions[reelId, reel._model._numSymbols - index - 2];
		destination.z -= 200;

		// Reels 0 and 1 launch from the left spawn and all others from the right, at the
		// destination's depth.
		Vector3 start = reelId < 2 ? this._leftSpawn.position : this._rightSpawn.position;
		start.z = destination.z;

		Vector3[] path = { start, destination };

		// The wild stays hidden until its tween starts. For example, the third swap (wildNumber 2)
		// starts after 0.2 + 2 x 0.5 = 1.2 s.
		HOTween.To(wild, 0.3f,
			new TweenParms().Prop("position", new PlugVector3Path(path, PathType.Curved)).Ease(EaseType.EaseOutCirc)

			.OnStart(() => {
				wild.gameObject.SetActive(true);
			})

			.OnComplete(() => {
				// The landing effect isn't added to _instances, so the spin reset doesn't destroy
				// it.
				AudioPlayer.instance.PlaySoundEffect(this._wildLand, 1.6f);
				Instantiate(this._landFx, wild.position, Quaternion.identity);
			})

			.Delay(0.2f + wildNumber * 0.5f)
		);
	}

}
