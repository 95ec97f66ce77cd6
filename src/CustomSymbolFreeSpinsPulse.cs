/*
 * Shows the free spins of CustomSymbolFreeSpins on screen. A land sound plays as each reel holding
 * the symbol stops. Once the reels stop and the mechanic has triggered, the matching symbols are
 * enlarged and shrunk back one row at a time. OnPayout returns every pulsed symbol to its layer
 * and position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class CustomSymbolFreeSpinsPulse : MonoBehaviour
{
	public FCSoundClip _landSound;

	public FCSoundClip _pulseSound;

	private CustomSymbolFreeSpins _symbolFreeSpins;

	private SlotMachine _slotMachine;
	
	private SymbolValue _symbol;

	/// <summary>
	/// Each pulse scales up over this length and back down over the same length, so one symbol
	/// takes 0.3 s.
	/// </summary>
	private float _animationLength = 0.15f;

	private List<int> _winningReels = new List<int>();

	/// <summary>
	/// Each pulsed symbol is paired with its local position from before it was pulled forward, for
	/// use by ResetSymbol.
	/// </summary>
	private List<KeyValuePair<SlotReelSymbol, Vector3>>	_animatedSymbols = new List<KeyValuePair<SlotReelSymbol, Vector3>>();
	
	// Used to playsound on last reel and reel stop.
	private void Awake()
	{
		this._slotMachine = SlotMachine.instance;

		this._symbolFreeSpins = this._slotMachine._model.GetCustomMechanics<CustomSymbolFreeSpins>();

		// Without the mechanic, no handlers are attached.
		if (this._symbolFreeSpins == null) {
			Debug.LogError("Custom symbol free spin mechanic not found.");
			return;
		}

		this._symbol = this._symbolFreeSpins._symbol;
		
		this._slotMachine.OnReelStop				+= this.OnReelStop;
		this._slotMachine.OnReelsStopBlocking		+= this.OnReelsStopBlocking;
		this._slotMachine.OnPayout					+= this.OnPayout;
	}

	private void OnReelStop(int reelId)
	{
		// The land sound plays once per stopping reel listed in _reelPositions, however many
		// symbols that reel holds.
		if (this._symbolFreeSpins._reelPositions.Contains(reelId) && this._landSound._audioClip != null) {
            AudioPlayer.instance.PlaySoundEffect(this._landSound);
		}
	}

	private System.Collections.IEnumerator OnReelsStopBlocking()
	{
		this._winningReels.Clear();

		if (this._symbolFreeSpins._triggered) {
		
            for (int i = 0; i < this._symbolFreeSpins._reelPositions.Count; i++) {
				// _reelPositions repeats a reel once per symbol, so duplicates are removed here.
				if (!this._winningReels.Contains(this._symbolFreeSpins._reelPositions[i])) {
					this._winningReels.Add(this._symbolFreeSpins._reelPositions[i]);
				}
			}

			if (this._pulseSound._audioClip != null) {
                AudioPlayer.instance.PlaySoundEffect(this._pulseSound);
			}

			// Animate symbols
			int numSymbolsPerReel = this._slotMachine._reels[0]._symbolsFromTopToBottom.Length;
			// The row count is read from reel 0 and used for every winning reel.
			for (int j = 0; j < numSymbolsPerReel; j++) {				
				bool animatingThisRow = false;

                for (int i = 0; i < this._winningReels.Count; i++) {
                    int reelId = this._winningReels[i];
                    SlotReelSymbol symbol = this._slotMachine._reels[reelId]._symbolsFromTopToBottom[j];

					if (symbol._symbolValue == this._symbol) {
						animatingThisRow = true;
						HelperMethods.ChangeLayer(symbol.gameObject, Layers.reelsOverlay);
						Vector3 originalPos = symbol._t.localPosition;
						// The symbol moves to the overlay layer and is pushed 170 units along
						// negative z. Its prior position is kept for ResetSymbol.
						symbol._t.Translate(0, 0, -170);
						
						HOTween.To(symbol._t, this._animationLength, new TweenParms().Prop ("localScale", new Vector3(1.5f, 1.5f, 1.5f)
						).Ease (EaseType.EaseOutQuint));

						// Delayed by the full grow time, so shrinking starts as growing ends.
						HOTween.To(symbol._t, this._animationLength, new TweenParms().Prop ("localScale", new Vector3(1.0f, 1.0f, 1.0f)
						).Ease (EaseType.EaseInQuint).Delay( this._animationLength)
						);


						this._animatedSymbols.Add(new KeyValuePair<SlotReelSymbol, Vector3>(symbol, originalPos));
					}
				}

				// Rows without a match add no wait. For example, matches in rows 0 and 2 take 0.3
				// s in total.
				if (animatingThisRow) {
					yield return new WaitForSeconds(this._animationLength);
				}
			}
		}
	}

	private void ResetSymbol(SlotReelSymbol symbol, Vector3 originalPosition)
	{
		HelperMethods.ChangeLayer(symbol.gameObject, Layers.symbols);
		// Scale isn't set here; it returns to 1 through the shrink tween.
		symbol._t.localPosition = originalPosition;
	}

	private void OnPayout()
	{
		if (this._animatedSymbols.Count > 0) {
			for (int i = 0; i < this._animatedSymbols.Count; i++) {
				this.ResetSymbol(this._animatedSymbols[i].Key, this._animatedSymbols[i].Value);
			}

			this._animatedSymbols.Clear();
		}
	}

	private void OnDestroy()
	{
		this._slotMachine.OnReelStop				-= this.OnReelStop;
		this._slotMachine.OnReelsStopBlocking		-= this.OnReelsStopBlocking;
		this._slotMachine.OnPayout					-= this.OnPayout;
	}
}
