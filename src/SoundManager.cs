/*
 * Plays a one-shot clip chosen by AudioType's numeric value, so clips must follow the enum's
 * order.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	public AudioClip[] clips;

	private static SoundManager _ins;
	public static SoundManager ins
	{
		get
		{
			if (_ins == null)
			{
				_ins = FindObjectOfType<SoundManager>();
			}
			return _ins;
		}
	}

	public void PlayFromPool(AudioType type)
	{
		GetComponent<AudioSource>().PlayOneShot(clips[(int)type]);
	}
}
