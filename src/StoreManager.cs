/*
 * Runs the in-game store popup: it shows coin and ticket packs with prices from the billing
 * inventory query, lays out a row of free-coin offers and grants rewards. A purchase goes from
 * ProductPurchase to the billing callback, and PurchaseSuccess then picks the matching Collect
 * method by id prefix ("coin", "tick", "car"). Free offers record currentProduct, and most also
 * record productTimer, before the player leaves the app. OnApplicationPause checks them when the
 * app resumes, while Google sign-in is settled by the authentication events. SetFreeAndGameOffers
 * runs again after settings change and after each free reward, so the list and the footer follow
 * the collected flags.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class StoreManager : MonoBehaviour
{
	/// <summary>
	/// Holds children named "coin1".."coin3"; SetProductsAndPrices looks them up by those names.
	/// </summary>
	public GameObject coinList;
	/// <summary>
	/// Holds children named "ticket1".."ticket3".
	/// </summary>
	public GameObject ticketList;
	/// <summary>
	/// Holds the fixed offer cards (RateUs, WatchVideo, GoogleLogin, InviteFriends, GooglePlusOne)
	/// and a hidden "GameOffer" template that is cloned once per game offer.
	/// </summary>
	public GameObject freeList;
	/// <summary>
	/// Order matters: GoList treats index 0 as coins, 1 as tickets and 2 as free offers.
	/// </summary>
	public UIToggle[] tabToggles;
	public UILabel emptyLabel;

	/// <summary>
	/// True between Show and Close.
	/// </summary>
	[HideInInspector] public bool popupState;
	[HideInInspector] public bool rankChanged;
	
	/// <summary>
	/// Id of the action the player started last. OnApplicationPause and the authentication handlers
	/// use it to decide which reward, if any, to grant; empty means nothing is pending.
	/// </summary>
	string currentProduct = string.Empty;
	bool productListOk;
	/// <summary>
	/// Set by SetFreeAndGameOffers when no free card is visible, so ChangeList can show the
	/// "NoFreeOfferLeft" text when the Free tab opens.
	/// </summary>
	bool freeListEmpty;
	/// <summary>
	/// realtimeSinceStartup when an external action began. OnApplicationPause compares it with the
	/// time of return.
	/// </summary>
	float productTimer;
	
	Animator anim;
	
	private static StoreManager _ins;
	/// <summary>
	/// Lazily finds the scene instance on first access and caches it; it stays null if no
	/// StoreManager exists.
	/// </summary>
	public static StoreManager ins
	{
		get
		{
			if (_ins == null)
			{
				_ins = FindObjectOfType<StoreManager>();
			}
			return _ins;
		}
	}
	
	/// <summary>
	/// Keyed by sku. Entries stay null until an inventory query returns details, which is why the
	/// analytics calls check for null.
	/// </summary>
	public Dictionary<string, GarnodorTools.SkuInfo> productInfos;
	
	void Awake()
	{
		anim = GetComponent<Animator>();
		productInfos = new Dictionary<string, GarnodorTools.SkuInfo>();
	}
	
	void Start()
	{
		// Dictionary.Add throws if the sku list has a duplicate, so each sku must appear once.
		foreach (string sku in OnlineSettings.ins.skus)
		{
			productInfos.Add(sku, null);
		}
		// The answer arrives later through ProductListReceived or ProductListFailed, both
		// subscribed in OnEnable.
		GarnodorTools.IAB.queryInventory(OnlineSettings.ins.skus);
	}
	
	public void RefreshCoins()
	{
		MenuManager.ins.RefreshCoin();
	}

	void SetCoin()
	{
		MenuManager.ins.RefreshCoin();
	}

	/// <summary>
	/// Each subscription is paired with a removal in OnDisable, so a disabled store gets no
	/// billing, settings or sign-in callbacks.
	/// </summary>
	void OnEnable()
	{
		OnlineSettings.settingsReady += SettingsChanged;
		OnlineSettings.settingsChanged += SettingsChanged;
		GarnodorManager.authenticationSucceededEvent += PlayGameAuthenticationSucceeded;
		GarnodorManager.authenticationFailedEvent += PlayGameAuthenticationFailed;
		GarnodorManager.queryInventorySucceededEvent += ProductListReceived;
		GarnodorManager.queryInventoryFailedEvent += ProductListFailed;
	}
	
	void OnDisable()
	{
		OnlineSettings.settingsReady -= SettingsChanged;
		OnlineSettings.settingsChanged -= SettingsChanged;
		GarnodorManager.authenticationSucceededEvent -= PlayGameAuthenticationSucceeded;
		GarnodorManager.authenticationFailedEvent -= PlayGameAuthenticationFailed;
		GarnodorManager.queryInventorySucceededEvent -= ProductListReceived;
		GarnodorManager.queryInventoryFailedEvent -= ProductListFailed;
	}
	
	void PlayGameAuthenticationSucceeded(string param)
	{
		// Sign-in can also be started outside the store, so the reward applies only when
		// BtnGoogleLogin set currentProduct first.
		if (currentProduct == "googleLogin")
		{
			FreePackData freePack = OnlineSettings.GetFreePackWithID("googleLogin");
			if (freePack != null && !freePack.collected)
			{
				CollectFreePack(freePack);
				GarnodorTools.Analytics.LogEvent("Bedavalar", "Google Giriş", string.Empty);
			}
			else
			{
				// Already collected or no such pack: this closes the "PleaseWait" box that
				// BtnGoogleLogin opened.
				MessageBox.Dismiss();
			}
		}
	}
	
	void PlayGameAuthenticationFailed(int errorCode)
	{
		if (currentProduct == "googleLogin")
		{
			// Closes the wait box from BtnGoogleLogin; no reward is granted.
			MessageBox.Dismiss();
		}
	}
	
	public void ShowFreeOffers()
	{
		Show(ListTypes.Free);
	}
	
	public void Show(ListTypes type)
	{
		SoundManager.ins.PlayFromPool(AudioType.UI_BUTTON);
		popupState = true;
		anim.Play("PopupOpen");
		// Settings are prepared before the lists are filled from them.
		OnlineSettings.ins.PresetSettings();
		SettingsChanged();
		GoList(type);
	}
	
	public void Close()
	{
		SoundManager.ins.PlayFromPool(AudioType.UI_BACK);
		popupState = false;
		// CancelInvoke also drops a pending CollectPlusOne from BtnPlusOne, so closing within 5
		// seconds of a +1 grants nothing.
		StopAllCoroutines();
		CancelInvoke();
		anim.Play("PopupClose");
	}
	
	/// <summary>
	/// Toggle callback. It reacts only to the toggle turning on and picks the list by the toggle
	/// object's name.
	/// </summary>
	public void ListTab(GameObject obj, bool state)
	{
		if (state)
		{
			if (obj.name == "TabCoin")
			{
				ChangeList(ListTypes.Coin);
			}
			else if (obj.name == "TabTicket")
			{
				ChangeList(ListTypes.Ticket);
			}
			else if (obj.name == "TabFree")
			{
				ChangeList(ListTypes.Free);
			}
		}
	}
	
	void GoList(ListTypes type)
	{
		for (int i = 0; i < tabToggles.Length; i++)
		{
			// Every tab is cleared first, then only the requested one is turned on.
			tabToggles[i].Set(false, false);
		}
		if (type == ListTypes.Coin)
		{
			tabToggles[0].Set(true, true);
		}
		else if (type == ListTypes.Ticket)
		{
			tabToggles[1].Set(true, true);
		}
		else if (type == ListTypes.Free)
		{
			tabToggles[2].Set(true, true);
		}
	}
	
	public void ChangeList(ListTypes type)
	{
		coinList.SetActive(false);
		freeList.SetActive(false);
		ticketList.SetActive(false);
		// Cleared here and filled again only for an empty Free tab, so the notice never shows on
		// the other tabs.
		emptyLabel.text = string.Empty;
		if (type == ListTypes.Coin)
		{
			coinList.SetActive(true);
		}
		else if (type == ListTypes.Ticket)
		{
			ticketList.SetActive(true);
		}
		else if (type == ListTypes.Free)
		{
			freeList.SetActive(true);
			
			if (freeListEmpty)
			{
				emptyLabel.text = Localization.Get("NoFreeOfferLeft");
			}
		}
		SoundManager.ins.PlayFromPool(AudioType.UI_BUTTON);
	}
	
	void ProductPurchaseSucceeded(string productId)
	{
		PurchaseSuccess(productId);
		
		// The analytics call runs only if the inventory query already stored this product's
		// details.
		if (productInfos != null && productInfos.ContainsKey(productId) && productInfos[productId] != null)
			GarnodorTools.Analytics.LogItem(productId, "GooglePlay", 0, productInfos[productId].priceCurrencyCode, productInfos[productId].title, productId);
	}
	
	void ProductListReceived(List<GarnodorTools.Purchase> purchases, List<GarnodorTools.SkuInfo> skuInfos)
	{
		// The same handler serves the startup query and BtnRestore.
		productListOk = true;
		foreach (GarnodorTools.SkuInfo skuInfo in skuInfos)
		{
			productInfos[skuInfo.productId] = skuInfo;
			
			// Substring(0, 4) requires every returned productId to be at least 4 characters long,
			// otherwise it throws.
			if (skuInfo.productId.Substring(0, 4) == "coin")
			{
				CoinPackData coinPack = OnlineSettings.GetCoinPackWithID(skuInfo.productId);
				if (coinPack != null)
				{
					coinPack.price = skuInfo.price;
					// The localized price is saved under "<id>_Price", for example "coin2_Price",
					// so it is kept between sessions.
					UserPrefs.SetString(coinPack.id + "_Price", skuInfo.price);
				}
			}
			
			if (skuInfo.productId.Substring(0, 4) == "tick")
			{
				TicketPackData ticketPack = OnlineSettings.GetTicketPackWithID(skuInfo.productId);
				if (ticketPack != null)
				{
					ticketPack.price = skuInfo.price;
					UserPrefs.SetString(ticketPack.id + "_Price", skuInfo.price);
				}
			}
		}
		// Order: old purchases are settled, then the labels are rebuilt with the new prices, then
		// the wait box from BtnRestore is closed.
		PreviousPurchasedItems(purchases);
		SetProductsAndPrices();
		ProductRestoreFinished();
	}
	
	void ProductListFailed(string error)
	{
		productListOk = false;
		// A failed query still closes the wait box; labels keep their earlier prices.
		ProductRestoreFinished();
	}
	
	void ProductPurchaseFailed(string error)
	{
		MessageBox.Show("PurchaseFailed", MessageBoxTypes.OnlyOk, AlertTypes.Warning);
		GarnodorTools.Analytics.LogEvent("Market", "Satış Başarısız (Android)", error);
	}
	
	/// <summary>
	/// Car products are non-consumable: a car is unlocked only if "&lt;id&gt;_Avaiable" is not
	/// already set. Every other owned product is sent back to be consumed. This method only
	/// consumes them and adds no coins or tickets.
	/// </summary>
	void PreviousPurchasedItems(List<GarnodorTools.Purchase> purchases)
	{
		List<string> consumables = new List<string>();
		
		foreach (GarnodorTools.Purchase purchase in purchases)
		{
			if (purchase.productId.Substring(0, 3) == "car")
			{
				if (!UserPrefs.GetBool(purchase.productId + "_Avaiable", false))
				{
					MenuManager.ins.UnlockCarProduct(purchase.productId);
				}
			}
			else
			{
				consumables.Add(purchase.productId);
			}
		}
		
		if (consumables.Count > 0)
		{
			GarnodorTools.IAB.consumeProducts(consumables.ToArray());
		}
	}
	
	public void ProductPurchase(string product)
	{
		// Saved for OnApplicationPause, which finds no free pack or game offer for a paid product
		// id.
		currentProduct = product;
		MessageBox.Show("PleaseWait", MessageBoxTypes.Wait, AlertTypes.Info);
		string type = "consume";
		// Ids starting with "car" are bought as non-consumable, so the store keeps the ownership
		// that PreviousPurchasedItems later restores; all others are bought as consumable.
		if (product.Substring(0, 3) == "car")
		{
			type = "nonconsume";
		}
		
		GarnodorTools.IAB.purchaseProduct(product, type, (success, message) =>
		{
			if (success)
				ProductPurchaseSucceeded(product);
			else
				ProductPurchaseFailed(message);
		});
	}
	
	/// <summary>
	/// Shows a wait box, then runs the same inventory query as Start. ProductListReceived or
	/// ProductListFailed closes the box.
	/// </summary>
	public void BtnRestore()
	{
		MessageBox.Show("PleaseWait", MessageBoxTypes.Wait, AlertTypes.Info);
		GarnodorTools.IAB.queryInventory(OnlineSettings.ins.skus);
	}
	
	void ProductRestoreFinished()
	{
		MessageBox.Dismiss();
	}

	void SettingsChanged()
	{
		SetProductsAndPrices();
		SetFreeAndGameOffers();
	}
	
	void SetProductsAndPrices()
	{
		// Assumes packs "coin1".."coin3" and "ticket1".."ticket3" exist in settings; a null pack
		// throws on the label writes.
		for (int i = 1; i < 4; i++)
		{
			GameObject coinBtn = GetChild.Object(coinList, "coin" + i);
			CoinPackData coinData = OnlineSettings.GetCoinPackWithID("coin" + i);
			// "{0:n0}" adds group separators, so 12000 coins shows as "12,000" (in an English
			// culture) followed by the colored coin sign.
			GetChild.Label(coinBtn, "value").text = string.Format("{0:n0}[FED518]©[-]", coinData.coins);
			GetChild.Label(coinBtn, "price").text = coinData.price;
		}
		// Turning the grid on makes it lay out the buttons again after the text changes.
		coinList.GetComponent<UIGrid>().enabled = true;

		for (int i = 1; i < 4; i++)
		{
			GameObject ticketBtn = GetChild.Object(ticketList, "ticket" + i);
			TicketPackData ticketData = OnlineSettings.GetTicketPackWithID("ticket" + i);
			GetChild.Label(ticketBtn, "value").text = string.Format("{0:n0}[5bac2f]®[-]", ticketData.tickets);
			GetChild.Label(ticketBtn, "price").text = ticketData.price;
		}
		ticketList.GetComponent<UIGrid>().enabled = true;
	}
	
	/// <summary>
	/// Rebuilds the free-offer row left to right. Each visible card sits 285 units right of the one
	/// before: rate-us, game offers, watch video, Google login, invite, +1. With three visible
	/// cards they sit at 0, 285 and 570. isNew records whether any card is shown. isNewRate makes
	/// the footer show only the first eligible footer offer, and newCoins holds that offer's reward
	/// for the balloon.
	/// </summary>
	public void SetFreeAndGameOffers()
	{
		bool isNew = false;
		bool isNewRate = false;
		int newCoins = 0;
		float xLocal = 0;
		
		if (MenuManager.ins != null)
		{
			// All footer buttons are hidden first; at most one is turned back on below, or "More
			// Games" if none qualifies.
			GetChild.Object(MenuManager.ins.footerFreeOffers, "BtnRateUs").SetActive(false);
			GetChild.Object(MenuManager.ins.footerFreeOffers, "BtnPlusOne").SetActive(false);
			GetChild.Object(MenuManager.ins.footerFreeOffers, "BtnInvite").SetActive(false);
			GetChild.Object(MenuManager.ins.footerFreeOffers, "BtnGameOffer").SetActive(false);
			GetChild.Object(MenuManager.ins.footerFreeOffers, "BtnMoreGames").SetActive(false);
		}
		
		FreePackData rateUs = OnlineSettings.GetFreePackWithID("rateUs");
		if (rateUs != null && !rateUs.collected)
		{
			if (rateUs.show)
			{
				if (rateUs.coins > 0)
				{
					GetChild.Object(freeList, "RateUs").SetActive(true);
					GetChild.Object(freeList, "RateUs").transform.localPosition = new Vector3(xLocal, 0, 0);
					GetChild.Label(freeList, "RateUs", "coins").text = string.Format("{0:n0}[FED518]©[-]", rateUs.coins);
					xLocal += 285;
					isNew = true;
				}
				else
				{
					GetChild.Object(freeList, "RateUs").SetActive(false);
				}
				
				// The footer rate button appears on only the first three runs that reach here,
				// because MainManager.rateShow goes up on each run.
				if (!isNewRate && MainManager.rateShow < 3)
				{
					GetChild.Object(MenuManager.ins.footerFreeOffers, "BtnRateUs").SetActive(true);
					newCoins = rateUs.coins;
					MainManager.rateShow++;
					isNewRate = true;
				}
			}
			else
			{
				GetChild.Object(freeList, "RateUs").SetActive(false);
			}
		}
		else
		{
			GetChild.Object(freeList, "RateUs").SetActive(false);
		}
		
		// Old clones are removed by tag before new ones are made. Unity's Destroy takes effect at
		// the end of the frame, so childCount and the indices stay valid during the loop.
		for (int i = 0; i < freeList.transform.childCount; i++)
		{
			if (freeList.transform.GetChild(i).tag == "GameOffer")
			{
				Destroy(freeList.transform.GetChild(i).gameObject);
			}
		}
		
		if (OnlineSettings.ins.settings.gameOffers != null)
		{ 
			foreach (GameOfferData gameData in OnlineSettings.ins.settings.gameOffers)
			{
				// An offer is skipped once it has been collected or its package is already
				// installed.
				if (!gameData.collected && !GarnodorTools.Sharing.IsAppInstalled(gameData.package))
				{
					if (gameData.coins > 0)
					{
						// Clones are named after the offer id, so BtnGameOffers can find the offer
						// data from the clicked object's name.
						GameObject obj = Instantiate(GetChild.Object(freeList, "GameOffer")) as GameObject;
						obj.transform.parent = freeList.transform;
						obj.transform.localScale = Vector3.one;
						obj.transform.localPosition = new Vector3(xLocal, 0, 0);
						obj.name = gameData.id;
						obj.tag = "GameOffer";
						obj.SetActive(true);
						xLocal += 285;
						
						GetChild.Label(obj, "name").text = gameData.name;
						GetChild.Label(obj, "url").text = gameData.url;
						GetChild.Label(obj, "coins").text = string.Format("{0:n0}[FED518]©[-]", gameData.coins);
						if (gameData.texture != null)
						{
							UITexture tempTex = GetChild.Texture(obj, "icon");
							tempTex.mainTexture = gameData.texture;
							tempTex.width = 100;
							tempTex.height = 100;
						}
						
						isNew = true;
					}

					// A game offer takes the footer slot even when its coin value is 0. In that
					// case the balloon stays hidden further down.
					if (!isNewRate)
					{
						GetChild.Object(MenuManager.ins.footerFreeOffers, "BtnGameOffer").SetActive(true);
						newCoins = gameData.coins;
						MenuManager.ins.gameOfferId.name = gameData.id;
						if (gameData.texture != null)
						{
							UITexture tempTex = GetChild.Texture(MenuManager.ins.footerFreeOffers, "BtnGameOffer", "Icon");
							tempTex.mainTexture = gameData.texture;
							tempTex.width = 60;
							tempTex.height = 60;
						}
						isNewRate = true;
					}
				}
			}
		}
		// The template stays hidden; only the clones are shown.
		GetChild.Object(freeList, "GameOffer").SetActive(false);

		FreePackData watchVideo = OnlineSettings.GetFreePackWithID("watchVideo");
		// Whole seconds since 1970-01-01, from the local clock; BtnVideo stores the same count.
		int seconds = (int)DateTime.Now.Subtract(new DateTime(1970,1,1)).TotalSeconds;
		
		// A collected video offer shows again once more than 120 seconds have passed since the
		// last watch. Watched at 1000 and now 1100 gives 100, so it stays hidden; at 1121 it
		// shows.
		if (watchVideo != null && (!watchVideo.collected || (seconds - UserPrefs.GetInt("VideoWatchedTime", 0) > 120)))
		{
			if (watchVideo.show)
			{
				if (watchVideo.coins > 0)
				{
					GetChild.Object(freeList, "WatchVideo").SetActive(true);
					GetChild.Object(freeList, "WatchVideo").transform.localPosition = new Vector3(xLocal, 0, 0);
					GetChild.Label(freeList, "WatchVideo", "coins").text = string.Format("{0:n0}[FED518]©[-]", watchVideo.coins);
					xLocal += 285;
					isNew = true;
				}
				else
				{
					GetChild.Object(freeList, "WatchVideo").SetActive(false);
				}
			}
			else
			{
				GetChild.Object(freeList, "WatchVideo").SetActive(false);
			}
		}
		else
		{
			GetChild.Object(freeList, "WatchVideo").SetActive(false);
		}
		
		FreePackData googleLogin = OnlineSettings.GetFreePackWithID("googleLogin");
		if (googleLogin != null && !googleLogin.collected)
		{
			if (googleLogin.show)
			{
				if (googleLogin.coins > 0)
				{
					GetChild.Object(freeList, "GoogleLogin").SetActive(true);
					GetChild.Object(freeList, "GoogleLogin").transform.localPosition = new Vector3(xLocal, 0, 0);
					xLocal += 285;
					GetChild.Label(freeList, "GoogleLogin", "coins").text = string.Format("{0:n0}[FED518]©[-]", googleLogin.coins);
					isNew = true;
				}
				else
				{
					GetChild.Object(freeList, "GoogleLogin").SetActive(false);
				}
			}
			else
			{
				GetChild.Object(freeList, "GoogleLogin").SetActive(false);
			}
		}
		else
		{
			GetChild.Object(freeList, "GoogleLogin").SetActive(false);
		}
		
		FreePackData inviteFriends = OnlineSettings.GetFreePackWithID("inviteFriends");
		if (inviteFriends != null && !inviteFriends.collected)
		{
			if (inviteFriends.show)
			{
				if (inviteFriends.coins > 0)
				{
					GetChild.Object(freeList, "InviteFriends").SetActive(true);
					GetChild.Object(freeList, "InviteFriends").transform.localPosition = new Vector3(xLocal, 0, 0);
					GetChild.Label(freeList, "InviteFriends", "coins").text = string.Format("{0:n0}[FED518]©[-]", inviteFriends.coins);
					xLocal += 285;
					isNew = true;
				}
				else
				{
					GetChild.Object(freeList, "InviteFriends").SetActive(false);
				}

				if (!isNewRate)
				{
					GetChild.Object(MenuManager.ins.footerFreeOffers, "BtnInvite").SetActive(true);
					newCoins = inviteFriends.coins;
					isNewRate = true;
				}
			}
			else
			{
				GetChild.Object(freeList, "InviteFriends").SetActive(false);
			}
		}
		else
		{
			GetChild.Object(freeList, "InviteFriends").SetActive(false);
		}

		FreePackData googlePlusOne = OnlineSettings.GetFreePackWithID("googlePlusOne");
		if (googlePlusOne != null && !googlePlusOne.collected)
		{
			if (googlePlusOne.show)
			{
				if (googlePlusOne.coins > 0)
				{
					GetChild.Object(freeList, "GooglePlusOne").SetActive(true);
					GetChild.Object(freeList, "GooglePlusOne").transform.localPosition = new Vector3(xLocal, 0, 0);
					GetChild.Label(freeList, "GooglePlusOne", "coins").text = string.Format("{0:n0}[FED518]©[-]", googlePlusOne.coins);
					xLocal += 285;
					isNew = true;
				}
				else
				{
					GetChild.Object(freeList, "GooglePlusOne").SetActive(false);
				}

				if (!isNewRate)
				{
					GetChild.Object(MenuManager.ins.footerFreeOffers, "BtnPlusOne").SetActive(true);
					newCoins = googlePlusOne.coins;
					isNewRate = true;
				}
			}
			else
			{
				GetChild.Object(freeList, "GooglePlusOne").SetActive(false);
			}
		}
		else
		{
			GetChild.Object(freeList, "GooglePlusOne").SetActive(false);
		}

		// Also updates the label in place, in case the Free tab is already open.
		if (isNew)
		{
			freeListEmpty = false;
			emptyLabel.text = string.Empty;
		}
		else
		{
			freeListEmpty = true;
			emptyLabel.text = Localization.Get("NoFreeOfferLeft");
		}
		
		// If no footer offer qualified, the balloon hides and "More Games" takes the footer slot.
		if (isNewRate)
		{
			if (newCoins > 0)
			{
				GetChild.Object(MenuManager.ins.footerFreeOffers, "Balloon").SetActive(true);
				GetChild.Label(MenuManager.ins.footerFreeOffers, "Balloon", "Label").text = string.Format("+{0:n0}[FED518]©[-]", newCoins);
			}
			else
			{
				GetChild.Object(MenuManager.ins.footerFreeOffers, "Balloon").SetActive(false);
			}
		}
		else
		{
			GetChild.Object(MenuManager.ins.footerFreeOffers, "Balloon").SetActive(false);
			GetChild.Object(MenuManager.ins.footerFreeOffers, "BtnMoreGames").SetActive(true);
		}
	}
	
	/// <summary>
	/// Each prefix is checked separately, so a product id must be at least 4 characters long or
	/// Substring throws.
	/// </summary>
	void PurchaseSuccess(string productName)
	{
		if (productName.Substring(0, 4) == "coin")
		{
			CoinPackData coinPack = OnlineSettings.GetCoinPackWithID(productName);
			if (coinPack != null)
			{
				CollectCoin(coinPack);
			}
		}
		
		if (productName.Substring(0, 4) == "tick")
		{
			TicketPackData ticketPack = OnlineSettings.GetTicketPackWithID(productName);
			if (ticketPack != null)
			{
				CollectTicket(ticketPack);
			}
		}
		
		if (productName.Substring(0, 3) == "car")
		{
			CarPackData carPack = OnlineSettings.GetCarPackWithID(productName);
			if (carPack != null)
			{
				CollectCar(carPack);
			}
		}
		
		// Logs with a random numeric id from 1 to Int32.MaxValue - 1 and the price in micros from
		// the stored details.
		if (productInfos != null && productInfos.ContainsKey(productName) && productInfos[productName] != null)
			GarnodorTools.Analytics.LogItem(UnityEngine.Random.Range(1, Int32.MaxValue).ToString(), "PlayStore", productInfos[productName].priceAmountMicros, productInfos[productName].priceCurrencyCode, productInfos[productName].title, productName);
	}

	/// <summary>
	/// Runs with state false when the app comes back to the foreground. That is where rewards for
	/// actions done outside the app are decided. Google sign-in is left to the authentication
	/// handlers.
	/// </summary>
	void OnApplicationPause(bool state)
	{
		if (!state && currentProduct != string.Empty && currentProduct != "googleLogin")
		{
			FreePackData freePack = OnlineSettings.GetFreePackWithID(currentProduct);
			// The video reward may be collected again, since SetFreeAndGameOffers shows it again
			// after its 120-second wait.
			if (freePack != null && (!freePack.collected || currentProduct == "watchVideo"))
			{
				// Requires more than 3 seconds away. Starting at 50.0 and returning at 52.5 shows
				// "ProcessFailed"; returning at 53.1 grants the coins.
				if (Time.realtimeSinceStartup > productTimer + 3)
				{
					CollectFreePack(freePack);
				}
				else
				{
					MessageBox.Show("ProcessFailed", MessageBoxTypes.OnlyOk, AlertTypes.Warning);
				}
			}
			
			GameOfferData gamePack = OnlineSettings.GetGameOfferWithID(currentProduct);
			// Only an offer whose link was opened through BtnGameOffers counts, and only if its
			// package is installed by the time the player returns.
			if (gamePack != null && !gamePack.collected && gamePack.started)
			{
				if (GarnodorTools.Sharing.IsAppInstalled(gamePack.package))
				{
					CollectGameOffer(gamePack);
				}
				else
				{
					MessageBox.Show("ProcessFailed", MessageBoxTypes.OnlyOk, AlertTypes.Warning);
				}
			}
			// Clearing the id means a later resume cannot grant the same action again.
			currentProduct = string.Empty;
		}
	}
	
	void CollectCoin(CoinPackData coinPack)
	{
		// The third coin pack also saves "AdsHide".
		if (coinPack.id == "coin3" || coinPack.id == "looptaxi.coin3")
		{
			UserPrefs.SetBool("AdsHide", true);
		}
		
		MainManager.playerCoin += coinPack.coins;
		RefreshCoins();
		MessageBox.Show(Localization.Get("PurchaseSuccess").Replace("%1", string.Format("{0:n0}[FED518]©[-]", coinPack.coins)), MessageBoxTypes.OnlyOk, AlertTypes.Congrats);
	}

	void CollectTicket(TicketPackData ticketPack)
	{
		if (ticketPack.id == "ticket3" || ticketPack.id == "looptaxi.ticket3")
		{
			UserPrefs.SetBool("AdsHide", true);
		}
		
		MainManager.playerTicket += ticketPack.tickets;
		MenuManager.ins.RefreshCoin();
		MessageBox.Show(Localization.Get("PurchaseSuccess").Replace("%1", string.Format("{0:n0}[5bac2f]®[-]", ticketPack.tickets)), MessageBoxTypes.OnlyOk, AlertTypes.Congrats);
	}
	
	void CollectCar(CarPackData carPack)
	{
		MenuManager.ins.UnlockCar(carPack.name);
		// Removes the "\n%1" amount line, so the car message has no quantity.
		MessageBox.Show(Localization.Get("PurchaseSuccess").Replace("\n%1", string.Empty), MessageBoxTypes.OnlyOk, AlertTypes.Congrats);
		GarnodorTools.Analytics.LogEvent("Arabalar", "Satın Alındı (Nakit)", carPack.name);
	}
	
	void CollectFreePack(FreePackData freePack)
	{
		MainManager.playerCoin += freePack.coins;
		// The flag is set on the settings copy and saved under the pack id, so the pack stays
		// collected on the next launch.
		OnlineSettings.GetFreePackWithID(freePack.id).collected = true;
		UserPrefs.SetBool(freePack.id, true);
		RefreshCoins();
		MessageBox.Show(Localization.Get("ProcessSuccess").Replace("%1", string.Format("{0:n0}[FED518]©[-]", freePack.coins)), MessageBoxTypes.OnlyOk, AlertTypes.Congrats);
		// Rebuilt so the collected card leaves the row and the footer moves on to the next offer.
		SetFreeAndGameOffers();
	}

	void CollectGameOffer(GameOfferData gamePack)
	{
		MainManager.playerCoin += gamePack.coins;
		OnlineSettings.GetGameOfferWithID(gamePack.id).collected = true;
		UserPrefs.SetBool(gamePack.id, true);
		RefreshCoins();
		SetFreeAndGameOffers();
		MessageBox.Show(Localization.Get("ProcessSuccess").Replace("%1", string.Format("{0:n0}[FED518]©[-]", gamePack.coins)), MessageBoxTypes.OnlyOk, AlertTypes.Congrats);
		GarnodorTools.Analytics.LogEvent("Bedavalar", "Oyun İndir", gamePack.name);
	}
	
	public void BtnRate()
	{
		currentProduct = "rateUs";
		// OnApplicationPause grants the rating reward only if the player is away longer than 3
		// seconds from this moment.
		productTimer = Time.realtimeSinceStartup;
		
		Application.OpenURL("market://details?id=mobi.garnodor.looptaxi");
		GarnodorTools.Analytics.LogEvent("Bedavalar", "Yorum Yap", string.Empty);
	}

	public void BtnVideo()
	{
		// Nothing happens if no interstitial is ready; currentProduct and the timer stay as they
		// were.
		if (GarnodorTools.Mediation.IsInterstitialReady())
		{
			currentProduct = "watchVideo";
			productTimer = Time.realtimeSinceStartup;
			int seconds = (int)DateTime.Now.Subtract(new DateTime(1970,1,1)).TotalSeconds;
			// Saved before the ad plays, so the 120-second wait in SetFreeAndGameOffers counts
			// from the start of the ad.
			UserPrefs.SetInt("VideoWatchedTime", seconds);

			GarnodorTools.Analytics.LogEvent("Bedavalar", "Video İzle", string.Empty);
			GarnodorTools.Mediation.DisplayInterstitial();
		}
	}
	
	public void BtnGoogleLogin()
	{
		currentProduct = "googleLogin";
		MessageBox.Show("PleaseWait", MessageBoxTypes.Wait, AlertTypes.Info);
		// Cleared before authentication starts. The reward comes from
		// PlayGameAuthenticationSucceeded, not from a resume.
		MainManager.rejectedSignIn = false;
		PlayCenter.Authenticate();
	}

	public void BtnPlusOne()
	{
		// Cleared so the resume check does not act. The reward comes from the timed CollectPlusOne
		// call 5 seconds later.
		currentProduct = string.Empty;
		Invoke("CollectPlusOne", 5);
		MessageBox.Show("PleaseWait", MessageBoxTypes.Wait, AlertTypes.Info);
		GarnodorTools.Sharing.PlusOne("https://market.android.com/details?id=mobi.garnodor.looptaxi");
		GarnodorTools.Analytics.LogEvent("Bedavalar", "Google PlusOne", string.Empty);
	}

	/// <summary>
	/// Grants the +1 reward whether or not the pack was already collected.
	/// </summary>
	void CollectPlusOne()
	{
		FreePackData freePack = OnlineSettings.GetFreePackWithID("googlePlusOne");
		if (freePack != null)
		{
			CollectFreePack(freePack);
		}
	}
	
	public void BtnInviteFriends()
	{
		if (GarnodorTools.Sharing.isMethodAvailable(GarnodorTools.SharingMethod.Email))
		{
			currentProduct = "inviteFriends";
			productTimer = Time.realtimeSinceStartup;
			GarnodorTools.Sharing.EmailInvite(Localization.Get("InviteSubject"), Localization.Get("InviteText") + "\n\nhttp://links.example/looptaxi");
			GarnodorTools.Analytics.LogEvent("Bedavalar", "Arkadaş Daveti", string.Empty);
		}
		else
		{
			// Cleared so an earlier pending action does not pay out on the next resume.
			currentProduct = string.Empty;
			MessageBox.Show("EmailSharingFailed", MessageBoxTypes.OnlyOk, AlertTypes.Warning);
		}
	}
	
	public void BtnGameOffers(GameObject obj)
	{
		GameOfferData gameData = OnlineSettings.GetGameOfferWithID(obj.name);
		if (gameData != null)
		{
			currentProduct = gameData.id;
			// The started flag is saved under "<id>_Started"; OnApplicationPause rewards only
			// started offers.
			gameData.started = true;
			UserPrefs.SetBool(gameData.id + "_Started", true);
			Application.OpenURL(gameData.url);
		}
	}

	public void BtnPurchaseCoin(GameObject obj)
	{
		ProductPurchase(obj.name);
	}
}
