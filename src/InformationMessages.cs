/*
 * Picks and shows a short status line for a slot machine on load, at spin start, after each spin
 * result and for each payline shown. Message templates from optional scene data and from a
 * built-in list are sorted into per-event buckets keyed by a single ShowEvent flag, each holding
 * an ordered list and a weighted shuffle bag. When an event fires, TryShowMessage takes the first
 * ordered-list entry whose condition holds, else draws from the bag, then FormatString fills the
 * %TOKEN% placeholders from slot machine state and DoShowMessage puts the text in one of two
 * textboxes. The buckets must be built by NewDataLoaded, first reached through the early-load
 * event, before any event can show text.
 */
using UnityEngine;
using System.Collections.Generic;
using SpinResolver;
using URandom;
using System;

public class InformationMessages : MonoBehaviour
{
	/// <summary>
	/// Per-event bucket: ordered-list messages are tried in insertion order, bag messages are drawn
	/// at random by weight.
	/// </summary>
	public class StateMessages
	{
		public List<InformationMessage> _list;
		public ShuffleBagCollection<InformationMessage> _bag;

		public StateMessages(NPack.MersenneTwister rnd)
		{
			_list = new List<InformationMessage>();
			// Each bag draws from the generator passed in, which AddMessageToStateMessages takes
			// from Brain.
			_bag = new ShuffleBagCollection<InformationMessage>(rnd);
		}
	}

	/// <summary>
	/// Keyed by single flags only: a message listening to OnNoWin | OnNoWinFS is stored under both
	/// keys, never under the combined value.
	/// </summary>
	public Dictionary<InformationMessage.ShowEvent, StateMessages> _messages { get; private set; }

	/// <summary>
	/// Raised once per message as it is bucketed, after its secondary event has been merged in.
	/// </summary>
	public System.Action<InformationMessages, InformationMessage> OnMessageProcess;

