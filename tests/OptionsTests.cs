/*
 * Drives the options scene, the credits panel and the splash fade through the test host, and
 * checks what each control changes in the running game, in the stored settings read at the next
 * start, and in which scene is active afterwards. FillOptions is handed to OnScene so the Options
 * scene gets its controls when it loads. Each test then opens the scene from the menu, sets
 * control values directly and calls the matching handler. ResetHost followed by StartMenu makes a
 * new start, which must read back what the earlier steps stored.
 */
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class OptionsTests : GameTest
{
    /// <summary>
    /// Builds every object an OptionsManager field points at, plus a Title text whose
    /// LocalizationController holds a fixed id; that text is expected to read "Italian" in English
    /// and "Italiano" after the language switch.
    /// </summary>
    private static void FillOptions()
    {
        OptionsManager om = Make("OptionsManager").AddComponent<OptionsManager>();
        om.localCamera = Make("OptionsCamera");
        om.iceBackground = Make("Ice");
        om.sliderVolume = Make("Volume").AddComponent<Slider>();
        om.toggleMusic = Make("Music").AddComponent<Toggle>();
        om.toggleEffects = Make("Effects").AddComponent<Toggle>();
        om.dropdRes = Make("Resolution").AddComponent<Dropdown>();
        om.toggleFullscreen = Make("Fullscreen").AddComponent<Toggle>();
        om.vsyncToggle = Make("Vsync").AddComponent<Toggle>();
        om.dropdLanguages = Make("Languages").AddComponent<Dropdown>();
        om.test = MakeText("Res");
        om.test2 = MakeText("NewRes");
        om.tooltipPrefab = TooltipPrefab();
        om.tooltipParent = Make("TooltipParent");
        GameObject title = MakeText("Title");
        title.AddComponent<LocalizationController>().locId = "string_options_locItalian";
    }

    [Fact]
    public void OptionsShowStoreAndApplyTheSettings()
    {
        // The stored 1600x900 resolution is what the resolution dropdown is expected to show as
        // entry 3 once the options open.
        PlayerPrefs.SetInt("width", 1600);
        PlayerPrefs.SetInt("height", 900);
        StartMenu();
        MainMenuManager menu = GameManager.mainMenuManager;
        // Music is playing before the options open, so turning the music toggle off can be seen to
        // stop it.
        menu.musicSpeaker.Play();
        OnScene("Options", FillOptions);
        menu.OpenOptions();
        Host.Frame();
        Assert.Equal("Options", SceneManager.GetActiveScene().name);
        OptionsManager om = GameManager.optionsManager;
        // Opening the options hides the main buttons, and the ice background stays off because no
        // game is running; the in-game case at the end shows it on.
        Assert.False(menu.mainButtons.activeSelf);
        Assert.Equal(1f, om.sliderVolume.value);
        Assert.True(om.toggleMusic.isOn);
        Assert.Equal(3, om.dropdRes.value);
        Assert.False(om.iceBackground.activeSelf);
        Text title = GameObject.Find("Title").GetComponent<Text>();
        Assert.Equal("Italian", title.text);

        // The tooltip fades in, so it is checked fully shown only after 40 frames.
        om.SetTooltip("tooltip_options_language");
        Host.Frames(40);
        Assert.Equal(1f, om.tooltipParent.GetComponentInChildren<CanvasGroup>().alpha);
        om.HideTooltip();

        // The handlers read the controls' current values, so each value is set before its handler
        // runs.
        om.sliderVolume.value = 0.3f;
        om.AudioMainVolume();
        Assert.Equal(0.3f, menu.musicSpeaker.volume);
        om.toggleMusic.isOn = false;
        om.ToggleMusic();
        Assert.False(menu.musicSpeaker.isPlaying);
        om.toggleEffects.isOn = false;
        om.ToggleEffects();
        Assert.True(GameManager.sfxOff);

        // Entry 1 of the language dropdown is Italian; the change flags changedLanguage, and the
        // title text is only updated on the next frame.
        om.dropdLanguages.value = 1;
        om.ChangeLanguage();
        Assert.True(GameManager.changedLanguage);
        Host.Frame();
        Assert.Equal("Italiano", title.text);
        Assert.Equal("IT Item food", GameManager.GetLocalizedString("string_item_food"));

        // No handler is called for resolution, vsync or fullscreen: Escape closes the options and
        // applies them, so entry 11 gives 1280x720 and the vsync toggle gives a count of 1.
        om.dropdRes.value = 11;
        om.vsyncToggle.isOn = true;
        om.toggleFullscreen.isOn = false;
        Host.Press(KeyCode.Escape);
        Host.Frame();
        Assert.Equal(1280, Screen.currentResolution.width);
        Assert.Equal(720, Screen.currentResolution.height);
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("Options", Host.LoadedScenes);
        Assert.True(menu.mainButtons.activeSelf);

        // The next start reads them back.
        ResetHost();
        // The in-memory values are set to something else first, so the asserts after StartMenu can
        // only pass if the stored values were loaded.
        GameManager.volume = 1f;
        GameManager.musicOff = false;
        GameManager.SetLanguage(0);
        Screen.SetResolution(800, 600, true);
        StartMenu();
        Assert.Equal(0.3f, GameManager.mainMenuManager.musicSpeaker.volume);
        Assert.True(GameManager.musicOff);
        Assert.True(GameManager.sfxOff);
        Assert.Equal(1, GameManager.idLanguage);
        Assert.Equal(1280, Screen.currentResolution.width);

        // In game, closing returns to the map.
        SceneManager.LoadScene("MainGame", LoadSceneMode.Additive);
        // With inGame set, the options show the ice background and CloseScene returns to MainGame
        // instead of the menu.
        GameManager.inGame = true;
        GameManager.actualScene = "Options";
        OnScene("Options", FillOptions);
        SceneManager.LoadScene("Options", LoadSceneMode.Additive);
        Host.Frame();
        Assert.True(GameManager.optionsManager.iceBackground.activeSelf);
        GameManager.optionsManager.CloseScene();
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Assert.Equal("MainGame", GameManager.actualScene);
    }

    /// <summary>
    /// Each row pairs a dropdown index with the resolution it selects: 4 gives 1536x864 and 13
    /// gives 1920x1080. The width is read from PlayerPrefs and the height from the screen, so both
    /// storing and applying are covered.
    /// </summary>
    [Theory]
    [InlineData(4, 1536, 864)]
    [InlineData(13, 1920, 1080)]
    public void ResolutionTable(int index, int width, int height)
    {
        StartMenu();
        OnScene("Options", FillOptions);
        GameManager.mainMenuManager.OpenOptions();
        Host.Frame();
        GameManager.optionsManager.dropdRes.value = index;
        GameManager.optionsManager.ChangeResolution();
        Assert.Equal(width, PlayerPrefs.GetInt("width", 0));
        Assert.Equal(height, Screen.currentResolution.height);
        Host.Frame();
        // The dropdown keeps the chosen index after a frame; this is checked only for indexes
        // below 13.
        if (index < 13) Assert.Equal(index, GameManager.optionsManager.dropdRes.value);
    }

    [Fact]
    public void CreditsLinksAndQuit()
    {
        StartMenu();
        MainMenuManager menu = GameManager.mainMenuManager;
        menu.OpenCredits();
        Assert.True(menu.creditsPanel.activeSelf);
        // The credits scroll upward over frames; closing with Escape and reopening puts the scroll
        // back at this starting height.
        float y = menu.creditsScroll.transform.localPosition.y;
        Host.Frames(10);
        Assert.True(menu.creditsScroll.transform.localPosition.y > y);
        Host.Press(KeyCode.Escape);
        Host.Frame();
        Assert.False(menu.creditsPanel.activeSelf);
        Assert.True(menu.mainButtons.activeSelf);
        menu.OpenCredits();
        Assert.Equal(y, menu.creditsScroll.transform.localPosition.y);

        // Each link call opens one URL in call order, so the first and second entries are matched
        // against the two link targets.
        menu.OpenFacebook();
        menu.OpenTwitter();
        Assert.Equal(2, Host.OpenedUrls.Count);
        Assert.Contains("facebook", Host.OpenedUrls[0]);
        Assert.Contains("twitter", Host.OpenedUrls[1]);

        // With Steam use on and the Steam manager started, quitting must both request a quit and
        // shut the Steam API down; the flag is cleared again afterwards.
        GameManager.useSteam = true;
        SteamManagerStatic.Start();
        menu.QuitApplication();
        Assert.True(Host.QuitRequested);
        Assert.False(SteamManagerStatic.initialized);
        Assert.False(Steamworks.SteamAPI.IsRunning);
        GameManager.useSteam = false;

        // Reaching the menu after the ending opens the credits once.
        ResetHost();
        // Setting theEnd before the start makes the menu open the credits and clear theEnd, so the
        // credits open only on that first arrival.
        GameManager.theEnd = true;
        StartMenu();
        Assert.True(GameManager.mainMenuManager.openedCredits);
        Assert.False(GameManager.theEnd);
    }

    [Fact]
    public void SplashFadesOutOnClickThenLetsInputThrough()
    {
        // The MainMenu scene gets only a splash with a fade time of 1 and a FadingStart object.
        OnScene("MainMenu", () =>
        {
            GameObject splash = Make("Splash");
            splash.AddComponent<CanvasGroup>();
            splash.AddComponent<SplashScreenFade>().fadetime = 1;
            Make("Animator").AddComponent<FadingStart>();
        });
        SceneManager.LoadScene("MainMenu");
        Host.Frame();
        SplashScreenFade fade = Object.FindObjectOfType<SplashScreenFade>();
        CanvasGroup group = fade.GetComponent<CanvasGroup>();
        FadingStart fading = Object.FindObjectOfType<FadingStart>();
        Host.Frames(5);
        // Without input, the splash stays fully opaque.
        Assert.Equal(1f, group.alpha);

        // A click starts the fade. After 31 frames it is about halfway and still blocks raycasts;
        // once it reaches zero it is neither interactable nor blocking.
        Host.Click(0);
        Host.Frames(31);
        Assert.InRange(group.alpha, 0.4f, 0.6f);
        Assert.True(group.blocksRaycasts);
        Host.Frames(40);
        Assert.Equal(0f, group.alpha);
        Assert.False(group.interactable);
        Assert.False(group.blocksRaycasts);

        // StartFade is private, so it is called by reflection; it sets startfade on the splash
        // back to true.
        fade.startfade = false;
        typeof(FadingStart).GetMethod("StartFade", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(fading, null);
        Assert.True(fade.startfade);
    }
}
