/*
 * Runs xUnit tests that drive the store scene through text commands passed to StoreScene.Run, then
 * check PlayerPrefs, coins and tickets, the message box and the console output. The constructor
 * captures the console, clears saved prefs, resets the coin and rate counters and reloads the
 * scene before each test. Parallel runs are disabled because the tests share static state: the
 * console, PlayerPrefs and the IAB, PlayGames, Mediation and Sharing flags.
 */
using System;
using System.IO;
using System.Linq;
using GarnodorTools;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the store scene through the example's code and drives it as the example does.
public class StoreTests
{
	/// <summary>
	/// Collects the billing, analytics, sound and message-box lines printed during a test so
	/// asserts can search them.
	/// </summary>
	StringWriter output = new StringWriter();

	public StoreTests()
	{
		Console.SetOut(output);
		// Prefs are cleared before Load so the scene reads no prices or flags saved by an earlier
		// test.
		PlayerPrefs.DeleteAll();
		MainManager.playerCoin = 0;
		MainManager.rateShow = 0;
		StoreScene.Load();
	}

	static void Run(params string[] lines)
	{
		Array.ForEach(lines, StoreScene.Run);
	}

	static GameObject Find(string name)
	{
		return StoreScene.Find(name);
	}

	static string Box
	{
		// Null when the box is hidden, so a test can tell a dismissed box from a shown message.
		get { return MessageBox.ins.box.activeSelf ? MessageBox.ins.text.text : null; }
	}

	static void BuyPaid(string product)
	{
		// purchaseProduct clears payNext, so only this one purchase pays.
		IAB.payNext = true;
		Run("ProductPurchase " + product);
	}

	[Fact]
	public void StartUpSetsStorePricesUnlocksBoughtCarAndConsumesTheRest()
	{
		BuyPaid("carLimo");
		BuyPaid("coin1");
		// Prefs are wiped, but IAB still holds both purchases, so the reload must unlock the car
		// again and consume coin1.
		PlayerPrefs.DeleteAll();
		StoreScene.Load();
		Assert.Equal("₺4,99", GetChild.Label(Find("coin1"), "price").text);
		Assert.Equal("₺4,99", PlayerPrefs.GetString("coin1_Price", null));
		Assert.True(UserPrefs.GetBool("carLimo_Avaiable", false) && UserPrefs.GetBool("Limo_Unlocked", false));
		Assert.Contains("[billing] consumed coin1", output.ToString());
	}

	[Fact]
	public void FailedInventoryLeavesSavedPrices()
	{
		PlayerPrefs.SetString("ticket2_Price", "$2.49");
		// The constructor does not reset this flag, so it is restored before the assert can throw.
		IAB.connected = false;
		StoreScene.Load();
		IAB.connected = true;
		Assert.Equal("$2.49", GetChild.Label(Find("ticket2"), "price").text);
	}

	[Fact]
	public void ShowOpensPopupOnTheTabWithSavedStateReapplied()
	{
		// The saved rateUs flag must hide the RateUs card once Show reapplies saved state.
		UserPrefs.SetBool("rateUs", true);
		Run("Show Ticket");
		Assert.True(StoreScene.store.popupState);
		Assert.Equal("PopupOpen", StoreScene.store.GetComponent<Animator>().state);
		Assert.True(StoreScene.store.tabToggles[1].value);
		Assert.True(Find("ticketList").activeSelf && !Find("coinList").activeSelf && !Find("freeList").activeSelf);
		Assert.False(Find("RateUs").activeSelf);
		Assert.Contains("[sound] UI_BUTTON", output.ToString());
	}

