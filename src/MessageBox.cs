/*
 * Drives one popup through a cached ins: Show activates it with localized text, shows OK only for
 * OnlyOk and only the icon at the AlertTypes index, Congrats being the third; Dismiss hides it.
 */
using UnityEngine;

public class MessageBox : MonoBehaviour
{
	public GameObject box;
	public UILabel text;
	public GameObject btnOk;
	public GameObject[] alertIcons;

	private static MessageBox _ins;
	public static MessageBox ins
	{
		get
		{
			if (_ins == null)
			{
				_ins = FindObjectOfType<MessageBox>();
			}
			return _ins;
		}
	}

	public static void Show(string message, MessageBoxTypes type, AlertTypes alert)
	{
		ins.box.SetActive(true);
		ins.text.text = Localization.Get(message);
		ins.btnOk.SetActive(type == MessageBoxTypes.OnlyOk);
		for (int i = 0; i < ins.alertIcons.Length; i++)
		{
			ins.alertIcons[i].SetActive(i == (int)alert);
		}
	}

	public static void Dismiss()
	{
		ins.box.SetActive(false);
	}
}
