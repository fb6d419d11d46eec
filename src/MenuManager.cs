/*
 * Shows MainManager's coin and ticket balances in the menu labels, on Start and again on each
 * RefreshCoin call, with NGUI color tags. UnlockCarProduct sets two UserPrefs flags, one under the
 * product id and one under the car name that OnlineSettings gives for it. ins caches the first
 * active MenuManager found.
 */
using UnityEngine;

public class MenuManager : MonoBehaviour
{
	public GameObject footerFreeOffers;
	public GameObject gameOfferId;
	public UILabel coinLabel;
	public UILabel ticketLabel;

	private static MenuManager _ins;
	public static MenuManager ins
	{
		get
		{
			if (_ins == null)
			{
				_ins = FindObjectOfType<MenuManager>();
			}
			return _ins;
		}
	}

	void Start()
	{
		RefreshCoin();
	}

	public void RefreshCoin()
	{
		coinLabel.text = string.Format("{0:n0}[FED518]©[-]", MainManager.playerCoin);
		ticketLabel.text = string.Format("{0:n0}[5bac2f]®[-]", MainManager.playerTicket);
	}

	public void UnlockCar(string carName)
	{
		UserPrefs.SetBool(carName + "_Unlocked", true);
	}

	public void UnlockCarProduct(string productId)
	{
		UserPrefs.SetBool(productId + "_Avaiable", true);
		UnlockCar(OnlineSettings.GetCarPackWithID(productId).name);
	}

	// The footer's game button: StoreManager names gameOfferId after the offered game.
	public void BtnGameOffer()
	{
		StoreManager.ins.BtnGameOffers(gameOfferId);
	}
}
