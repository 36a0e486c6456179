using UnityEngine;

public class FadingStart : MonoBehaviour {
	//Variabili contenenti lo script del fading
	private SplashScreenFade splash;

	// Use this for initialization
	void Start () {
		// Requires a SplashScreenFade in the scene before the animation event fires.
		splash = FindObjectOfType<SplashScreenFade>();
	}

	//Chiamata tramite animation event
	void StartFade(){
		// Called from an animation event, so it can be private and still be triggered.
		splash.startfade = true;
	}
}