	/// <summary>
	/// Built-in templates, added after any scene data so that data messages come first in each
	/// ordered list. Entries without a _storage setting get the enum's first value, OrderedList, so
	/// their conditions are checked before any bag draw.
	/// </summary>
	private List<InformationMessage> _defaultMessages = new List<InformationMessage>()
	{
		new InformationMessage()
		{
			_text = "Welcome to [%THEME_NAME%]!",
			_showEvent = InformationMessage.ShowEvent.OnLoad,
			_storage = InformationMessage.Storage.ShuffleBag,
		},

		new InformationMessage()
		{
			_text = "%LAST_WIN_PREFIX%3x %SCATTER% awards FREE SPINS!",
			_showEvent = InformationMessage.ShowEvent.OnNoWin | InformationMessage.ShowEvent.OnNoWinFS,
			_condition = InformationMessage.Condition.NumberOfSymbolsEqualTo,
			_arg1 = 2, // num symbols
			_arg2 = SymbolValue.Hi_Scatter,
		},

		new InformationMessage()
		{
			_text = "%LAST_WIN_PREFIX%%WILD% substitutes for other symbols!",
			_showEvent = InformationMessage.ShowEvent.OnNoWin | InformationMessage.ShowEvent.OnNoWinFS,
			_condition = InformationMessage.Condition.NumberOfSymbolsGreaterThan,
			_arg2 = SymbolValue.Hi_Wild,
		},

		new InformationMessage()
		{
			_text = "%LAST_WIN_PREFIX%Spin to Win!",
			_showEvent = InformationMessage.ShowEvent.OnNoWin | InformationMessage.ShowEvent.OnNoWinFS,
			_condition = InformationMessage.Condition.BettingMax,
		},

		new InformationMessage()
		{
			_text = "%LAST_WIN_PREFIX%Bigger Bets Level Up Faster!",
			_showEvent = InformationMessage.ShowEvent.OnNoWin | InformationMessage.ShowEvent.OnNoWinFS,
			_condition = InformationMessage.Condition.LevelUpPercentGreaterThan,
			_arg1 = 0.75f, // lvl up %
		},

		new InformationMessage()
		{
			_text = "%LAST_WIN_PREFIX%Bet Big to Win Big!",
			_showEvent = InformationMessage.ShowEvent.OnNoWin | InformationMessage.ShowEvent.OnNoWinFS,
			_condition = InformationMessage.Condition.NotBettingMax,
		},

		new InformationMessage()
		{
			_text = "Bet Big! Win Big!",
			_showEvent = InformationMessage.ShowEvent.OnSpin,
			_storage = InformationMessage.Storage.ShuffleBag,
		},

		new InformationMessage()
		{
			_text = "Good Luck!",
			_showEvent = InformationMessage.ShowEvent.OnSpin,
			_storage = InformationMessage.Storage.ShuffleBag,
		},

		new InformationMessage()
		{
			_text = "Final Free Spin - Good Luck!",
			_showEvent = InformationMessage.ShowEvent.OnSpin,
			_condition = InformationMessage.Condition.FinalFreeSpin,
		},

		new InformationMessage()
		{
			_text = "Total Win %FREE_SPINS_WIN_AMOUNT%: [%FREE_SPINS%] Free Spins",
			_showEvent = InformationMessage.ShowEvent.OnSpin,
			_condition = InformationMessage.Condition.NumberOfFreeSpinsRemainingGreaterThan,
			_arg1 = 0, // num free spins
		},

		new InformationMessage()
		{
			_text = "Playing [%MAX_LINES%] [%LINE_TYPE%] - Good Luck!",
			_showEvent = InformationMessage.ShowEvent.OnSpin,
			_storage = InformationMessage.Storage.ShuffleBag,
		},

		new InformationMessage()
		{
			_text = "You won [%RESULT_FREE_SPINS%] FREE SPINS!",
			_showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
			_condition = InformationMessage.Condition.WinAny,
			_arg2 = SymbolValue.Hi_Scatter,
		},
		
		new InformationMessage()
		{
			_text = "YOU WON [%RESULT_MINIGAME_PLAYS%] FREE MINI-GAME PLAYS!",
			_showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
			_condition = InformationMessage.Condition.WinAny,
			_arg2 = SymbolValue.Hi_Bonus,
		},

		new InformationMessage()
		{
			_text = "You WON Bonus Points!",
			_showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
			_condition = InformationMessage.Condition.WinAny,
			_arg2 = SymbolValue.Tournament_Symbol,
		},

		new InformationMessage()
		{
			_text = "You WON %SYMBOL_NAME%!",
			_showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
			_condition = InformationMessage.Condition.WinAny,
			_arg2 = SymbolValue.Xp_Star,
		},

		new InformationMessage()
		{
			_text = "Win [%TOTAL_WIN_AMOUNT%]: [%SYMBOL_COUNT%]x [%SYMBOL_NAME%] pays [%WIN_AMOUNT%]",
			_showEvent = InformationMessage.ShowEvent.OnWin,
		},

		new InformationMessage()
		{
			_text = "Total Win [%FREE_SPINS_WIN_AMOUNT%]: [%SYMBOL_COUNT%]x [%SYMBOL_NAME%] pays [%WIN_AMOUNT%]",
			_showEvent = InformationMessage.ShowEvent.OnWinFS,
		},

		new InformationMessage()
		{
			_text = "You won [%RESULT_FREE_SPINS%] FREE SPINS!",
			_showEvent = InformationMessage.ShowEvent.OnStopAndWin | InformationMessage.ShowEvent.OnStopAndWinFS,
			_condition = InformationMessage.Condition.FreeSpinsWonGreaterThan,
			_arg1 = 0, // 0 free spins
		},
	};

	private SlotMachine _slotMachine;
	private UiManagerSlotMachine _slotMachineUi;

