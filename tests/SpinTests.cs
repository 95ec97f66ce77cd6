using UnityEngine;
using Xunit;

public class SpinTests
{
	[Fact]
	public void SpaceInAMachineTakesTheBetAndRecordsTheSpin()
	{
		GameBoot.Start();
		UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[0]);
		GameBoot.Until(() => UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance._loaded, 20f);
		GameBoot.Frames(3f);
		PersistedData pd = DataPersister.instance._data;
		double coins = pd.numCoins;
		int spins = pd.numSpins;

		EngineHost.PressKey(KeyCode.Space);
		GameBoot.Until(() => pd.numSpins == spins + 1, 10f);
		GameBoot.Frames(6f);

		Assert.Equal(coins - SlotMachine.instance._model._lastBetAmount + SlotMachine.instance._model._currentSpinResultSummary._totalPayout, pd.numCoins, 3);
	}
}
