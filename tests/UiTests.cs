/*
 * Checks that the UI manager's black overlay shows when turned on, fades gradually when hidden
 * with animation, and deactivates once the fade finishes.
 */
using UnityEngine;
using Xunit;

public class UiTests
{
	[Fact]
	public void BlackScreenFadesOutOverItsDurationThenHides()
	{
		GameBoot.Start();
		UiManager ui = UiManager.instance;
		ui.SetBlackStatus(true);
		Assert.True(ui._black.gameObject.activeSelf);

		ui.SetBlackStatus(false, animated: true, duration: 1f);
		GameBoot.Frames(0.5f);
		Assert.InRange(ui._black.color.a, 0.2f, 0.6f);
		Assert.True(ui._black.gameObject.activeSelf);

		// A further 0.7 seconds makes 1.2 in all, past the 1-second duration, so the fade must
		// have ended.
		GameBoot.Frames(0.7f);
		Assert.Equal(0f, ui._black.color.a);
		Assert.False(ui._black.gameObject.activeSelf);
	}
}
