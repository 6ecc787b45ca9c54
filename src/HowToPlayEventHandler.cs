/*
 * Takes every UI event while the how-to-play screen shows, so any click plays a sound and loads
 * the GamePlay scene.
 */
using UnityEngine;

public class HowToPlayEventHandler : MonoBehaviour {

	public AudioSource ClickAudio;

	// Use this for initialization
	void Start () {
		UICamera.genericEventHandler = gameObject;
	}

	void OnClick() {
		ClickAudio.Play();
		SingletonPlayerPref.Instance.ShouldFadeIn = false;
		UICamera.genericEventHandler = null;
		Application.LoadLevel("GamePlay");
	}
}