	/// <summary>
	/// Sets the singleton first so that an InformationMessagesData waking later can find it; the
	/// subscriptions below need SlotMachine.instance to already exist.
	/// </summary>
	private void Awake()
	{
		instance = this;

		_messages = new Dictionary<InformationMessage.ShowEvent, StateMessages>();

		_slotMachine = SlotMachine.instance;
		_slotMachineUi = _slotMachine._uiManagerSlotMachine;

		_slotMachine.OnLoad += OnLoad;
		_slotMachine.OnEarlyLoad += OnEarlyLoad;
		_slotMachine.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
		_slotMachine.OnSpinStart += OnSpinStart;
	}

	/// <summary>
	/// Removes the same four handlers added in Awake so the slot machine keeps no reference to a
	/// destroyed component.
	/// </summary>
	private void OnDestroy()
	{
		_slotMachine.OnLoad -= OnLoad;
		_slotMachine.OnEarlyLoad -= OnEarlyLoad;
		_slotMachine.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
		_slotMachine.OnSpinStart -= OnSpinStart;
	}

	/// <summary>
	/// Builds the buckets from the built-in list alone; scene data, if any, rebuilds them later
	/// through NewDataLoaded.
	/// </summary>
	private void OnEarlyLoad()
	{
        NewDataLoaded(null);
	}

	private void OnLoad()
	{
		TryShowMessage(InformationMessage.ShowEvent.OnLoad, TargetTextbox.XPaysY);
	}

