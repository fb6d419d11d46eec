/*
 * Loads the store's settings from the PresetSettings text resource in Awake, then overlays state
 * saved in UserPrefs: prices per coin and ticket pack, collected flags for free packs and game
 * offers, and started flags for offers. Start raises settingsReady for handlers added by then. The
 * static lookups search the arrays of the instance that ins finds, so they work only after Awake
 * has run.
 */
using UnityEngine;
using System;

public class OnlineSettings : MonoBehaviour
{
	public static event Action settingsReady;
	public static event Action settingsChanged;

	public string[] skus;
	public Settings settings;

	private static OnlineSettings _ins;
	public static OnlineSettings ins
	{
		get
		{
			if (_ins == null)
			{
				_ins = FindObjectOfType<OnlineSettings>();
			}
			return _ins;
		}
	}

	void Awake()
	{
		settings = JsonUtility.FromJson<Settings>(Resources.Load<TextAsset>("PresetSettings").text);
		skus = settings.skus;
		PresetSettings();
	}

	void Start()
	{
		// An event with no handlers is null, hence the check.
		if (settingsReady != null)
		{
			settingsReady();
		}
	}

	// Puts the saved state back on the settings.
	public void PresetSettings()
	{
		foreach (CoinPackData coinPack in settings.coinPacks)
		{
			// A price saved under the pack id plus "_Price" wins; with none saved, the JSON price
			// stays.
			coinPack.price = UserPrefs.GetString(coinPack.id + "_Price", coinPack.price);
		}
		foreach (TicketPackData ticketPack in settings.ticketPacks)
		{
			ticketPack.price = UserPrefs.GetString(ticketPack.id + "_Price", ticketPack.price);
		}
		foreach (FreePackData freePack in settings.freePacks)
		{
			// Flags default to false; free packs and game offers both use the bare id as key, so a
			// shared id means a shared flag.
			freePack.collected = UserPrefs.GetBool(freePack.id, false);
		}
		foreach (GameOfferData gameOffer in settings.gameOffers)
		{
			gameOffer.collected = UserPrefs.GetBool(gameOffer.id, false);
			gameOffer.started = UserPrefs.GetBool(gameOffer.id + "_Started", false);
		}
	}

	public static FreePackData GetFreePackWithID(string id)
	{
		// Array.Find gives null for an unknown id and the first entry for a duplicate.
		return Array.Find(ins.settings.freePacks, pack => pack.id == id);
	}

	public static CoinPackData GetCoinPackWithID(string id)
	{
		return Array.Find(ins.settings.coinPacks, pack => pack.id == id);
	}

	public static TicketPackData GetTicketPackWithID(string id)
	{
		return Array.Find(ins.settings.ticketPacks, pack => pack.id == id);
	}

	public static CarPackData GetCarPackWithID(string id)
	{
		return Array.Find(ins.settings.carPacks, pack => pack.id == id);
	}

	public static GameOfferData GetGameOfferWithID(string id)
	{
		return Array.Find(ins.settings.gameOffers, offer => offer.id == id);
	}
}

public class Settings
{
	public string[] skus;
	public CoinPackData[] coinPacks;
	public TicketPackData[] ticketPacks;
	public CarPackData[] carPacks;
	public FreePackData[] freePacks;
	public GameOfferData[] gameOffers;
}

public class FreePackData
{
	public string id;
	public int coins;
	public bool show;
	public bool collected;
}

public class CoinPackData
{
	public string id;
	public int coins;
	public string price;
}

public class TicketPackData
{
	public string id;
	public int tickets;
	public string price;
}

public class CarPackData
{
	public string id;
	public string name;
}

public class GameOfferData
{
	public string id;
	public string name;
	public string url;
	public string package;
	public int coins;
	public Texture texture;
	public bool collected;
	public bool started;
}
