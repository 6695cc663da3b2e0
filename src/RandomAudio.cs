using UnityEngine;

/// <summary>
/// Plays one of its clips, picked at random, on the AudioSource beside it.
/// </summary>
public class RandomAudio : MonoBehaviour
{
	#region Fields

	public AudioClip[] Clips;

	private AudioSource _audioSource;

	#endregion

	#region Methods

	private void Awake()
	{
		_audioSource = GetComponent<AudioSource>();
	}

	public void Play(float volume)
	{
		_audioSource.PlayOneShot(Clips[Random.Range(0, Clips.Length)], volume);
	}

	#endregion
}
