/*
 * Runs the main menu and the screens opened from it. Awake turns on Steam support when the
 * "-steam" argument is present and restores the saved audio and video settings. It calls
 * GameManager.StartGame(false) before setting the speakers' volume. The buttons load Options,
 * LoadSave and CharacterCreation additively and set GameManager.actualScene, so each scene's
 * Escape handler acts only while that scene is current. The difficulty and credits panels live in
 * this scene and are tracked by the open flags. Tooltips are created by SetTooltip, counted down
 * in Update, shown by ShowTooltip and destroyed by HideTooltip.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Permette di gestire la scena del menù principale e le sue scene extra
/// </summary>
public class MainMenuManager : MonoBehaviour
{
    [Header("Audio")]
    //Speaker sul quale generare i suoni
    public AudioSource sfxSpeaker;
    public AudioSource musicSpeaker;

    [Header("Pannelli")]
    public GameObject mainButtons;
    public GameObject difficultyPanel;
    public GameObject creditsPanel;
    public GameObject versionLabel;
    /// <summary>
    /// These flags decide what Escape closes in Update.
    /// </summary>
    public bool openedDifficulty;
    public bool openedCredits;

    [Header("Selezione difficoltà")]
    public GameObject okButton;
    /// <summary>
    /// Holds the last clicked difficulty button, whose name also yields the difficulty string.
    /// </summary>
    private GameObject selectedDifficultyButton;

    [Header("Cose per caricamento")]
    public bool loadingScene;
    public string scene;
    public CanvasGroup loadingScreen;

    [Header("Credits")]
    public GameObject creditsScroll;

    [Header("Tooltip")]
    public GameObject tooltipPrefab;
    public GameObject tooltipParent;
    private bool timingShowTooltip;
    private float timerTooltip;
    private GameObject actualTooltip;

    void Awake()
    {
        GameManager.mainMenuManager = this;
        string[] arguments = Environment.GetCommandLineArgs();
        // The argument must match exactly; for example "-Steam" does not enable it.
        GameManager.useSteam = Array.Exists<string>(arguments, elem => elem == "-steam");
        if(GameManager.useSteam)
        {
            // Awake runs every time the menu scene loads, so the initialized check keeps the Steam
            // wrappers from being started twice.
            if(!SteamManagerStatic.initialized)
            {
                SteamManagerStatic.Start();
                SteamStatsAndAchievementsStatic.Start();
            }
            Steamworks.SteamUserStats.RequestCurrentStats();
        }

        //Recupera i settaggi del videogioco (è la prima scena da essere caricata)
        GameManager.volume = PlayerPrefs.GetFloat("volume", 1);
        GameManager.musicOff = PlayerPrefs.GetInt("musicOff", 0) == 1;
        GameManager.sfxOff = PlayerPrefs.GetInt("sfxOff", 0) == 1;

        // With no saved value, the current monitor resolution is used. Fullscreen defaults to on
        // and vSyncCount to 0, and the refresh rate is always passed as 60.
        int tempWidth = PlayerPrefs.GetInt("width", Screen.currentResolution.width);
        int tempHeight = PlayerPrefs.GetInt("height", Screen.currentResolution.height);
        bool tempFullScreen = PlayerPrefs.GetInt("fullscreen", 1) == 1;
        int tempVsync = PlayerPrefs.GetInt("vsync", 0);

        Screen.SetResolution(tempWidth, tempHeight, tempFullScreen, 60);
        QualitySettings.vSyncCount = tempVsync;

        //Va prima del controllo del salvataggio per essere sicuri di avere il volume
        GameManager.StartGame(false);

        sfxSpeaker.volume = GameManager.volume;
        musicSpeaker.volume = GameManager.volume;

        //Mette la versione del gioco nell'apposita label
        versionLabel.GetComponent<Text>().text = GameManager.version;
    }

    // Use this for initialization
    void Start()
    {
        // The menu can be reached from a running or lost game, so the session flags are reset on
        // every start.
        GameManager.inGame = false;
        GameManager.gameOver = false;
        GameManager.actualScene = "MainMenu";

        // At the end of the game the credits open once, and clearing theEnd stops them reopening
        // on a later visit.
        if(GameManager.theEnd)
        {
            GameManager.theEnd = false;
            OpenCredits();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Once the timer reaches zero, ShowTooltip runs every frame until HideTooltip clears
        // timingShowTooltip.
        if(timingShowTooltip)
        {
            //Il tooltip fa parte della camera overlay, quindi esiste sempre e può non esistere l'actualTooltip
            if(timerTooltip > 0f)
            {
                timerTooltip -= Time.deltaTime;
            }
            else
            {
                ShowTooltip();
            }
        }

        //Per tornare alla scena principale
        if(Input.GetKeyDown(KeyCode.Escape) && GameManager.actualScene == "MainMenu")
        {
            // If both panels were marked open, only the difficulty panel closes on this press.
            if(openedDifficulty)
            {
                CloseDifficulty();
            }
            else if(openedCredits)
            {
                CloseCredits();
            }
        }
    }

    void OnApplicationQuit()
    {
        if(GameManager.useSteam)
        {
            // Shutdown is done here as well as in QuitApplication, so quitting either way closes
            // Steam.
            SteamManagerStatic.ShutDown();
        }
    }

    public void QuitApplication()
    {
        if(GameManager.useSteam)
        {
            SteamManagerStatic.ShutDown();
        }
        Application.Quit();
    }

    public void OpenCharacterCreationScene()
    {
        difficultyPanel.SetActive(false);
        HideTooltip();

        //Settiamo a false perchè appena faccio un nuovo personaggio non ho cambiato lingua
        GameManager.changedLanguage = false;

        // For example, a button named "MercenaryImageButton" gives "Mercenary". Any name other
        // than Survivor or Mercenary falls to the Exp tables. A difficulty button must already be
        // selected.
        GameManager.difficulty = selectedDifficultyButton.name.Replace("ImageButton", String.Empty);
        switch(GameManager.difficulty)
        {
            case "Survivor":
                GameManager.lootPackages = GameManager.lootPackagesSur;
                GameManager.enemies = GameManager.enemiesSur;
                break;
            case "Mercenary":
                GameManager.lootPackages = GameManager.lootPackagesMer;
                GameManager.enemies = GameManager.enemiesMer;
                break;
            default:
                GameManager.lootPackages = GameManager.lootPackagesExp;
                GameManager.enemies = GameManager.enemiesExp;
                break;
        }
        GameManager.newCharacterCreation = true;
        GameManager.actualScene = "CharacterCreation";

        // Loading additively keeps the menu scene loaded underneath, and
        // LoadSaveManager.CloseScene relies on that to return to it.
        SceneManager.LoadScene("CharacterCreation", LoadSceneMode.Additive);
        GameManager.SetActiveSceneOnLoad("CharacterCreation");
    }

    //Permette di settare la difficoltà desiderata
    public void SelectNewDifficulty(GameObject newSelectedDifficulty)
    {
        // Passing null only removes the outline and leaves the previous button stored. Selecting a
        // real button starts character creation straight away.
        if(selectedDifficultyButton != null)
        {
            selectedDifficultyButton.GetComponent<Outline>().enabled = false;
        }

        if(newSelectedDifficulty != null)
        {
            selectedDifficultyButton = newSelectedDifficulty;
            selectedDifficultyButton.GetComponent<Outline>().enabled = true;
            OpenCharacterCreationScene();
        }
    }

    public void OpenOptions()
    {
        //Settiamo a false perchè appena caricate le opzioni non ho cambiato lingua
        GameManager.changedLanguage = false;
        GameManager.saving = false;

        // LoadSaveManager.CloseScene re-enables these buttons when it returns to the menu outside
        // a game.
        GameManager.mainMenuManager.mainButtons.SetActive(false);

        GameManager.actualScene = "Options";
        SceneManager.LoadScene("Options", LoadSceneMode.Additive);
        GameManager.SetActiveSceneOnLoad("Options");
    }
    
    public void ToggleMenuMusic()
    {
        // When musicOff is true the music stops; otherwise the AudioController's Start routine is
        // run again to restart it.
        if(GameManager.musicOff)
        {
            musicSpeaker.Stop();
        }
        else
        {
            GetComponent<AudioController>().Start();
        }        
    }

    //Può riprodurre anche un suono
    public void PlayClip(AudioClip clip, float volume, bool music)
    {
        // A music clip falls back to the sfx speaker when there is no music speaker, and nothing
        // plays if both are missing.
        if(music && musicSpeaker != null)
        {
            musicSpeaker.PlayOneShot(clip, volume);
        }
        else if(sfxSpeaker != null)
        {
            sfxSpeaker.PlayOneShot(clip, volume);
        }
    }

    public void OpenLoadPanel()
    {
        //Settiamo a false perchè appena caricato il load game non ho cambiato lingua
        GameManager.changedLanguage = false;
        GameManager.saving = false;

        GameManager.actualScene = "LoadSave";
        GameManager.mainMenuManager.mainButtons.SetActive(false);
        SceneManager.LoadScene("LoadSave", LoadSceneMode.Additive);
        GameManager.SetActiveSceneOnLoad("LoadSave");
    }

    public void OpenDifficulty()
    {
        openedDifficulty = true;
        mainButtons.SetActive(false);
        difficultyPanel.SetActive(true);
    }

    public void CloseDifficulty()
    {
        SelectNewDifficulty(null);
        openedDifficulty = false;
        mainButtons.SetActive(true);
        difficultyPanel.SetActive(false);
    }

    public void OpenCredits()
    {
        openedCredits = true;
        mainButtons.SetActive(false);
        creditsPanel.SetActive(true);
        // The scroll animation restarts on each opening.
        creditsScroll.GetComponent<CreditsScroll>().StartAnimation();
    }

    public void CloseCredits()
    {
        openedCredits = false;
        mainButtons.SetActive(true);
        creditsPanel.SetActive(false);
    }

    public void OpenFacebook()
    {
        Application.OpenURL("https://www.facebook.com/pg/SampleStudioGames/");
    }

    public void OpenTwitter()
    {
        Application.OpenURL("https://twitter.com/Sample_Studio/");
    }

    public void SetTooltip(string tooltipId)
    {
        // The tooltip is parented to the overlay canvas with its scale reset to 1. CreateTooltip
        // returns the delay before it is shown, and one Update call positions it immediately.
        GameObject localTooltip = Instantiate(tooltipPrefab, tooltipParent.transform);
        localTooltip.SetActive(true);
        localTooltip.transform.localScale = new Vector3(1f, 1f, 1f);
        localTooltip.GetComponent<TooltipController>().tooltipCanvas = tooltipParent;

        float showTime = localTooltip.GetComponent<TooltipController>().CreateTooltip(tooltipId);
        //Permette di impostare la posizione del tooltip
        localTooltip.GetComponent<TooltipController>().Update();

        actualTooltip = localTooltip;
        timerTooltip = showTime;
        timingShowTooltip = true;
    }

    public void ShowTooltip()
    {
        //Se il tempo è finito mostro il tooltip
        if(actualTooltip != null)
        {
            //Faccio partire la posizione del tooltip qui perchè non mi assicuro che il TooltipController riceva prima di questo la posizione
            actualTooltip.GetComponent<TooltipController>().Update();
            actualTooltip.SetActive(true);
            actualTooltip.GetComponent<CanvasGroup>().alpha = 1f;
        }
    }

    /// <summary>
    /// The countdown stops only when a tooltip exists; with none, timingShowTooltip is left
    /// unchanged.
    /// </summary>
    public void HideTooltip()
    {
        if(actualTooltip != null)
        {
            timingShowTooltip = false;
            Destroy(actualTooltip);
            actualTooltip = null;
        }
    }
}
