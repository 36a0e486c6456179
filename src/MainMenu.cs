using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MainMenu : MonoBehaviour
{
	public Button start;
	public Button quit;

	/// <summary>
	/// Fullscreen image faded in to black when the game starts.
	/// </summary>
	public Image blackFade;

	public Text[] texts;

	void Start()
	{
		// Sets the behaviours for buttons, so we don't have to do it in the editor.

		start.onClick.AddListener(() => {
			GameManager.mainMenuManager.OpenDifficulty();
		});
		quit.onClick.AddListener(() => {
			GameManager.mainMenuManager.QuitApplication();
		});
	}

	public void FadeOut(float duration)
	{
		foreach (Text t in texts)
		{
			// Texts always fade over 3 s, whatever duration the black image uses.
			t.DOColor(new Color(1,1,1,0), 3);
		}
    blackFade.DOFade(1, duration);
	}
}
