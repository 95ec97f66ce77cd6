using System.Linq;
using Prime31;
using UnityEngine;
using Xunit;

public class StoreTests
{
	private static void Click(string name)
	{
		GameObject.Find(name).GetComponent<tk2dButton>().SimulateClick();
	}

	private static void Boot()
	{
		GameBoot.Start();
		DataPersister.instance._data.lastDayPlayed = System.DateTime.Now; // spun the wheel today
	}

	// Waits for the window and its opening (buttons come on then).
	private static T Shown<T>(System.Func<T> window) where T : FullScreenWindow
	{
		GameBoot.Until(() => window() != null, 5f);
		GameBoot.Frames(1f);
		return window();
	}

	private static IAPScreen OpenStore()
	{
		// (without the tuning the button shows the tuning's download instead)
		GameBoot.Until(() => TuningDataManager.instance._tuningDataDownloaded, 10f);
		Click("Add Credits Button");
		return Shown(() => IAPScreen.instance);
	}

	[Fact]
	public void TheStoreListsThePackagesWithTheirPricesAndAnUnpaidPurchaseShowsTheError()
	{
		Boot();
		PersistedData pd = DataPersister.instance._data;
		double coins = pd.numCoins;
		IAPScreen store = OpenStore();
		// the tuning's packages but the cheapest, cheapest first, each at the price the billing inventory gave for its SKU
		Assert.Equal(new[] { "coin2_99", "coin4_99", "coin9_99", "coin19_99", "coin49_99", "coin99_99" }, store._packages.Select(p => p._data.sku).ToArray());
		Assert.All(store._packages, p => Assert.Equal(IAPManager.instance._skuPrices[p._data.sku], p._dollarPrice.text));
		// the inventory query at boot is no purchase: its waiter doesn't end it as a store timeout
		GameBoot.Frames(31f);
		Assert.Equal(string.Empty, store._errorText.text ?? string.Empty);

		store._packages[0].BuyButtonClicked();
		GameBoot.Frames(1f);

		Assert.Equal("User canceled.", store._errorText.text);
		Assert.Equal(coins, pd.numCoins);
		Assert.Empty(pd.owedSkus);
		Assert.Equal(0, pd.numPurchases);
	}

	[Fact]
	public void APaidPurchaseIsCheckedWithTheServerWhichRefusesTheReceipt()
	{
		Boot();
		PersistedData pd = DataPersister.instance._data;
		double coins = pd.numCoins;
		IAPScreen store = OpenStore();
		IAPPackage package = store._packages[2];
		float credits = package._data.FinalCoinAmount(Brain.instance._vipManagerModel);

		GoogleIAB.TestOnlyMakeNextPurchaseSucceed();
		package.BuyButtonClicked();
		GameBoot.Until(() => IAPScreen.instance == null, 5f);
		GameBoot.Frames(3f);

		Assert.Equal(coins + (int)credits, pd.numCoins);
		Assert.Equal(1, pd.numPurchases);
		Assert.Empty(pd.owedSkus);
		// refused by the server: not counted as a verified purchase
		Assert.Equal(0, pd.numPurchasesVerified);
		Assert.Equal(0, pd.lifetimeUsdSpendVerified);
		Assert.Contains("/api/iap/verify", System.IO.File.ReadAllText(System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("GAME_SERVER_DATA"), "log.txt")));

