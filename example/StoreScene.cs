// The start: does the engine's part. Loads the store scene, then runs commands from standard input,
// one a line (Method [arg ...], wait N, install PACKAGE), and prints what the screen shows after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public static class StoreScene
{
	/// <summary>
	/// Top-level objects in creation order; Print and Find start only from these, and Load destroys
	/// them.
	/// </summary>
	static List<GameObject> roots = new List<GameObject>();
	/// <summary>
	/// Replaced on each Load; Run sends every command to its object.
	/// </summary>
	public static StoreManager store;

	/// <summary>
	/// Prints the screen, then echoes and runs each input line until input ends.
	/// </summary>
	public static void Main()
	{
		Load();
		Print();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			Run(line);
		}
	}

	/// <summary>
	/// A null parent makes a root; each label becomes a child of that name with a UILabel, e.g.
	/// coin1/value.
	/// </summary>
	static GameObject Add(GameObject parent, string name, params string[] labels)
	{
		GameObject obj = new GameObject(name);
		if (parent == null)
		{
			roots.Add(obj);
		}
		else
		{
			obj.transform.parent = parent.transform;
		}
		foreach (string label in labels)
		{
			Add<UILabel>(obj, label);
		}
		return obj;
	}

	static T Add<T>(GameObject parent, string name) where T : Component, new()
	{
		return Add(parent, name).AddComponent<T>();
	}

	// Destroys the scene that is loaded, builds the store scene and starts it.
	public static void Load()
	{
		// EndFrame removes the marked roots now, so a cached ins of an old manager compares equal
		// to null and is looked up again in the new scene.
		roots.ForEach(UnityEngine.Object.Destroy);
		roots.Clear();
		PlayerLoop.EndFrame();

		GameObject storeObj = Add(null, "Store");
		store = storeObj.AddComponent<StoreManager>();
		storeObj.AddComponent<Animator>();
		store.coinList = Add(storeObj, "coinList");
		store.ticketList = Add(storeObj, "ticketList");
		for (int i = 1; i < 4; i++)
		{
			Add(store.coinList, "coin" + i, "value", "price");
			Add(store.ticketList, "ticket" + i, "value", "price");
		}
		store.coinList.AddComponent<UIGrid>();
		store.ticketList.AddComponent<UIGrid>();
		store.freeList = Add(storeObj, "freeList");
		foreach (string card in new[] { "RateUs", "WatchVideo", "GoogleLogin", "InviteFriends", "GooglePlusOne" })
		{
			Add(store.freeList, card, "coins");
		}
		Add<UITexture>(Add(store.freeList, "GameOffer", "name", "url", "coins"), "icon");
		GameObject tabs = Add(storeObj, "tabToggles");
		store.tabToggles = new[] { Add<UIToggle>(tabs, "TabCoin"), Add<UIToggle>(tabs, "TabTicket"), Add<UIToggle>(tabs, "TabFree") };
		foreach (UIToggle tab in store.tabToggles)
		{
			// Fires only when Set is called with notify true.
			tab.onChange = store.ListTab;
		}
		store.emptyLabel = Add<UILabel>(storeObj, "emptyLabel");

		GameObject menuObj = Add(null, "Menu");
		MenuManager menu = menuObj.AddComponent<MenuManager>();
		menu.coinLabel = Add<UILabel>(menuObj, "coins");
		menu.ticketLabel = Add<UILabel>(menuObj, "tickets");
		menu.footerFreeOffers = Add(menuObj, "footerFreeOffers");
		foreach (string button in new[] { "BtnRateUs", "BtnPlusOne", "BtnInvite", "BtnMoreGames" })
		{
			Add(menu.footerFreeOffers, button);
		}
		Add<UITexture>(Add(menu.footerFreeOffers, "BtnGameOffer"), "Icon");
		Add(menu.footerFreeOffers, "Balloon", "Label");
		menu.gameOfferId = Add(menuObj, "gameOfferId");

		Add(null, "OnlineSettings").AddComponent<OnlineSettings>();
		GameObject soundObj = Add(null, "SoundManager");
		soundObj.AddComponent<AudioSource>();
		// In AudioType order, since SoundManager indexes clips by the enum's value.
		soundObj.AddComponent<SoundManager>().clips = new[] { new AudioClip { name = "UI_BUTTON" }, new AudioClip { name = "UI_BACK" } };

		MessageBox messageBox = Add(null, "MessageBox").AddComponent<MessageBox>();
		messageBox.box = Add(messageBox.gameObject, "box");
		messageBox.text = Add<UILabel>(messageBox.box, "text");
		messageBox.btnOk = Add(messageBox.box, "BtnOk");
		messageBox.alertIcons = new[] { Add(messageBox.box, "Warning"), Add(messageBox.box, "Info"), Add(messageBox.box, "Congrats") };
		messageBox.box.SetActive(false);

		// The stub engine calls none of these itself: all Awake run before any OnEnable, roots in
		// creation order, and only components on root objects receive them.
		foreach (string message in new[] { "Awake", "OnEnable", "Start" })
		{
			roots.ForEach(root => root.SendMessage(message));
		}
		PlayerLoop.Run(0);
	}

	/// <summary>
	/// Depth-first, inactive objects included, first match wins: Find("coins") gives RateUs/coins
	/// under Store before the Menu's label.
	/// </summary>
	public static GameObject Find(string name)
	{
		foreach (GameObject root in roots)
		{
			GameObject found = Find(root, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	static GameObject Find(GameObject obj, string name)
	{
		if (obj.name == name)
		{
			return obj;
		}
		for (int i = 0; i < obj.transform.childCount; i++)
		{
			GameObject found = Find(obj.transform.GetChild(i).gameObject, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static void Run(string line)
	{
		// Split on spaces only, so arguments cannot contain one.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return;
		}
		if (words[0] == "wait")
		{
			// N uses a period as decimal mark; Invokes due within N seconds run in time order.
			PlayerLoop.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
		}
		else if (words[0] == "install")
		{
			GarnodorTools.Sharing.installedApps.Add(words[1]);
		}
		else
		{
			// Instance methods, public or not; an overloaded name makes GetMethod throw
			// AmbiguousMatchException.
			MethodInfo method = typeof(StoreManager).GetMethod(words[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method == null)
			{
				Console.WriteLine("StoreManager has no " + words[0]);
				return;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] args = new object[parameters.Length];
			for (int i = 0; i < args.Length; i++)
			{
				Type type = parameters[i].ParameterType;
				// Too few words throw IndexOutOfRangeException; extra words are ignored.
				string word = words[i + 1];
				// GameObjects by name via Find, enums by member name, bools as true or false,
				// anything else as the raw string.
				args[i] = type == typeof(GameObject) ? Find(word) : type.IsEnum ? Enum.Parse(type, word) : type == typeof(bool) ? bool.Parse(word) : word;
			}
			// Reaches every component on the store's object that has a method of this name, not
			// only StoreManager.
			store.gameObject.SendMessage(words[0], args);
			PlayerLoop.EndFrame();
			Print();
			// Fires what the call scheduled with no delay, printing again only if something ran.
			if (!PlayerLoop.Run(0))
			{
				return;
			}
		}
		Print();
	}

	// Each active object: a label with its text, a leaf with its path; the popup with its animator state.
	static void Print()
	{
		Console.WriteLine("-- screen");
		roots.ForEach(root => Print(root, root.name));
	}

	/// <summary>
	/// Returning on an inactive object skips its subtree too, so activeSelf alone is enough.
	/// </summary>
	static void Print(GameObject obj, string path)
	{
		if (!obj.activeSelf)
		{
			return;
		}
		Animator anim = obj.GetComponent<Animator>();
		UILabel label = obj.GetComponent<UILabel>();
		if (anim != null)
		{
			Console.WriteLine("   " + path + " [" + (anim.state ?? "not opened") + "]");
		}
		else if (label != null)
		{
			// Line breaks are shown as \n to keep one line per object.
			Console.WriteLine("   " + path + ": " + label.text.Replace("\n", "\\n"));
		}
		else if (obj.transform.childCount == 0 && obj.transform.parent != null)
		{
			Console.WriteLine("   " + path);
		}
		for (int i = 0; i < obj.transform.childCount; i++)
		{
			GameObject child = obj.transform.GetChild(i).gameObject;
			Print(child, path + "/" + child.name);
		}
	}
}
