/*
 * Plays configurable per-reel stop sounds in place of the slot machine's default symbol stop
 * sounds. On each reel bounce-back, the visible symbols are added to running per-spin counts,
 * which restart at reel 0. For both bounce-back and reel-stop events, TryPlaySound first looks for
 * a definition whose symbol fills a whole reel, then for per-symbol definitions. After results are
 * calculated, a win sound plays for a winning symbol. Reel stops cut the suspense sound once three
 * scatters or bonus symbols have been counted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomStopSounds : MonoBehaviour
{
	[Serializable]
	public class CustomStopSound
	{
		public SymbolValue		_symbol;

		public FCSoundClip		_sound;

		public SoundEvent		_event;

		public bool             _wholeReel;

		public bool             _freeSpinsOnly;

		/// <summary>
		/// A value of -1 matches any count. Any other value must equal the running count of that
		/// symbol over the reels bounced so far this spin.
		/// </summary>
		public int				_count = -1;     // This is experimental and must be implemented by hand per game for now.

		/// <summary>
		/// Null or empty applies the definition to every reel.
		/// </summary>
		public List<int>		_reels;
	}

	public enum SoundEvent
	{
		OnReelStop,
		OnBounceBack,
		OnStopAndWin,
	}

	public CustomStopSound[]    _stopSounds;

    public bool _stopSuspenseOn3Scatters = true;

    public bool _stopSuspenseOn3Bonus = true;

    private int _scatterSymbolCount;

    private int _bonusSymbolCount;

	/// <summary>
	/// Per-spin tally of every visible symbol value, filled only on bounce-back and cleared at reel
	/// 0.
	/// </summary>
	private Dictionary<SymbolValue, int>	_symbolsCount = new Dictionary<SymbolValue, int>();
	private SlotMachine                _slotMachine;

	// Used to playsound on last reel and reel stop. 
	private void Awake()
	{
		this._slotMachine = SlotMachine.instance;

		this._slotMachine.OnReelStop					+= this.OnReelStop;
		this._slotMachine.OnReelBounceBack				+= this.OnBounceBack;
		this._slotMachine.OnAfterSpinResultCalculation	+= this.OnAfterSpinResultCalculation;

		this._slotMachine.ShouldPlayDefaultSymbolStopSounds		+= this.ShouldPlayDefaultSymbolStopSounds;
	}

	private void OnDestroy()
	{
		this._slotMachine.OnReelStop					-= this.OnReelStop;
		this._slotMachine.OnReelBounceBack				-= this.OnBounceBack;
		this._slotMachine.OnAfterSpinResultCalculation	-= this.OnAfterSpinResultCalculation;

		this._slotMachine.ShouldPlayDefaultSymbolStopSounds		-= this.ShouldPlayDefaultSymbolStopSounds;
	}

	private bool ShouldPlayDefaultSymbolStopSounds()
	{
		// Always answers false to the machine's query of the same name.
		return false;
	}

	private void OnBounceBack(int reelId)
	{
		// Counting runs before the sound check, so this reel's symbols are already in the totals
		// that _count compares against.
		this.AccumulateSymbols(reelId, SoundEvent.OnBounceBack);
		this.TryPlaySound(reelId, SoundEvent.OnBounceBack);
	}

	private void OnReelStop(int reelId)
	{
		this.TryPlaySound(reelId, SoundEvent.OnReelStop);
	}

	private void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary)
	{
		if (results.Count == 0) {
			return;
		}

		FCSoundClip sound = null;

		// The break only leaves the inner loop. When several OnStopAndWin definitions match a
		// winning symbol, the last one in array order is played.
		for (int i = 0, count = this._stopSounds.Length; i < count; ++i) {
			var s = this._stopSounds[i];
			if (s._event != SoundEvent.OnStopAndWin) {
				continue;
			}

			for (int j = 0; j < results.Count; ++j) {
				var r = results[j];

				if (s._symbol == r._symbol) {
					sound = s._sound;
					break;
				}
			}
		}

		if (sound != null) {
            AudioPlayer.instance.PlaySoundEffect(sound);
		}
	}

	private void AccumulateSymbols(int reelId, SoundEvent ev)
	{
		if (ev != SoundEvent.OnBounceBack) {
			return;
		}

		SlotReelDistance reelModel = this._slotMachine._reels[reelId];

		// The first reel's bounce-back resets all counts, so the totals cover one spin from left
		// to right.
		if (reelId == 0) {
			this._scatterSymbolCount = 0;
            this._bonusSymbolCount = 0;
			this._symbolsCount.Clear();
		}

		for (int i = 0; i < reelModel._model._numSymbolsVisible; ++i) {
			SymbolValue symbol = this._slotMachine.GetFinalBoardSymbolData(reelId, i)._symbolValue;
			
			if (!this._symbolsCount.ContainsKey(symbol)) {
				this._symbolsCount.Add(symbol, 0);
			}
		
			this._symbolsCount[symbol]++;

			if (symbol == SymbolValue.Hi_Scatter) {
				this._scatterSymbolCount++;
			}

			if (symbol == SymbolValue.Hi_Bonus) {
				this._bonusSymbolCount++;
			}
		}
	}

	private void TryPlaySound(int reelId, SoundEvent ev)
	{
		SlotReelDistance reelModel = this._slotMachine._reels[reelId];
		FCSoundClip sound = null;

		// Whole reel sound.
		int reelNumSymbols = reelModel._model._numSymbolsVisible;
		// Whole-reel pass: the first definition in array order whose symbol fills every visible
		// row of this reel wins, and the per-symbol pass is skipped.
		foreach (var soundDef in this._stopSounds) {
			if (soundDef._event != ev) {
				continue;
			}

			if (!soundDef._wholeReel) {
				continue;
			}

			if (soundDef._freeSpinsOnly && !this._slotMachine._model._isFreeSpinning) {
				continue;
			}

			if (soundDef._reels != null && soundDef._reels.Count > 0 && !soundDef._reels.Contains(reelId)) {
				continue;
			}

			bool wasWholeReelNoSameSymbol = true;
			for (int i = 0; i < reelNumSymbols; ++i) {
				SymbolSpriteData data = this._slotMachine.GetFinalBoardSymbolData(reelId, i);
				if (soundDef._symbol != data._symbolValue) {
					wasWholeReelNoSameSymbol = false;
					break;
				}
		}

			if (wasWholeReelNoSameSymbol) {
				sound = soundDef._sound;
				break;
			}
		}

		// Symbol sound.
		if (sound == null) {
			// Per-symbol pass: rows are checked top to bottom, and the inner break only leaves the
			// definition loop. A later row with a matching definition therefore replaces the sound
			// chosen from an earlier row.
			for (int i = 0; i < reelNumSymbols; ++i) {
				SymbolValue symbol =this._slotMachine.GetFinalBoardSymbolData(reelId, i)._symbolValue;

				foreach (var soundDef in this._stopSounds) {
					if (soundDef._event != ev) {
						continue;
					}

					if (soundDef._symbol != symbol) {
						continue;
					}

					if (soundDef._wholeReel) {
						continue;
					}

					if (soundDef._freeSpinsOnly && !this._slotMachine._model._isFreeSpinning) {
						continue;
					}

					if (soundDef._reels != null && soundDef._reels.Count > 0 && !soundDef._reels.Contains(reelId)) {
						continue;
					}

					if (soundDef._count == -1 || soundDef._count == this._symbolsCount[symbol]) {
						sound = soundDef._sound;

						if (soundDef._symbol == SymbolValue.Hi_Bonus || soundDef._symbol == SymbolValue.Hi_Scatter) {
							// Example with 5 reels: a bonus count of 2 on reel 4 plays nothing,
							// while the same count on reel 3 still plays its sound.
							if (this._symbolsCount[symbol] == 2 && reelId == this._slotMachine._model._numReels - 1) {
								sound = null;	// If we will have 3 bonus, wait for it.
							}
						}

						break;
					}
				}
			}
		}

		if (sound != null) {
			// Quick-stopped spins play the sound at 0.4 pitch instead of 1.0.
			float pitch = this._slotMachine._didQuickStop ? 0.4f : 1.0f;
            AudioPlayer.instance.PlaySoundEffect(sound, pitch: pitch);
		}

        // Either flag enables both checks. The suspense sound is stopped only on reel-stop events,
        // once 3 or more scatters or bonus symbols have been counted.
        if (this._stopSuspenseOn3Scatters || this._stopSuspenseOn3Bonus) {
            if (ev == SoundEvent.OnReelStop) {
                if (this._scatterSymbolCount >= 3 || this._bonusSymbolCount >= 3) {
                    this._slotMachine.StopSuspenseSound(0.05f);
                }
            }
        }
	}

}
