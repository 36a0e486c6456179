/*
 * Fades a splash screen's CanvasGroup out after a mouse click, then stops it from blocking input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SplashScreenFade : MonoBehaviour {

    public bool startfade;
    public int fadetime;
    private bool fading;

    void Start() {}
    void Update()
    {
        // The click only sets startfade, and the fade starts on the next frame. The fading flag
        // stops it from starting twice.
        if (Input.GetMouseButton(0) && (!startfade))
        {
            startfade = true;
		}
		else if (startfade == true && !fading)
        {
            fading = true;
            StartCoroutine(Fade(fadetime));
        }
	}

    private IEnumerator Fade(int fadespeed)
    {
        CanvasGroup canvasGroup = this.GetComponent<CanvasGroup>();
        while (canvasGroup.alpha > 0)
        {
            // Alpha drops by deltaTime/fadespeed each frame, so a fadetime of 2 takes about two
            // seconds.
            canvasGroup.alpha -= Time.deltaTime / fadespeed;
            yield return null;
        }

        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        yield return null;
    }
}