	[Fact]
	public void ListTabShowsOnlyThatListAndSaysWhenNoFreeOfferIsLeft()
	{
		Run("ShowFreeOffers", "ListTab TabCoin false");
		Assert.True(Find("freeList").activeSelf && !Find("coinList").activeSelf);
		foreach (string id in new[] { "rateUs", "watchVideo", "googleLogin", "inviteFriends", "googlePlusOne", "game1", "game2" })
		{
			UserPrefs.SetBool(id, true);
		}
		// With every flag above set, this value leaves no free offer, which the empty label must
		// report.
		UserPrefs.SetInt("VideoWatchedTime", int.MaxValue);
		Run("Show Coin", "ListTab TabFree true");
		Assert.Equal(Localization.Get("NoFreeOfferLeft"), StoreScene.store.emptyLabel.text);
		Assert.True(Find("BtnMoreGames").activeSelf && !Find("Balloon").activeSelf);
	}

	[Fact]
	public void CloseCancelsThePendingPlusOne()
	{
		// Six seconds is past the five that the +1 takes to pay, so zero coins shows that Close
		// cancelled it.
		Run("ShowFreeOffers", "BtnPlusOne", "Close", "wait 6");
		Assert.False(StoreScene.store.popupState);
		Assert.Equal("PopupClose", StoreScene.store.GetComponent<Animator>().state);
		Assert.Equal(0, MainManager.playerCoin);
		Assert.Contains("[sound] UI_BACK", output.ToString());
	}

	[Fact]
	public void UnpaidPurchaseFailsAfterTheWaitBox()
	{
		Run("BtnPurchaseCoin coin2");
		Assert.Contains("MessageBox/box/text: Please wait...", output.ToString());
		Assert.Equal(Localization.Get("PurchaseFailed"), Box);
		Assert.Contains("[analytics] Market", output.ToString());
		Assert.Equal(0, MainManager.playerCoin);
	}

	[Fact]
	public void PaidPurchasesGiveCoinsTicketsOrTheCar()
	{
		// Read first because the constructor does not reset playerTicket.
		int tickets = MainManager.playerTicket;
		BuyPaid("coin3");
		Assert.Equal(15000, MainManager.playerCoin);
		Assert.Equal("15,000[FED518]©[-]", MenuManager.ins.coinLabel.text);
		Assert.True(UserPrefs.GetBool("AdsHide", false));
		// coin3 pays 15000, shown with a thousands separator at the end of the thanks message.
		Assert.EndsWith("\n15,000[FED518]©[-]", Box);
		BuyPaid("ticket1");
		Assert.Equal(tickets + 5, MainManager.playerTicket);
		BuyPaid("carLimo");
		Assert.True(UserPrefs.GetBool("Limo_Unlocked", false));
		Assert.Equal("Thank you for your purchase!", Box);
	}

	[Fact]
	public void RestoreUnlocksTheBoughtCarBehindTheWaitBox()
	{
		BuyPaid("carLimo");
		PlayerPrefs.DeleteAll();
		Run("BtnRestore");
		Assert.Contains("MessageBox/box/text: Please wait...", output.ToString());
		Assert.True(UserPrefs.GetBool("Limo_Unlocked", false));
		Assert.Null(Box);
		// A failed restore must also close the wait box without showing a message.
		IAB.connected = false;
		Run("BtnRestore");
		IAB.connected = true;
		Assert.Null(Box);
	}

	[Fact]
	public void FreeOffersPlaceCardsAndFooter()
	{
		Run("ShowFreeOffers", "ShowFreeOffers");
		Transform freeList = Find("freeList").transform;
		// Calling ShowFreeOffers twice must still leave exactly two game cards.
		Assert.Equal(2, Enumerable.Range(0, freeList.childCount).Count(i => freeList.GetChild(i).tag == "GameOffer"));
		Assert.Equal(3 * 285, Find("WatchVideo").transform.localPosition.x);
		Assert.Equal("Example Racer", GetChild.Label(Find("game1"), "name").text);
		Assert.True(Find("BtnRateUs").activeSelf);
		Assert.Equal("+250[FED518]©[-]", GetChild.Label(Find("Balloon"), "Label").text);
		// After the third call, the footer swaps the rate button for the game-offer button.
		Run("ShowFreeOffers");
		Assert.False(Find("BtnRateUs").activeSelf);
		Assert.True(Find("BtnGameOffer").activeSelf);
		MenuManager.ins.BtnGameOffer();
		Assert.Contains("[browser] market://details?id=com.example.racer", output.ToString());
	}

