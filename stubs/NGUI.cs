// Stand-in for NGUI: the widgets and the localization the store calls, with no drawing.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public class UILabel : MonoBehaviour
{
	public string text = string.Empty;
}

public class UITexture : MonoBehaviour
{
	public Texture mainTexture;
	public int width;
	public int height;
}

public class UIGrid : MonoBehaviour
{
}

public class UIToggle : MonoBehaviour
{
	public bool value;
	// The handler the scene wires to the toggle.
	public Action<GameObject, bool> onChange;

	public void Set(bool state, bool notify)
	{
		value = state;
		if (notify && onChange != null)
		{
			onChange(gameObject, state);
		}
	}
}

public static class Localization
{
	static Dictionary<string, string> table;

	// The text of the key in the game's table, or the key itself when the table lacks it.
	public static string Get(string key)
	{
		if (table == null)
		{
			table = JsonSerializer.Deserialize<Dictionary<string, string>>(Resources.Load<TextAsset>("Localization").text);
		}
		return table.TryGetValue(key, out string text) ? text : key;
	}
}
