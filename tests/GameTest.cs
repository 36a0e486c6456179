using System;
using System.IO;
using PixelCrushers.DialogueSystem;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays the host for a test: a fresh engine, a fresh save folder, and the scenes that the test's
/// job opens filled through SceneManager.sceneLoaded.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Host.Reset();
        DialogueManager.ResetDatabase();
        Directory.CreateDirectory(dataPath);
        Host.PersistentDataPath = dataPath;
        GameManager.inGame = false;
        GameManager.theEnd = false;
        GameManager.actualScene = null;
        SteamManagerStatic.ShutDown();
        OnScene("MessageBox", FillMessageBox);
    }

    public void Dispose()
    {
        Host.Reset();
        Directory.Delete(dataPath, true);
    }

    /// <summary>Runs the handler each time the named scene loads, with the scene being filled.</summary>
    protected static void OnScene(string name, System.Action fill)
    {
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == name) fill(); };
    }

    protected static GameObject Make(string name, GameObject parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        if (!active) go.SetActive(false);
        return go;
    }

    protected static GameObject MakeText(string name, GameObject parent = null)
    {
        GameObject go = Make(name, parent);
        go.AddComponent<Text>();
        return go;
    }

    protected static GameObject TooltipPrefab()
    {
        GameObject prefab = Make("Tooltip");
        prefab.AddComponent<CanvasGroup>().alpha = 0f;
        TooltipController tc = prefab.AddComponent<TooltipController>();
        tc.firstRowContainer = Make("FirstRow", prefab);
        tc.tooltipTitle = MakeText("Title", tc.firstRowContainer);
        tc.tooltipText = MakeText("Text", prefab);
        tc.actionsContainer = Make("Actions", prefab);
        tc.actionPrefab = Host.Asset(Make("ActionIcon"));
        tc.actionPrefab.AddComponent<RawImage>();
        tc.itemPrefab = Host.Asset(Make("ItemIcon"));
        tc.itemPrefab.AddComponent<RawImage>();
        return Host.Asset(prefab);
    }

    /// <summary>The MainMenu scene: MainMenuManager with its speakers, panels, labels and tooltip.</summary>
    protected static void FillMainMenu()
    {
        GameObject camera = Make("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        GameObject managerObject = Make("MainMenuManager");
        MainMenuManager menu = managerObject.AddComponent<MainMenuManager>();
        managerObject.AddComponent<AudioController>().music = true;
        menu.sfxSpeaker = Make("SfxSpeaker").AddComponent<AudioSource>();
        menu.musicSpeaker = Make("MusicSpeaker").AddComponent<AudioSource>();
        menu.mainButtons = Make("MainButtons");
        menu.difficultyPanel = Make("DifficultyPanel", null, false);
        menu.creditsPanel = Make("CreditsPanel");
        menu.creditsScroll = Make("CreditsScroll", menu.creditsPanel);
        menu.creditsScroll.AddComponent<CreditsScroll>();
        menu.creditsPanel.SetActive(false);
        menu.versionLabel = MakeText("VersionLabel");
        menu.tooltipParent = Make("TooltipParent");
        menu.tooltipPrefab = TooltipPrefab();
    }

    /// <summary>The MessageBox scene: MessageBoxManager with its camera and text.</summary>
    protected static void FillMessageBox()
    {
        MessageBoxManager box = Make("MessageBoxManager").AddComponent<MessageBoxManager>();
        box.localCamera = Make("MessageBoxCamera");
        box.txtObj = MakeText("MessageText");
    }

    protected static void StartMenu()
    {
        OnScene("MainMenu", FillMainMenu);
        SceneManager.LoadScene("MainMenu");
        Host.Frame();
    }
}