	[Fact]
	public void RateUsPaysOnlyAfterThreeSecondsAway()
	{
		// Returning at once is too soon, so the rate fails; after four seconds away it pays 250.
		Run("BtnRate", "OnApplicationPause false");
		Assert.Equal(Localization.Get("ProcessFailed"), Box);
		Run("BtnRate", "wait 4", "OnApplicationPause false");
		Assert.Equal(250, MainManager.playerCoin);
		Assert.True(UserPrefs.GetBool("rateUs", false));
		Assert.False(Find("RateUs").activeSelf);
	}

	[Fact]
	public void VideoPaysOnReturnWhenAnAdIsReady()
	{
		// With no ad ready, returning pays nothing; the second try pays 100, and resetting
		// VideoWatchedTime allows a third that brings the total to 200.
		Mediation.interstitialReady = false;
		Run("BtnVideo", "wait 4", "OnApplicationPause false");
		Mediation.interstitialReady = true;
		Assert.Equal(0, MainManager.playerCoin);
		Run("BtnVideo", "wait 4", "OnApplicationPause false");
		Assert.Equal(100, MainManager.playerCoin);
		Assert.Contains("[ads] interstitial shown", output.ToString());
		UserPrefs.SetInt("VideoWatchedTime", 0);
		Run("ShowFreeOffers", "BtnVideo", "wait 4", "OnApplicationPause false");
		Assert.Equal(200, MainManager.playerCoin);
	}

	[Fact]
	public void GoogleLoginPaysOnSuccessAndDismissesOnFailure()
	{
		// A refused sign-in closes the box and pays nothing, and the accepted one pays 500.
		PlayGames.accepts = false;
		Run("BtnGoogleLogin");
		PlayGames.accepts = true;
		Assert.Null(Box);
		Assert.Equal(0, MainManager.playerCoin);
		Run("BtnGoogleLogin");
		Assert.Equal(500, MainManager.playerCoin);
	}

	[Fact]
	public void PlusOnePaysFiveSecondsLater()
	{
		// Four seconds are not enough, and the fifth second pays 200.
		Run("BtnPlusOne", "wait 4");
		Assert.Equal(0, MainManager.playerCoin);
		Run("wait 1");
		Assert.Equal(200, MainManager.playerCoin);
	}

	[Fact]
	public void InviteFriendsSendsEmailAndPaysOnReturn()
	{
		Run("BtnInviteFriends", "wait 4", "OnApplicationPause false");
		Assert.Contains("[sharing] email invite: Play LoopTaxi with me", output.ToString());
		Assert.Equal(300, MainManager.playerCoin);
		// Without the email app, isMethodAvailable fails and the box shows EmailSharingFailed; the
		// static list is restored right after.
		Sharing.installedApps.Remove("com.android.email");
		Run("BtnInviteFriends");
		Sharing.installedApps.Add("com.android.email");
		Assert.Equal(Localization.Get("EmailSharingFailed"), Box);
	}

	[Fact]
	public void GameOfferPaysOnlyWhenInstalled()
	{
		// Starting an offer for an app that is not installed fails but records game2_Started; once
		// com.example.puzzle is installed, returning pays 400.
		Run("BtnGameOffers game2", "OnApplicationPause false");
		Assert.Equal(Localization.Get("ProcessFailed"), Box);
		Assert.True(UserPrefs.GetBool("game2_Started", false));
		Run("install com.example.puzzle", "BtnGameOffers game2", "OnApplicationPause false");
		Sharing.installedApps.Remove("com.example.puzzle");
		Assert.Equal(400, MainManager.playerCoin);
		Assert.True(UserPrefs.GetBool("game2", false));
	}
}
