using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class OptionsTests
{
	private readonly ITestOutputHelper _out;
	public OptionsTests(ITestOutputHelper o) { _out = o; }

	[Fact]
	public void Probe()
	{
		GameBoot.Start();
		UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[0]);
		GameBoot.Until(() => UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance._loaded, 20f);
		GameBoot.Frames(2f);
		UiManager.instance.OptionsButtonPressed();
		GameBoot.Frames(1f);
		OptionsScreen.instance.ShowPaytable();
		GameBoot.Until(() => Paytable.instance != null && Paytable.instance._shown, 10f); GameBoot.Frames(1f);
		foreach (PaytablePage p in Paytable.instance._rootPages.GetComponentsInChildren<PaytablePage>(true))
		{
			_out.WriteLine(p._currentLayout + " | " + p._captionText + " | " + p._detailsText + " | " + p.gameObject.activeSelf);
			foreach (PaytableSymbol s in p.GetComponentsInChildren<PaytableSymbol>(true))
				_out.WriteLine("   sym " + s._line1.text + " " + s._line2.text + " " + s._line3.text + " " + s._line4.text + " " + s._panelPayouts.gameObject.activeSelf);
			_out.WriteLine("   lines " + p.GetComponentsInChildren<PaytablePayline>(true).Length);
		}
		_out.WriteLine(Paytable.instance._caption.text + " / " + Paytable.instance._captionDetails.text);
	}
}
