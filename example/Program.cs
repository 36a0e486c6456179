// The start: the host's part for the first scene. It fills the MainMenu scene with the objects and
// inspector fields that MainMenuManager reads, runs a few frames and prints what the menu shows.
// Pass -steam to start the Steam stand-in too; set GAME_DATA_PATH to use another save folder.
using System;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// The data folder is set before the first scene loads, and the sceneLoaded handler is added
    /// before LoadScene so that it sees the MainMenu load.
    /// </summary>
    public static void Main(string[] args)
    {
        string dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
        if (!string.IsNullOrEmpty(dataPath)) Host.PersistentDataPath = dataPath;

        // The handler runs on every scene load, so the name check keeps these objects out of the
        // other scenes.
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "MainMenu") FillMainMenu(); };
        SceneManager.LoadScene(0);
        Host.Frames(3);

        MainMenuManager menu = GameManager.mainMenuManager;
        Console.WriteLine("Version: " + menu.versionLabel.GetComponent<Text>().text);
        Console.WriteLine("Volume: " + menu.musicSpeaker.volume + (GameManager.musicOff ? " (music off)" : string.Empty));
        Console.WriteLine("Resolution: " + Screen.currentResolution.width + "x" + Screen.currentResolution.height);
        Console.WriteLine("Data: " + GameManager.items.Count + " items, " + GameManager.mapNodes.Count + " nodes, " + GameManager.characters.Count + " characters");
        Console.WriteLine("Profile: " + System.IO.Path.Combine(Application.persistentDataPath, "profile.dat"));
        // This stays false unless SteamManagerStatic.Start has run and SteamAPI.Init reported
        // success.
        Console.WriteLine("Steam: " + (SteamManagerStatic.initialized ? "started" : "off"));
    }

    /// <summary>
    /// This runs inside the scene load, and Engine.Load wakes the scene's active objects only after
    /// this handler returns.
    /// </summary>
    private static void FillMainMenu()
    {
        GameObject managerObject = new GameObject("MainMenuManager");
        MainMenuManager menu = managerObject.AddComponent<MainMenuManager>();
        managerObject.AddComponent<AudioController>().music = true;
        menu.sfxSpeaker = new GameObject("SfxSpeaker").AddComponent<AudioSource>();
        menu.musicSpeaker = new GameObject("MusicSpeaker").AddComponent<AudioSource>();
        menu.mainButtons = new GameObject("MainButtons");
        menu.difficultyPanel = new GameObject("DifficultyPanel");
        // Engine.Load wakes only the objects that are active in the hierarchy, so the components
        // under these panels get no Awake until a panel is shown.
        menu.difficultyPanel.SetActive(false);
        menu.creditsPanel = new GameObject("CreditsPanel");
        menu.creditsScroll = new GameObject("CreditsScroll");
        menu.creditsScroll.AddComponent<CreditsScroll>();
        // Passing false keeps the local position that CreditsScroll.Awake records as its start,
        // and that Awake waits until the credits panel is activated.
        menu.creditsScroll.transform.SetParent(menu.creditsPanel.transform, false);
        menu.creditsPanel.SetActive(false);
        menu.versionLabel = new GameObject("VersionLabel");
        menu.versionLabel.AddComponent<Text>();
        menu.tooltipParent = new GameObject("TooltipParent");
        menu.tooltipPrefab = new GameObject("Tooltip");
        menu.tooltipPrefab.AddComponent<TooltipController>();
        menu.tooltipPrefab.AddComponent<CanvasGroup>();
        // A clone of the prefab gets both components, because Engine.Clone rebuilds each component
        // by its type and copies its public fields.
        Host.Asset(menu.tooltipPrefab);
    }
}
