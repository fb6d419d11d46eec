// Stand-in for the maker's plugin GarnodorTools (billing, analytics, sharing, ads) with its event hub
// GarnodorManager, and for the Play Games sign-in service. Nothing leaves the machine: each call prints
// what it would send or show, and answers come on the next frame through GarnodorManager's events.
// Billing answers unpaid; only a test's own call (IAB.payNext) makes the next purchase pay.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class GarnodorManager
{
	public static Action<string> authenticationSucceededEvent;
	public static Action<int> authenticationFailedEvent;
	public static Action<List<GarnodorTools.Purchase>, List<GarnodorTools.SkuInfo>> queryInventorySucceededEvent;
	public static Action<string> queryInventoryFailedEvent;
}

namespace GarnodorTools
{
	public class SkuInfo
	{
		public string productId;
		public string price;
		public string priceCurrencyCode;
		public string title;
		public long priceAmountMicros;
	}

	public class Purchase
	{
		public string productId;
	}

	public enum SharingMethod
	{
		Email
	}

	public static class IAB
	{
		// The phone reaches the store.
		public static bool connected = true;
		// Set only by a test: the next purchase is paid.
		public static bool payNext;
		static List<Purchase> purchases = new List<Purchase>();

		// Answers with the queried products of the store's list (products.json) and the purchases it holds.
		public static void queryInventory(string[] skus)
		{
			Console.WriteLine("[billing] inventory of " + string.Join(", ", skus));
			List<SkuInfo> products = JsonUtility.FromJson<List<SkuInfo>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "products.json")));
			List<Purchase> held = purchases.ToList();
			PlayerLoop.Schedule(null, 0, () =>
			{
				if (connected)
				{
					GarnodorManager.queryInventorySucceededEvent?.Invoke(held, products.FindAll(product => skus.Contains(product.productId)));
				}
				else
				{
					GarnodorManager.queryInventoryFailedEvent?.Invoke("Billing service unavailable");
				}
			});
		}

		public static void purchaseProduct(string productId, string type, Action<bool, string> callback)
		{
			bool paid = payNext;
			payNext = false;
			Console.WriteLine("[billing] purchase " + productId + " (" + type + "): " + (paid ? "paid" : "not paid"));
			PlayerLoop.Schedule(null, 0, () =>
			{
				if (paid)
				{
					purchases.Add(new Purchase { productId = productId });
				}
				callback(paid, paid ? "OK" : "Payment declined");
			});
		}

		public static void consumeProducts(string[] productIds)
		{
			Console.WriteLine("[billing] consumed " + string.Join(", ", productIds));
			purchases.RemoveAll(purchase => productIds.Contains(purchase.productId));
		}
	}

	public static class Analytics
	{
		public static void LogEvent(string category, string action, string label)
		{
			Console.WriteLine("[analytics] " + category + " / " + action + " / " + label);
		}

		public static void LogItem(string transactionId, string affiliation, long price, string currency, string name, string sku)
		{
			Console.WriteLine("[analytics] item " + sku + ", " + affiliation + ", " + price + " " + currency);
		}
	}

	public static class Sharing
	{
		// The phone's installed apps.
		public static List<string> installedApps = new List<string> { "com.android.email" };

		public static bool IsAppInstalled(string package)
		{
			return installedApps.Contains(package);
		}

		public static bool isMethodAvailable(SharingMethod method)
		{
			return installedApps.Contains("com.android.email");
		}

		public static void PlusOne(string url)
		{
			Console.WriteLine("[sharing] +1 " + url);
		}

		public static void EmailInvite(string subject, string text)
		{
			Console.WriteLine("[sharing] email invite: " + subject + " / " + text.Replace("\n", " "));
		}
	}

	public static class Mediation
	{
		public static bool interstitialReady = true;

		public static bool IsInterstitialReady()
		{
			return interstitialReady;
		}

		public static void DisplayInterstitial()
		{
			Console.WriteLine("[ads] interstitial shown");
		}
	}

	// The Play Games sign-in service: the player accepts or refuses.
	public static class PlayGames
	{
		public static bool accepts = true;

		public static void Authenticate()
		{
			Console.WriteLine("[sign-in] " + (accepts ? "accepted" : "refused"));
			PlayerLoop.Schedule(null, 0, () =>
			{
				if (accepts)
				{
					GarnodorManager.authenticationSucceededEvent?.Invoke("player");
				}
				else
				{
					GarnodorManager.authenticationFailedEvent?.Invoke(1);
				}
			});
		}
	}
}
