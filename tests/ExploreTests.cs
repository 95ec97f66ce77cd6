using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ExploreTests
{
	private readonly ITestOutputHelper _out;
	public ExploreTests(ITestOutputHelper o) { _out = o; }

	[Fact]
	public void ExploreZeus()
	{
		GameBoot.Start();
		GameBoot.Until(() => Brain.instance._secureRnd != null, 10f);
		UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[1]);
		GameBoot.Until(() => UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance._loaded, 30f);
		GameBoot.Frames(3f);
		SlotMachine sm = SlotMachine.instance;
		PersistedData pd = DataPersister.instance._data;
		Brain.instance._dtm.GotTuningData(new TuningData { dynamicTuning = "" });
		for (int i = 0; i < 4; i++) GameObject.Find("Bet Minus").GetComponent<tk2dButton>().SimulateClick();
		for (int i = 0; i < 40; i++)
		{
			double coins = pd.numCoins; int spins = pd.numSpins;
			EngineHost.PressKey(KeyCode.Space);
			GameBoot.Until(() => pd.numSpins > spins, 10f);
			GameBoot.Until(() => !sm._isSpinning && (!sm._isHandlingEndOfSpin || BigWinText.instance._isBlockingFlow || GameObject.Find("Option x5x8x10") != null), 20f);
			if (GameObject.Find("Option x5x8x10") != null) { _out.WriteLine("pick; csfs " + sm._model.GetCustomMechanics<CustomSymbolFreeSpins>()._freeSpins + " trig " + sm._model.GetCustomMechanics<CustomSymbolFreeSpins>()._triggered + " fs " + sm._model._numFreeSpins); GameObject.Find("Option x5x8x10").GetComponent<tk2dButton>().SimulateClick(); GameBoot.Frames(4f); _out.WriteLine("fs " + sm._model._numFreeSpins + " " + sm._model._isFreeSpinning); break; }
			double delta = pd.numCoins - coins + sm._model._lastBetAmount - sm._model._currentSpinResultSummary._totalPayout;
			_out.WriteLine(i + " delta " + delta + " rnd " + sm._model.GetCustomMechanics<CustomRandomSymbols>()._triggered + " fs " + sm._model._numFreeSpins);
			if (BigWinText.instance._isBlockingFlow) { GameBoot.Until(() => BigWinText.instance._isWaitingForInput, 10f); GameObject.Find("Custom Big Win Button").GetComponent<tk2dButton>().SimulateClick(); GameBoot.Frames(2f); }
			if (sm._model._numFreeSpins > 0) break; if (i == 0) _out.WriteLine("mech " + string.Join(",", sm._model._customMechanics.Select(m => m.GetType().Name)));
		}
	}
}
