/*
 * Each name goes one level down; no names returns parent itself, and a missing name throws
 * NullReferenceException on the next access.
 */
using UnityEngine;

// Finds a child, or a child's child, by name.
public static class GetChild
{
	public static GameObject Object(GameObject parent, params string[] names)
	{
		Transform child = parent.transform;
		foreach (string name in names)
		{
			child = child.Find(name);
		}
		return child.gameObject;
	}

	public static UILabel Label(GameObject parent, params string[] names)
	{
		return Object(parent, names).GetComponent<UILabel>();
	}

	public static UITexture Texture(GameObject parent, params string[] names)
	{
		return Object(parent, names).GetComponent<UITexture>();
	}
}
