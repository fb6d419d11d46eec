// Stand-in for the Unity engine (namespace UnityEngine): only the members the game calls, no rendering.
// PlayerLoop is the host's part: it moves the clock, runs what was Invoked and ends the frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;
		internal static List<GameObject> dying = new List<GameObject>();

		public static bool operator ==(Object a, Object b)
		{
			return a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return this == other as Object;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static Object Instantiate(Object original)
		{
			return Copy((GameObject)original, null);
		}

		static GameObject Copy(GameObject source, Transform parent)
		{
			GameObject copy = new GameObject(source.name);
			copy.tag = source.tag;
			copy.activeSelf = source.activeSelf;
			copy.transform.parent = parent;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localScale = source.transform.localScale;
			foreach (Component component in source.components.Skip(1))
			{
				Component clone = (Component)component.MemberwiseClone();
				clone.gameObject = copy;
				copy.components.Add(clone);
			}
			for (int i = 0; i < source.transform.childCount; i++)
			{
				Copy(source.transform.GetChild(i).gameObject, copy.transform);
			}
			return copy;
		}

		// As in the engine, the object goes at the end of the frame.
		public static void Destroy(Object obj)
		{
			// Only GameObjects fit the cast; Unity also destroys single components.
			dying.Add((GameObject)obj);
		}

		public static T FindObjectOfType<T>()
		{
			foreach (GameObject obj in GameObject.all)
			{
				T component = obj.GetComponent<T>();
				if (component != null && obj.activeInHierarchy)
				{
					return component;
				}
			}
			return default(T);
		}
	}

	public class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		public string tag = "Untagged";
		public bool activeSelf = true;
		public Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			all.Add(this);
		}

		public bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Only sets the flag; Unity would also call OnEnable or OnDisable on the object's
		/// behaviours.
		/// </summary>
		public void SetActive(bool value)
		{
			activeSelf = value;
		}

		/// <summary>
		/// Unlike Unity, which calls a new MonoBehaviour's Awake and OnEnable here, this stub only
		/// attaches the component.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Passes every argument to the method and does nothing when no component has it, where
		/// Unity's SendMessage takes one value and by default logs an error for a missing receiver.
		/// </summary>
		public void SendMessage(string methodName, params object[] args)
		{
			foreach (Component component in components.ToArray())
			{
				MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (method != null)
				{
					method.Invoke(component, args);
				}
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } }

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		public void Invoke(string methodName, float time)
		{
			PlayerLoop.Schedule(this, time, () => GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null));
		}

		public void CancelInvoke()
		{
			PlayerLoop.invokes.RemoveAll(invoke => ReferenceEquals(invoke.owner, this));
		}

		// The game starts no coroutines.
		public void StopAllCoroutines()
		{
		}
	}

	public class Transform : Component
	{
		Transform parentTransform;
		List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		/// <summary>
		/// Matches a direct child's exact name only; Unity's Transform.Find also accepts
		/// slash-separated paths.
		/// </summary>
		public Transform Find(string childName)
		{
			return children.Find(child => child.gameObject.name == childName);
		}
	}

	public struct Vector3
	{
		public static readonly Vector3 one = new Vector3(1, 1, 1);
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public class HideInInspector : Attribute
	{
	}

	public class Animator : Behaviour
	{
		public string state;

		public void Play(string stateName)
		{
			state = stateName;
		}
	}

	public class Texture : Object
	{
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public void PlayOneShot(AudioClip clip)
		{
			Console.WriteLine("[sound] " + clip.name);
		}
	}

	public static class Application
	{
		public static void OpenURL(string url)
		{
			Console.WriteLine("[browser] " + url);
		}
	}

	public static class Time
	{
		/// <summary>
		/// A writable field advanced by PlayerLoop, unlike Unity's read-only clock.
		/// </summary>
		public static float realtimeSinceStartup;
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		public static int Range(int min, int max)
		{
			return random.Next(min, max);
		}
	}

	// The phone's storage: kept for the process's life.
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs = new Dictionary<string, object>();

		public static void SetString(string key, string value)
		{
			prefs[key] = value;
		}

		public static string GetString(string key, string defaultValue)
		{
			return prefs.TryGetValue(key, out object value) ? (string)value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			prefs[key] = value;
		}

		public static int GetInt(string key, int defaultValue)
		{
			return prefs.TryGetValue(key, out object value) ? (int)value : defaultValue;
		}

		public static void DeleteAll()
		{
			prefs.Clear();
		}
	}

	public static class Resources
	{
		/// <summary>
		/// Throws when no file matches and gives null for a T that a TextAsset is not, where Unity
		/// returns null for a missing asset and loads any asset type.
		/// </summary>
		public static T Load<T>(string path) where T : Object
		{
			string file = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), path + ".*")[0];
			return new TextAsset { name = path, text = File.ReadAllText(file) } as T;
		}
	}

	public static class JsonUtility
	{
		public static T FromJson<T>(string json)
		{
			return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
		}
	}

	public static class PlayerLoop
	{
		internal static List<(MonoBehaviour owner, float time, Action action)> invokes = new List<(MonoBehaviour, float, Action)>();

		public static void Schedule(MonoBehaviour owner, float delay, Action action)
		{
			invokes.Add((owner, Time.realtimeSinceStartup + delay, action));
		}

		// Moves the clock on, runs what falls due in time order, then ends the frame; says whether anything ran.
		public static bool Run(float seconds)
		{
			float end = Time.realtimeSinceStartup + seconds;
			bool ran = false;
			while (invokes.Any(invoke => invoke.time <= end))
			{
				var next = invokes.Where(invoke => invoke.time <= end).OrderBy(invoke => invoke.time).First();
				invokes.Remove(next);
				Time.realtimeSinceStartup = Math.Max(Time.realtimeSinceStartup, next.time);
				next.action();
				ran = true;
			}
			Time.realtimeSinceStartup = end;
			EndFrame();
			return ran;
		}

		// Destroys what was marked for it during the frame.
		public static void EndFrame()
		{
			foreach (GameObject obj in Object.dying)
			{
				obj.transform.parent = null;
				Kill(obj);
			}
			Object.dying.Clear();
		}

		static void Kill(GameObject obj)
		{
			for (int i = 0; i < obj.transform.childCount; i++)
			{
				Kill(obj.transform.GetChild(i).gameObject);
			}
			obj.SendMessage("OnDisable");
			foreach (Component component in obj.components)
			{
				component.destroyed = true;
				(component as MonoBehaviour)?.CancelInvoke();
			}
			obj.destroyed = true;
			GameObject.all.Remove(obj);
		}
	}
}
