/*
 * A single instance becomes Instance and survives scene loads, and any later copy destroys itself
 * on Awake. Callers pass a clip, optionally with a volume, or with a delay that a coroutine waits
 * out through a cached WaitForSeconds.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Plays the game's one-shot sounds through its AudioSource; kept across scenes.
/// </summary>
public class SoundManager : MonoBehaviour {
	private static SoundManager instance;
	public static SoundManager Instance {
		get { return instance; }
	}

	public AudioSource audioSource;

	void Awake() {
		// A duplicate removes its whole GameObject, so only the first audioSource ever plays.
		if(instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public void PlaySound(AudioClip clip) {
		PlaySound(clip, 1f);
	}

	public void PlaySound(AudioClip clip, float volume) {
		if(clip != null)
			audioSource.PlayOneShot(clip, volume);
	}

	public void PlaySoundWithDelay(AudioClip clip, float delay) {
		StartCoroutine(PlayDelayed(clip, delay));
	}

	IEnumerator PlayDelayed(AudioClip clip, float delay) {
		yield return Yielders.Get(delay);
		PlaySound(clip);
	}
}