	/// <summary>
	/// Any payout, free spins or mini-game plays count as a win. For a loss, the free-spin event is
	/// chosen when _prevNumFreeSpins is non-zero; otherwise the tournament UI may claim the moment,
	/// and then no message is shown here.
	/// </summary>
	private void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary)
	{
		if (summary._totalPayout > 0 || summary._freeSpins > 0 || summary._minigamePlays > 0)
		{
			// player won something!
			if (!_slotMachine._model._isFreeSpinning)
			{
				TryShowMessage(InformationMessage.ShowEvent.OnStopAndWin, TargetTextbox.YouWonX);
			}
			else
			{
				TryShowMessage(InformationMessage.ShowEvent.OnStopAndWinFS, TargetTextbox.YouWonX);
			}
		}
		else
		{
			// no win :(
			if (_slotMachine._prevNumFreeSpins == 0)
			{
				// process the tournament message in a different way if tournaments are active and the player actually won something
				if(TournamentGameUiFCE.instance == null || !TournamentGameUiFCE.instance.PotentiallyShowTournamentInformationSection())
				{
					TryShowMessage(InformationMessage.ShowEvent.OnNoWin, TargetTextbox.YouWonX);
				}
			}
			else
			{
				TryShowMessage(InformationMessage.ShowEvent.OnNoWinFS, TargetTextbox.YouWonX);
			}
		}
	}

	private void OnSpinStart()
	{
		TryShowMessage(InformationMessage.ShowEvent.OnSpin, TargetTextbox.YouWonX);
	}

	/// <summary>
	/// A payline shown after free spinning has finished (_doneFreeSpinning) still uses the
	/// free-spin event and so the free-spin templates.
	/// </summary>
	public void ShowPayline(PaylineResult result)
	{
		if (!_slotMachine._model._isFreeSpinning && 
			!_slotMachine._doneFreeSpinning)
		{
			TryShowMessage(InformationMessage.ShowEvent.OnWin, TargetTextbox.YouWonX, result);
		}
		else
		{
			TryShowMessage(InformationMessage.ShowEvent.OnWinFS, TargetTextbox.YouWonX, result);
		}
	}

	/// <summary>
	/// Bypasses the buckets and conditions and writes fixed text straight to the you-won textbox.
	/// </summary>
	public void ShowOutOfCoins()
	{
		string text = string.Format("You're out of coins. Get more now!",
			_slotMachineUi._textHighlightColor);
		DoShowMessage(text, TargetTextbox.YouWonX);
	}

	/// <summary>
	/// Clears every bucket and refills it, scene messages first and built-ins second; passing null
	/// restores only the built-ins. The built-in objects are re-added on every call, and merging
	/// their secondary event again leaves their flags unchanged.
	/// </summary>
	public void NewDataLoaded(InformationMessagesData data)
	{
		_messages.Clear();
		if (data != null)
		{
			ProcessMessages(data._messages);
		}
		ProcessMessages(_defaultMessages);
	}

	private void ProcessMessages(List<InformationMessage> messages)
	{
		for (int i = 0; i < messages.Count; i++)
		{
			var msg = messages[i];
            // OnLoad doubles as "no secondary event", so OnLoad can never be added as a secondary
            // event. The merge writes into the message object itself.
            if (msg._secondaryShowEvent != InformationMessage.ShowEvent.OnLoad)
            {
                msg._showEvent = msg._showEvent | msg._secondaryShowEvent;
            }
            AddMessageToStateMessages(msg);
            if(OnMessageProcess != null)
                OnMessageProcess(this, msg);
		}
	}

	/// <summary>
	/// Walks every defined ShowEvent value and files the message under each set bit; e.g. flags 8 |
	/// 64 (OnNoWin | OnNoWinFS) put it in the buckets for 8 and for 64. Only the bag entry carries
	/// _weight.
	/// </summary>
	private void AddMessageToStateMessages(InformationMessage msg)
	{
		foreach (InformationMessage.ShowEvent ev in System.Enum.GetValues(typeof(InformationMessage.ShowEvent)))
		{
			if ((msg._showEvent & ev) != 0)
			{
				// msg->ev
				StateMessages stateMessages;
				if (_messages.ContainsKey(ev))
				{
					stateMessages = _messages[ev];
				}
				else
				{
					stateMessages = new StateMessages(Brain.instance._rnd._rand);
					_messages.Add(ev, stateMessages);
				}

				switch (msg._storage)
				{
					case InformationMessage.Storage.OrderedList: stateMessages._list.Add(msg); break;
					case InformationMessage.Storage.ShuffleBag: stateMessages._bag.Add(msg, msg._weight); break;
				}
			}
		}
	}

	// May not show anything since the conditions may not be met!
	private InformationMessage TryShowMessage(InformationMessage.ShowEvent ev, TargetTextbox target, object arg = null)
	{
		// Returns the message shown, or null when nothing is bucketed for the event, no ordered
		// entry passes and the bag is empty, or every draw fails.
		StateMessages stateMessages = null;
		if (_messages.ContainsKey(ev))
		{
			stateMessages = _messages[ev];
		}

		if (stateMessages == null)
			return null;

		// try parsing as an ordered list
		foreach (InformationMessage msg in stateMessages._list)
		{
			if (CheckCondition(msg, arg))
			{
				FormatAndShowMessage(msg, target, arg);
				return msg;
			}
		}

		// ordered list doesn't have anything that can be parsed
		// let's pick something random! (shuffle bag)

		// just making sure we don't hang - 40 is magic number for max tries to select a valid message from the shuffle bag.
		int numTries = 0;
		
		// An empty bag returns without logging, unlike a bag whose draws all fail.
		if (stateMessages._bag.Size == 0)
		{
			return null;
		}
		
		// A null draw ends the search early; after it, or after 40 failed draws, an error is
		// logged.
		while (numTries < 40)
		{
			++numTries;
			InformationMessage msg = stateMessages._bag.Next();
			if (msg == null)
				break;
			if (CheckCondition(msg, arg))
			{
				FormatAndShowMessage(msg, target, arg);
				return msg;
			}
		}

		Debug.LogError("Tried to show random message but failed.");

		// couldn't find anything to show! failure!
		return null;
	}

	/// <summary>
	/// A message's own CheckCondition delegate, when set, replaces the _condition switch entirely.
	/// Float arguments are truncated when cast to int, so an _arg1 of 2.9 compares as 2.
	/// </summary>
	private bool CheckCondition(InformationMessage msg, object arg)
	{
		if (msg.CheckCondition != null)
		{
			return msg.CheckCondition(arg);
		}

		switch (msg._condition)
		{
			case InformationMessage.Condition.None:
				{
					return true;
				}

			case InformationMessage.Condition.NotBettingMax:
				{
					return !_slotMachine._model.IsMaxBetIndex();
				}

			case InformationMessage.Condition.BettingMax:
				{
					return _slotMachine._model.IsMaxBetIndex();
				}

			case InformationMessage.Condition.FinalFreeSpin:
				{
					// True only while free spinning with the pre-spin count equal to _arg1; the
					// built-in entry leaves _arg1 at 0.
					return _slotMachine._model._isFreeSpinning && _slotMachine._prevNumFreeSpins == (int)msg._arg1;
				}

			case InformationMessage.Condition.NumberOfFreeSpinsRemainingEqualTo:
				{
					return _slotMachine._prevNumFreeSpins == (int)msg._arg1;
				}

			case InformationMessage.Condition.NumberOfFreeSpinsRemainingGreaterThan:
				{
					return _slotMachine._prevNumFreeSpins > (int)msg._arg1;
				}

			case InformationMessage.Condition.NumberOfSymbolsEqualTo:
				{
					// Uses whole-board symbol counts; a symbol absent from _boardSymbols fails all
					// three count checks, even "less than" or "equal to 0".
					var model = _slotMachine._symbolCollectionManager._model;
					if (model._boardSymbols.ContainsKey(msg._arg2))
					{
						if (model._boardSymbols[msg._arg2] == (int)msg._arg1)
						{
							return true;
						}
					}
					return false;
				}

			case InformationMessage.Condition.NumberOfSymbolsLessThan:
				{
					var model = _slotMachine._symbolCollectionManager._model;
					if (model._boardSymbols.ContainsKey(msg._arg2))
					{
						if (model._boardSymbols[msg._arg2] < (int)msg._arg1)
						{
							return true;
						}
					}
					return false;
				}

			case InformationMessage.Condition.NumberOfSymbolsGreaterThan:
				{
					var model = _slotMachine._symbolCollectionManager._model;
					if (model._boardSymbols.ContainsKey(msg._arg2))
					{
						if (model._boardSymbols[msg._arg2] > (int)msg._arg1)
						{
							return true;
						}
					}
					return false;
				}

			// These three conditions need a PaylineResult argument, so they can only pass for
			// ShowPayline calls; other events pass null.
			case InformationMessage.Condition.WinInARowNoMultipliers:
				{
					var payline = arg as PaylineResult;
					if (payline == null) return false;
					if (payline._match != PaylineResultMatchType.InARow) return false;
					// A multiplier of exactly 1 is required here; the WithMultipliers case below
					// requires any other value.
					if (payline._wildsMultiplier != 1) return false;
					if ((int)msg._arg2 == 0) return true; // let's just say any symbol wins the messages
					return msg._arg2 == payline._symbol;
				}

			case InformationMessage.Condition.WinInARowWithMultipliers:
				{
					var payline = arg as PaylineResult;
					if (payline == null) return false;
					if (payline._match != PaylineResultMatchType.InARow) return false;
					if (payline._wildsMultiplier == 1) return false;
					if ((int)msg._arg2 == 0) return true; // let's just say any symbol wins the messages
					return msg._arg2 == payline._symbol;
				}

			case InformationMessage.Condition.WinAny:
				{
					var payline = arg as PaylineResult;
					if (payline == null) return false;
					// Only scatter-type matches pass, then the symbol is optionally checked.
					if (payline._match != PaylineResultMatchType.Scatter) return false;
					if ((int)msg._arg2 == 0) return true; // let's just say any symbol wins the messages
					return msg._arg2 == payline._symbol;
				}

			case InformationMessage.Condition.EndFreeSpins:
				{
					// True on a free spin with no free spins left before it, or once free spinning
					// has finished.
					return (_slotMachine._model._isFreeSpinning && _slotMachine._prevNumFreeSpins <= 0)
						|| _slotMachine._doneFreeSpinning;
				}

			case InformationMessage.Condition.PayoutGreaterThan:
				{
					// Payout, free-spin and mini-game counts come from the last spin summary and
					// are compared against the float _arg1.
					return _slotMachine._lastSpinResultSummary._totalPayout > msg._arg1;
				}

            case InformationMessage.Condition.FreeSpinsWonGreaterThan:
                {
                    return _slotMachine._lastSpinResultSummary._freeSpins > msg._arg1;
                }

			case InformationMessage.Condition.BonusGamePlaysGreaterThan:
				{
					return _slotMachine._lastSpinResultSummary._minigamePlays > msg._arg1;
				}

			case InformationMessage.Condition.LevelUpPercentGreaterThan:
				{
					return ExpManager.instance._levelUpPercent > msg._arg1;
				}

			case InformationMessage.Condition.LevelUpPercentLessThan:
				{
					return ExpManager.instance._levelUpPercent < msg._arg1;
				}

			case InformationMessage.Condition.LevelUpPercentInRange:
				{
					// Half-open range: _arg1 = 0.25 and _arg3 = 0.5 accept 0.25 but not 0.5.
					return ExpManager.instance._levelUpPercent >= msg._arg1 && ExpManager.instance._levelUpPercent < msg._arg3;
				}

			case InformationMessage.Condition.NumberOfSymbolsPerReelsEqualTo:
				{
					// Counts _arg2 in each column of the final board (first index is the column)
					// and passes if any single column has exactly _arg1; e.g. _arg1 = 2 passes
					// when one reel shows two of the symbol even if another shows three.
					var finalBoard = _slotMachine._symbolCollectionManager._model._finalBoard;
					for (int i = 0; i < finalBoard.GetLength(0); ++i) // columns
					{
						int numSymbols = 0;
						for (int j = 0; j < finalBoard.GetLength(1); ++j) // rows
						{
							SymbolValue symbolValue = finalBoard[i,j]._symbolValue;
							if (msg._arg2 == symbolValue)
							{
								numSymbols += 1;
							}
						}
						if (numSymbols == (int)msg._arg1)
						{
							return true;
						}
					}
					return false;
				}

			case InformationMessage.Condition.NumberOfSymbolsPerReelsLessThan:
				{
					var finalBoard = _slotMachine._symbolCollectionManager._model._finalBoard;
					// Unlike the other per-reel checks, this one needs every column below _arg1,
					// so one column at or above it fails the whole check.
					bool result = true;
					for (int i = 0; i < finalBoard.GetLength(0); ++i) // columns
					{
						int numSymbols = 0;
						for (int j = 0; j < finalBoard.GetLength(1); ++j) // rows
						{
							SymbolValue symbolValue = finalBoard[i,j]._symbolValue;
							if (msg._arg2 == symbolValue)
							{
								numSymbols += 1;
							}
						}
						if (numSymbols >= (int)msg._arg1)
						{
							result = false;
						}
					}
					return result;
				}

			case InformationMessage.Condition.NumberOfSymbolsPerReelsGreaterThan:
				{
					var finalBoard = _slotMachine._symbolCollectionManager._model._finalBoard;
					for (int i = 0; i < finalBoard.GetLength(0); ++i) // columns
					{
						int numSymbols = 0;
						for (int j = 0; j < finalBoard.GetLength(1); ++j) // rows
						{
							SymbolValue symbolValue = finalBoard[i,j]._symbolValue;
							if (msg._arg2 == symbolValue)
							{
								numSymbols += 1;
							}
						}
						if (numSymbols > (int)msg._arg1)
						{
							return true;
						}
					}
					return false;
				}

			case InformationMessage.Condition.NumberOfSymbolsPerReelsInRange:
				{
					// Passes if some column's count lies in [_arg1, _arg3).
					var finalBoard = _slotMachine._symbolCollectionManager._model._finalBoard;
					for (int i = 0; i < finalBoard.GetLength(0); ++i) // columns
					{
						int numSymbols = 0;
						for (int j = 0; j < finalBoard.GetLength(1); ++j) // rows
						{
							SymbolValue symbolValue = finalBoard[i,j]._symbolValue;
							if (msg._arg2 == symbolValue)
							{
								numSymbols += 1;
							}
						}
						if (numSymbols >= (int)msg._arg1 && numSymbols < (int)msg._arg3)
						{
							return true;
						}
					}
					return false;
				}

			default:
				{
					// Unknown conditions log and fail rather than show the message.
					Debug.LogError("Condition type not supported " + msg._condition);
					return false;
				}
		}
	}

	private void FormatAndShowMessage(InformationMessage msg, TargetTextbox target, object arg)
	{
		string processed = FormatString(msg, arg);
		DoShowMessage(processed, target);
	}

	private string FormatString(InformationMessage msg, object arg)
	{
		// Replaces placeholders in a fixed order: payline tokens only for OnWin/OnWinFS templates
		// given a payline, then spin-summary, last-win, free-spin, theme, symbol-name and
		// line-count tokens, and finally strips square brackets. A token whose source is missing
		// stays in the text as written.
		string formatted = msg._text;

		if ((msg._showEvent & InformationMessage.ShowEvent.OnWin) != 0
			||
			(msg._showEvent & InformationMessage.ShowEvent.OnWinFS) != 0)
		{
			var payline = arg as PaylineResult;
			if (payline != null)
			{
				// Payline payout is a multiple of the bet, so a payout of 5 at a last bet of 2,000
				// shows 10,000; N0 adds group separators for the current culture.
				formatted = formatted.Replace("%WIN_AMOUNT%", (payline._payOut * _slotMachine._model._lastBetAmount).ToString("N0"));
				formatted = formatted.Replace("%PAYOUT%", payline._payOut.ToString("N0"));
				formatted = formatted.Replace("%MULTIPLIER%", payline._wildsMultiplier.ToString());
				formatted = formatted.Replace("%SYMBOL_COUNT%", payline._count.ToString());
				formatted = formatted.Replace("%SYMBOL_NAME%", GetSymbolName(payline._symbol, string.Empty));
			}
		}

		if (_slotMachine._lastSpinResultSummary != null)
		{
			if (_slotMachine._lastSpinResultSummary._freeSpinsPaylines != null && _slotMachine._lastSpinResultSummary._freeSpinsPaylines.Count > 0)
			{
				formatted = formatted.Replace("%SCATTER_NUM%", _slotMachine._lastSpinResultSummary._freeSpinsPaylines[0]._count.ToString());
			}

			formatted = formatted.Replace("%TOTAL_WIN_AMOUNT%", _slotMachine._lastSpinResultSummary._totalPayout.ToString("N0"));
			formatted = formatted.Replace("%RESULT_FREE_SPINS%", _slotMachine._lastSpinResultSummary._freeSpins.ToString());
			formatted = formatted.Replace("%RESULT_MINIGAME_PLAYS%", _slotMachine._lastSpinResultSummary._minigamePlays.ToString());
		}
		if (_slotMachine._lastWinResultSummary != null)
		{
			// The prefix itself contains %LAST_WIN_AMOUNT% and brackets, so it must be replaced
			// before that token and before the bracket stripping; e.g. "%LAST_WIN_PREFIX%Spin to
			// Win!" with a last win of 500 becomes "Last Win 500: Spin to Win!".
			formatted = formatted.Replace("%LAST_WIN_PREFIX%", "Last Win [%LAST_WIN_AMOUNT%]: ");
			formatted = formatted.Replace("%LAST_WIN_AMOUNT%", _slotMachine._lastWinResultSummary._totalPayout.ToString("N0"));
		}
		else
		{
			formatted = formatted.Replace("%LAST_WIN_PREFIX%", string.Empty);
		}
		if (_slotMachine._lastPaylineResults != null)
		{
			formatted = formatted.Replace("%RESULT_NUM_PAYLINES%", _slotMachine._lastPaylineResults.Count.ToString("N0"));
		}
		// While a spin is in progress its own payout is subtracted; e.g. 1,200 accumulated with
		// 200 from the current spin shows 1,000.
		formatted = formatted.Replace("%FREE_SPINS_WIN_AMOUNT%", (_slotMachine._model._freeSpinPayout - (_slotMachine._isSpinning ? _slotMachine._model._currentSpinResultSummary._totalPayout : 0)).ToString("N0"));
		formatted = formatted.Replace("%FREE_SPINS_LAST_WIN_AMOUNT%", _slotMachine._lastFreeSpinPayout.ToString("N0"));
		// Shows one more than _prevNumFreeSpins, e.g. 4 becomes 5.
		formatted = formatted.Replace("%FREE_SPINS%", (_slotMachine._prevNumFreeSpins + 1).ToString());
		formatted = formatted.Replace("%THEME_NAME%", _slotMachine._themeConfig._name);

		// Names come from GetSymbolName with a fallback word and are upper-cased.
		formatted = formatted.Replace("%SCATTER%", GetSymbolName(SymbolValue.Hi_Scatter, "SCATTER").ToUpper());
		formatted = formatted.Replace("%WILD%", GetSymbolName(SymbolValue.Hi_Wild, "WILD").ToUpper());
		formatted = formatted.Replace("%BONUS%", GetSymbolName(SymbolValue.Hi_Bonus, "BONUS").ToUpper());

		if (_slotMachine._themeConfig._use1024Paylines)
		{
			// 1024-ways themes show 243 for the 3x5 reel setup.
			int payLines = _slotMachine._themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config3x5 ? 243 : 1024;
			formatted = formatted.Replace("%LINE_TYPE%", "ways");
			formatted = formatted.Replace("%MAX_LINES%", payLines.ToString());
		}
		else
		{
			formatted = formatted.Replace("%LINE_TYPE%", "lines");
			formatted = formatted.Replace("%MAX_LINES%", SlotMachine.instance._spinResolver._numPayLines.ToString());
		}

		// Every bracket is removed, so shown text never contains a literal [ or ].
		formatted = formatted.Replace("[", string.Empty);
		formatted = formatted.Replace("]", string.Empty);

		return formatted;
	}

	private void DoShowMessage(string input, TargetTextbox target)
	{
		// Writes the text to the target box and hides the other, leaving only the target active.
		TextBoxProxy active = target == TargetTextbox.XPaysY ? _slotMachineUi._xPaysY : _slotMachineUi._youWonX;
		TextBoxProxy deactivate = target == TargetTextbox.XPaysY ? _slotMachineUi._youWonX : _slotMachineUi._xPaysY;
		active.text = input;
		active.gameObject.SetActive(true);
		deactivate.gameObject.SetActive(false);
	}

	private string GetSymbolName(SymbolValue symbolValue, string defaultValue = "")
	{
		// Xp_Star gets a fixed name; other symbols are looked up in the symbol model with
		// defaultValue passed through.
		if (symbolValue == SymbolValue.Xp_Star)
		{
			return "Bonus Experience";
		}
		else
		{
			return _slotMachine._symbolCollectionManager._model.GetNameForSymbolIdSafe(symbolValue, defaultValue);
		}
	}

    #region Singleton

    /// <summary>
    /// Set in Awake; InformationMessagesData reads it to hand over its messages.
    /// </summary>
    public static InformationMessages instance;

    #endregion Singleton

	/// <summary>
	/// XPaysY is used only for the load message; every other message goes to the YouWonX box.
	/// </summary>
	private enum TargetTextbox
	{
		XPaysY,
		YouWonX
	}
}