		// a player marked shady has the receipt checked first: refused, no coins, the store shows why
		pd.shady = true;
		store = OpenStore();
		GoogleIAB.TestOnlyMakeNextPurchaseSucceed();
		store._packages[2].BuyButtonClicked();
		GameBoot.Until(() => store._errorText.text == "receipt not verified", 5f);
		Assert.Equal(coins + (int)credits, pd.numCoins);
		Assert.Equal(1, pd.numPurchases);
	}

	[Fact]
	public void RestoreFindsNoneAndAnOwedSkuIsKeptUntilItsCoinsAreGiven()
	{
		Boot();
		Click("Options Button");
		GameBoot.Frames(1f);
		Object.FindObjectOfType<OptionsScreen>().RestorePurchasesButtonPressed();
		Shown(() => GenericDialog.instance);
		Assert.Equal("We couldn't find any purchases to be restored.", GenericDialog.instance._bodyText.text);
		GenericDialog.instance.YesButtonClicked();
		Click("Close Button");
		GameBoot.Until(() => GenericDialog.instance == null, 5f);

		// a purchase paid but not given (the game died before): restoring tells of it, buying it gives it without billing
		PersistedData pd = DataPersister.instance._data;
		double coins = pd.numCoins;
		pd.owedSkus.Add("coin4_99");
		IAPManager.instance.RestorePurchases();
		Shown(() => GenericDialog.instance);
		Assert.Contains("coin4_99", GenericDialog.instance._bodyText.text);
		GenericDialog.instance.YesButtonClicked();
		GameBoot.Until(() => GenericDialog.instance == null, 5f);

		IAPPackage package = OpenStore()._packages.First(p => p._data.sku == "coin4_99");
		package.BuyButtonClicked();
		GameBoot.Until(() => IAPScreen.instance == null, 5f);

		Assert.Equal(coins + (int)package._data.FinalCoinAmount(Brain.instance._vipManagerModel), pd.numCoins);
		Assert.Empty(pd.owedSkus);
	}

	// The server stand-in's sample promo (stubs/Server/promos.json), scheduled for the test's player only.
	private static Promo BootWithPromo(System.Action<Promo> play)
	{
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(GameBoot).TypeHandle); // the server is up
		string promos = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("GAME_SERVER_DATA"), "promos.json");
		string server = typeof(Api).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false).Cast<System.Reflection.AssemblyMetadataAttribute>().First(a => a.Key == "ServerFolder").Value;
		System.IO.File.Copy(System.IO.Path.Combine(server, "promos.json"), promos, true);
		try
		{
			Boot();
			// fetched and downloaded; the lobby's next pop-ups show it (the start's own call comes 2 s after the check)
			GameBoot.Until(() => PromoWindow.instance._loadedPromos.Count == 1, 10f);
			PromoWindow.instance.TryShowingLobbyPopUps();
			FullScreenPromo window = Shown(() => Object.FindObjectOfType<FullScreenPromo>());
			Promo promo = window._promo;
			play(promo);
			return promo;
		}
		finally
		{
			System.IO.File.Delete(promos);
		}
	}

	[Fact]
	public void APromoFromTheServerShowsItsTimeLeftAndOffersTheStore()
	{
		BootWithPromo(promo =>
		{
			Assert.Same(promo, PromoWindow.instance._loadedPromos["promo-coinsale-1"]);
			Assert.Equal("00", GameObject.Find("Hours").GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.Equal("59", GameObject.Find("Minutes").GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.Equal("120000 coins for $4.99", GameObject.Find("Offer").GetComponent<TMPro.TextMeshProUGUI>().text);

			// the store opens once the promo's window is closed
			Click("Promo Store Button");
			GameBoot.Frames(1f);
			Assert.True(IAPScreen.instance == null);
			Click("Close Button");
			Shown(() => IAPScreen.instance);
		});
	}

	[Fact]
	public void APromoOpensItsMachineAndIsTakenDownWhenItExpires()
	{
		Promo promo = BootWithPromo(p =>
		{
			// its play button takes the lobby to its machine, which the player enters
			Click("Promo Play Button");
			GameBoot.Until(() => Object.FindObjectOfType<FullScreenPromo>() == null, 5f);
			GameBoot.Frames(2f);
			GameObject.Find("piratescove_01-Small").GetComponent<UITile>().OnPointerClick(null);
			GameBoot.Until(() => UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance._loaded, 20f);

			// a day later the server has it expired; it goes once the player is back in the lobby
			PromoWindow.AddDayActivePromos();
			PromoWindow.RefreshPromos();
			GameBoot.Until(() => DataPersister.instance._data.promo._activePromos.Count == 0, 10f);
			GameBoot.Frames(6f);
			Assert.False(p == null);
		});
		EngineHost.PressKey(KeyCode.Escape);
		GameBoot.Until(() => promo == null, 20f);
		Assert.Empty(DataPersister.instance._data.promo._activePromos);
	}
}
