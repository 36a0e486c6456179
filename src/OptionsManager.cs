/*
 * Runs the options screen. Start copies GameManager values and saved PlayerPrefs into the
 * controls, and each handler writes changes back to both stores. Closing applies the resolution,
 * reactivates MainGame or MainMenu depending on GameManager.inGame, then unloads the Options
 * scene. The resolution dropdown index maps to a fixed list of thirteen sizes, both in Start and
 * in ChangeResolution, so both tables must keep the same order. Tooltips use a delay: SetTooltip
 * creates the instance and starts a countdown, Update shows it when the countdown ends, and
 * HideTooltip destroys it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class OptionsManager : MonoBehaviour {

	/// <summary>
	/// Gioco in pausa in background
	/// </summary>
	public GameObject localCamera; // se il gioco è in corso sincronizzo la camera
	public GameObject iceBackground;

	/// <summary>
	/// Opzioni
	/// </summary>
	[Header("Opzioni")]
	public Slider sliderVolume;
	public Toggle toggleMusic;
	public Toggle toggleEffects;
	public Dropdown dropdRes;
	public Toggle toggleFullscreen;
	public Toggle vsyncToggle;
	public Dropdown dropdLanguages;
	public GameObject test, test2;

	/// <summary>
	/// Settaggio del tooltip
	/// </summary>
	[Header("Tooltip")]
	public GameObject tooltipPrefab;
	public GameObject tooltipParent;
	private bool timingShowTooltip;
	private float timerTooltip;
	private GameObject actualTooltip;

	void Awake(){
		// Registered in Awake, which runs before the Start methods of the scene's objects, so they
		// can reach this manager.
		GameManager.optionsManager = this;
	}

	// Use this for initialization
	void Start () {
		if (GameManager.inGame) localCamera.transform.position = Camera.main.transform.position;
			
		// The background is shown only while a game is in progress.
		iceBackground.SetActive(GameManager.inGame);

		//Popolo i dropdown
		List<string> list = new List<string>();
		// Added in this order, English gets index 0 and Italian index 1, which must match
		// GameManager.idLanguage since that value is assigned to the dropdown below.
		list.Add(GameManager.GetLocalizedString ("string_options_locEnglish"));
		list.Add(GameManager.GetLocalizedString ("string_options_locItalian"));
		dropdLanguages.AddOptions(list);

		// Aggiorno le opzioni
		sliderVolume.value = GameManager.volume;
		// These toggles show "on" when the matching off flag is false.
		toggleMusic.isOn = !GameManager.musicOff;
		toggleEffects.isOn = !GameManager.sfxOff;
		dropdLanguages.value = GameManager.idLanguage;

		// When no size has been saved, the current screen resolution is used.
		int width = PlayerPrefs.GetInt("width", Screen.currentResolution.width);
		int height = PlayerPrefs.GetInt("height", Screen.currentResolution.height);
		test.GetComponent<Text>().text = string.Format("Res: {0}x{1}", width, height);

		//1920x1080
		//1680x1050
		//1600x1200
		//1600x900
		//1536x864
		//1440x900
		//1366x768
		//1360x768
		//1280x1024
		//1280x800
		//1280x768
		//1280x720
		//1024x768
		if(width == 1920 && height == 1080){
			// A size not in this list, such as 2560x1440, leaves the dropdown on its existing
			// value.
			dropdRes.value = 0;
		} else if(width == 1680 && height == 1050){
			dropdRes.value = 1;
		} else if(width == 1600 && height == 1200){
			dropdRes.value = 2;
		} else if(width == 1600 && height == 900){
			dropdRes.value = 3;
		} else if(width == 1536 && height == 864){
			dropdRes.value = 4;
		} else if(width == 1440 && height == 900){
			dropdRes.value = 5;
		} else if(width == 1366 && height == 768){
			dropdRes.value = 6;
		} else if(width == 1360 && height == 768){
			dropdRes.value = 7;
		} else if(width == 1280 && height == 1024){
			dropdRes.value = 8;
		} else if(width == 1280 && height == 800){
			dropdRes.value = 9;
		} else if(width == 1280 && height == 768){
			dropdRes.value = 10;
		} else if(width == 1280 && height == 720){
			dropdRes.value = 11;
		} else if(width == 1024 && height == 768){
			dropdRes.value = 12;
		}

		// With nothing saved, fullscreen defaults to on and vsync to off.
		toggleFullscreen.isOn = PlayerPrefs.GetInt("fullscreen", 1) == 1;
		vsyncToggle.isOn = PlayerPrefs.GetInt("vsync", 0) == 1;
	}
	
	// Update is called once per frame
	void Update () {
		// The countdown subtracts frame time until it reaches zero, for example 0.5 s over about
		// 30 frames at 60 fps. After that, ShowTooltip runs every frame until HideTooltip clears
		// the flag.
		if (timingShowTooltip) {
			if (timerTooltip>0) {
				timerTooltip -= Time.deltaTime;
			} else {
				ShowTooltip ();
			}
		}

		// This overwrites the saved-resolution label set in Start, so from the first frame it
		// shows the live screen resolution.
		test.GetComponent<Text> ().text = string.Format ("Res: {0}x{1}", Screen.currentResolution.width, Screen.currentResolution.height);

		// premendo esc
		if (Input.GetKeyDown(KeyCode.Escape) && GameManager.actualScene == "Options") {
			// Escape closes the screen only when Options is the current scene.
			CloseScene ();
		}
	}

	public void ChangeLanguage(){
		// The flag is raised only when a different language is picked, and CloseScene clears it
		// again when returning to a game.
		if (dropdLanguages.value != GameManager.idLanguage) GameManager.changedLanguage = true;
		PlayerPrefs.SetInt("language", dropdLanguages.value);
		PlayerPrefs.Save();
		GameManager.SetLanguage(dropdLanguages.value);
	}

	public void CloseScene(){
		// Closing always applies the dropdown and toggle settings, even if they were not changed.
		ChangeResolution ();
		if (GameManager.inGame) {
			//Resetto la variabile
			GameManager.changedLanguage = false;
			GameManager.actualScene = "MainGame";
			// The return scene is made active before Options is unloaded asynchronously.
			SceneManager.SetActiveScene (SceneManager.GetSceneByName ("MainGame"));
		} else {
			// The main menu buttons are shown again when returning to the menu.
			GameManager.mainMenuManager.mainButtons.SetActive (true);
			GameManager.actualScene = "MainMenu";
			SceneManager.SetActiveScene (SceneManager.GetSceneByName ("MainMenu"));
		}
		SceneManager.UnloadSceneAsync ("Options");
	}

	/// <summary>
	/// Volume del main gioco
	/// </summary>
	public void AudioMainVolume(){
		GameManager.volume = sliderVolume.value;
		PlayerPrefs.SetFloat("volume", sliderVolume.value);
		PlayerPrefs.Save();
		//Controllo se sono in game o no
		if (!GameManager.inGame) {
			// The speaker whose volume changes depends on whether a game is running.
			GameManager.mainMenuManager.musicSpeaker.volume = GameManager.volume;
		} else {
			GameManager.mapManager.musicSpeaker.volume = GameManager.volume;
		}
		
	}

	/// <summary>
	/// Toggle musica Main Game
	/// </summary>
	public void ToggleMusic(){
		GameManager.musicOff = !toggleMusic.isOn;
		// The value is stored inverted: 1 means music is off.
		PlayerPrefs.SetInt("musicOff", toggleMusic.isOn ? 0 : 1);
		PlayerPrefs.Save();
		if (!GameManager.inGame) {
			GameManager.mainMenuManager.ToggleMenuMusic ();
		} else {
			GameManager.mapManager.ToggleAmbientMusic ();
		}
	}

	/// <summary>
	/// Effetti audio del main game
	/// </summary>
	public void ToggleEffects(){
		GameManager.sfxOff = !toggleEffects.isOn;
		PlayerPrefs.SetInt("sfxOff", toggleEffects.isOn ? 0 : 1);
		PlayerPrefs.Save();
	}

	public void ChangeResolution(){
		// These defaults apply when the dropdown index falls outside 0 to 12.
		int width = 1920, height = 1080;
		int vsync = vsyncToggle.isOn ? 1 : 0;
		switch (dropdRes.value) {
		case 0:
			width = 1920;
			height = 1080;
			break;
		case 1:
			width = 1680;
			height = 1050;
			break;
		case 2:
			width = 1600;
			height = 1200;
			break;
		case 3:
			width = 1600;
			height = 900;
			break;
		case 4:
			width = 1536;
			height = 864;
			break;
		case 5:
			width = 1440;
			height = 900;
			break;
		case 6:
			width = 1366;
			height = 768;
			break;
		case 7:
			width = 1360;
			height = 768;
			break;
		case 8:
			width = 1280;
			height = 1024;
			break;
		case 9:
			width = 1280;
			height = 800;
			break;
		case 10:
			width = 1280;
			height = 768;
			break;
		case 11:
			width = 1280;
			height = 720;
			break;
		case 12:
			width = 1024;
			height = 768;
			break;
		}
		Screen.SetResolution (width, height, toggleFullscreen.isOn);
		// A vSyncCount of 1 waits for every vertical blank, and 0 turns vsync off.
		QualitySettings.vSyncCount = vsync;
		test2.GetComponent<Text> ().text = string.Format ("New Res: {0}x{1}", width, height);

		// These keys are the ones Start reads back the next time the screen opens.
		PlayerPrefs.SetInt ("width", width);
		PlayerPrefs.SetInt ("height", height);
		PlayerPrefs.SetInt ("fullscreen", toggleFullscreen.isOn ? 1 : 0);
		PlayerPrefs.SetInt ("vsync", vsync);
		PlayerPrefs.Save ();
	}

	/// <summary>
	/// Tooltips for MainMenu
	/// </summary>
	public void SetTooltip(string tooltipId){
		GameObject newTooltip = Instantiate (tooltipPrefab, tooltipParent.transform);
		newTooltip.SetActive (true);
		newTooltip.transform.localScale = new Vector3 (1, 1, 1);
		newTooltip.GetComponent<TooltipController>().tooltipCanvas = tooltipParent;
		// The delay returned by CreateTooltip becomes the countdown that Update runs down.
		float timerShow = newTooltip.GetComponent<TooltipController> ().CreateTooltip (tooltipId);
		newTooltip.GetComponent<TooltipController> ().Update ();

		actualTooltip = newTooltip;
		timerTooltip = timerShow;
		timingShowTooltip = true;
	}
	public void ShowTooltip(){
		if(actualTooltip != null) {
			actualTooltip.GetComponent<TooltipController>().Update();
			// Setting alpha to 1 makes the tooltip fully visible once the delay has passed.
			actualTooltip.GetComponent<CanvasGroup>().alpha = 1;
		}
	}
	public void HideTooltip(){
		if(actualTooltip != null) {
			// Clearing the flag stops Update from calling ShowTooltip, and the null check makes
			// repeated hides do nothing.
			timingShowTooltip = false;
			Destroy(actualTooltip);
			actualTooltip = null;
		}
	}
}
