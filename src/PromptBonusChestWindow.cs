/*
 * Prompt that offers the daily gift and the hourly bonus. Both collect buttons delegate to
 * DailyHourlyGiftController.CollectBonuses, which tries the daily gift first, and then close this
 * window.
 */
using FC;
using Holoville.HOTween;
using System.Collections;
using UnityEngine;

public class PromptBonusChestWindow : FullScreenWindow
{
	public override void Start()
	{
		base.Start();
		DoneLoading();
	}

	public void CheckClose()
	{
		StartCoroutine(CheckAutoClose());
	}

	/// <summary>
	/// Waits frame by frame for any running gift spew and then any running bonus spew, and closes
	/// the window only if neither reward is still ready.
	/// </summary>
	public IEnumerator CheckAutoClose()
	{
		while (DailyGiftController.instance._CollectingGift)
		{
			yield return null;
		}
		while (Bonus.instance._CollectingBonus)
		{
			yield return null;
		}
		if (!DailyGiftController.instance._IsGiftReady && !Bonus.instance._IsBonusReady)
		{
			CloseButtonOnClick();
		}
	}

	public void GoToLobbyClicked()
	{
		CloseButtonOnClick();
		UiManager.instance.ShowLobby();
	}

	public void CollectDailyGift()
	{
		DailyHourlyGiftController._instance.CollectBonuses();
		CloseButtonOnClick();
	}

	public void CollectTimedBonus()
	{
		DailyHourlyGiftController._instance.CollectBonuses();
		CloseButtonOnClick();
	}
}
