/*
 * Covers small scene behaviours: a second style of main menu, a truck selection screen with cash
 * and unlocks, and frame-driven visual scripts such as camera pan, fog, rotation, shake, particle
 * and pop-up cleanup, layout spacing, music switching, a walker and sky colour. Objects are built
 * by hand and checked after a counted number of frames, so each assert depends on how far those
 * frames advance time.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class VisualTests : GameTest
{
    /// <summary>
    /// Registers fill for the scene, loads the scene additively and steps one frame, then returns
    /// what fill built; the result stays default if fill never ran.
    /// </summary>
    private static T In<T>(string scene, System.Func<T> fill)
    {
        T made = default(T);
        OnScene(scene, () => made = fill());
        SceneManager.LoadScene(scene, LoadSceneMode.Additive);
        Host.Frame();
        return made;
    }

    /// <summary>
    /// Button reacts only to a left-button pointer click, so the event sets that button to run the
    /// onClick listeners.
    /// </summary>
    private static void Click(Button button)
    {
        button.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
    }

    [Fact]
    public void OtherVersionsMainMenuStartsANewGameQuitsAndFades()
    {
        StartMenu();
        // StartMenu runs first, so GameManager.mainMenuManager exists when the start button opens
        // the difficulty choice.
        MainMenu menu = In("Title", () =>
        {
            MainMenu m = Make("Title").AddComponent<MainMenu>();
            m.start = Make("Start").AddComponent<Button>();
            m.quit = Make("Quit").AddComponent<Button>();
            m.blackFade = Make("Black").AddComponent<Image>();
            m.blackFade.color = new Color(0f, 0f, 0f, 0f);
            m.texts = new[] { MakeText("Line").GetComponent<Text>() };
            return m;
        });
        Click(menu.start);
        Assert.True(GameManager.mainMenuManager.openedDifficulty);
        Click(menu.quit);
        Assert.True(Host.QuitRequested);
        // The black image takes the given time; the texts always take 3 s.
        menu.FadeOut(1f);
        Host.Frames(65);
        Assert.Equal(1f, menu.blackFade.color.a);
        // After 65 frames the black image is opaque, while the text is still above half.
        Assert.True(menu.texts[0].color.a > 0.5f);
        Host.Frames(120);
        Assert.Equal(0f, menu.texts[0].color.a);
    }

    [Fact]
    public void TruckSelectionBrowsesBuysAndSelects()
    {
        // The build list is replaced so that index 1 is Trucks, the scene LoadScene(1) opens;
        // Garage and Race are where Escape and Select lead.
        Host.BuildScenes.Clear();
        Host.BuildScenes.AddRange(new[] { "Garage", "Trucks", "Race" });
        // 120 cash is enough for truck 2 at 100 but not for truck 3 at 500.
        PlayerPrefs.SetInt("Cash", 120);
        truckSelection ts = null;
        OnScene("Trucks", () =>
        {
            SoundManager sound = Make("Sound").AddComponent<SoundManager>();
            sound.speaker = sound.gameObject.AddComponent<AudioSource>();
            sound.sounds = new[] { new AudioClip(), new AudioClip() };
            ts = Make("Selection").AddComponent<truckSelection>();
            ts.trucks = new[] { Make("Truck1"), Make("Truck2"), Make("Truck3") };
            ts.speedBar = Make("Speed").AddComponent<Image>();
            ts.brakeBar = Make("Brake").AddComponent<Image>();
            ts.AccelerationBar = Make("Acceleration").AddComponent<Image>();
            ts.stabilityBar = Make("Stability").AddComponent<Image>();
            ts.speed = new[] { 0.3f, 0.6f, 0.9f };
            ts.brake = ts.acceleration = ts.stability = new[] { 0.5f, 0.5f, 0.5f };
            ts.Loading = Make("Loading");
            ts.CashText = MakeText("Cash").GetComponent<Text>();
            ts.BuyDialogue = Make("BuyDialogue");
            ts.BuyButton = Make("Buy");
            ts.PlayButton = Make("Play");
            ts.CostText = MakeText("Cost").GetComponent<Text>();
            // lockStatus starts all false; after the failed buy of truck 3 its entry reads true,
            // and after buying truck 2 its entry reads false.
            ts.cost = new[] { 0, 100, 500 };
            ts.lockStatus = new bool[3];
            ts.IsPlayerSelection = true;
        });
        SceneManager.LoadScene(1);
        Host.Frames(2);
        Assert.Equal("120$", ts.CashText.text);
        Assert.True(ts.trucks[0].activeSelf);
        Assert.True(ts.PlayButton.activeSelf);

        // Left from the first truck wraps round to index 2, whose speed bar fills to 0.9 and whose
        // buy dialogue shows 500$.
        ts.LeftButtonClicked();
        Assert.Equal(2, ts.selectedTruck);
        Assert.Equal(0.9f, ts.speedBar.fillAmount);
        Assert.True(ts.BuyDialogue.activeSelf);
        Assert.Equal("500$", ts.CostText.text);
        // 120 is less than 500, so this buy leaves the cash unchanged.
        ts.BuyButtonClicked();
        Assert.Equal(120, PlayerPrefs.GetInt("Cash", 0));
        Assert.True(ts.lockStatus[2]);
        // Two steps right from index 2 wrap through 0 to 1.
        ts.RightButtonClicked();
        ts.RightButtonClicked();
        Assert.Equal(1, ts.selectedTruck);
        Assert.Equal("100$", ts.CostText.text);
        // 120 - 100 leaves 20$; the buy also closes the dialogue and stores Player2 as 1.
        ts.BuyButtonClicked();
        Assert.Equal("20$", ts.CashText.text);
        Assert.False(ts.lockStatus[1]);
        Assert.False(ts.BuyDialogue.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("Player2", 0));

        // Selecting index 1 sets currentPlayer to 2, counting from one, and Race opens on the next
        // frame.
        ts.SelectButtonClicked();
        Assert.Equal(2, GameConstant.currentPlayer);
        Host.Frame();
        Assert.Equal("Race", SceneManager.GetActiveScene().name);
        SceneManager.LoadScene("Trucks");
        Host.Frames(2);
        // Escape on the Trucks screen goes back to Garage.
        Host.Press(KeyCode.Escape);
        Host.Frames(2);
        Assert.Equal("Garage", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void VisualBehavioursRunOnTheirFrames()
    {
        NewGame();
        // Camera pan with the right mouse button, within the borders, not during the tutorial.
        Transform cam = Camera.main.transform;
        // The pan starts from the screen centre with the right button held; dragging left moves
        // the camera toward positive x, and x never passes 10.
        Host.MouseAt(new Vector3(960f, 540f, 0f));
        Host.Click(1);
        Host.Frame();
        Host.HoldMouse(1, true);
        Host.MouseAt(new Vector3(0f, 540f, 0f));
        Host.Frame();
        Assert.Equal(Mathf.Min(cam.position.x, 10f), cam.position.x);
        Assert.True(cam.position.x > 4.9f);
        // A drag far past the edge clamps x at exactly 10.
        Host.MouseAt(new Vector3(-100000f, 540f, 0f));
        Host.Frame();
        Assert.Equal(10f, cam.position.x);
        // While the tutorial is active, dragging to the other side leaves the camera where it is.
        GameManager.isTutorialActive = true;
        Host.MouseAt(new Vector3(1920f, 540f, 0f));
        Host.Frame();
        Assert.Equal(10f, cam.position.x);
        Host.HoldMouse(1, false);
        GameManager.isTutorialActive = false;

        // Fog clouds spawn on the repeating invoke, drift and go past the edges.
        FogManager fog = Make("Fog").AddComponent<FogManager>();
        fog.rightCloudSpawn = Make("Right");
        fog.rightCloudSpawn.transform.position = new Vector3(29f, 0f, 0f);
        fog.leftCloudSpawn = Make("Left");
        fog.leftCloudSpawn.transform.position = new Vector3(-29f, 0f, 0f);
        // Spawn points sit at x = -29 and 29, and clouds are fast. After 130 frames at least one
        // cloud is a child of the fog, and 60 frames later at most two remain.
        fog.spawnRate = 1f;
        GameObject cloud = Make("Cloud");
        cloud.AddComponent<FogMover>().fogSpeed = 60f;
        fog.cloudPrefab = Host.Asset(cloud);
        Host.Frames(130);
        Assert.NotEmpty(fog.gameObject.GetComponentsInChildren<FogMover>());
        Host.Frames(60);
        Assert.True(fog.transform.childCount <= 2);

        // windrotator turns its object about z; 60 frames bring it to 4 degrees, within two
        // decimals.
        windrotator wind = Make("Wind").AddComponent<windrotator>();
        Host.Frames(60);
        Assert.Equal(4f, wind.transform.rotation.eulerAngles.z, 2);

        CamShake shake = Make("Shaker").AddComponent<CamShake>();
        // The shake moves the object off the origin at once and puts it back at zero once the half
        // second is over.
        shake.shakeDuration = 0.5f;
        Host.Frame();
        Assert.NotEqual(new Vector3(0f, 0f, 0f), shake.transform.localPosition);
        Host.Frames(40);
        Assert.Equal(new Vector3(0f, 0f, 0f), shake.transform.localPosition);

        // The burst, with a child ParticleSystem, still exists after 30 frames and is destroyed
        // within the next 40; the == null check uses Unity's comparison for destroyed objects.
        GameObject burst = Make("Burst");
        burst.AddComponent<DestroyParticle>();
        Make("Sparks", burst).AddComponent<ParticleSystem>();
        Host.Frames(30);
        Assert.False(burst == null);
        Host.Frames(40);
        Assert.True(burst == null);

        GameObject row = Make("Row");
        row.AddComponent<HorizontalLayoutGroup>();
        row.AddComponent<SilouhetteController>().isMeleeArea = true;
        GameObject avatars = Make("Avatars");
        avatars.AddComponent<HorizontalLayoutGroup>();
        avatars.AddComponent<FightsAvatarsController>();
        // Each row gets seven children; the melee row's spacing becomes -100 and the avatars row's
        // becomes 5.
        for (int i = 0; i < 7; i++) { Make("S" + i, row); Make("A" + i, avatars); }
        Host.Frame();
        Assert.Equal(-100f, row.GetComponent<HorizontalLayoutGroup>().spacing);
        Assert.Equal(5f, avatars.GetComponent<HorizontalLayoutGroup>().spacing);

        GameObject popUp = Make("PopUp");
        FloatingText text = popUp.AddComponent<FloatingText>();
        text.anim = Make("Anim", popUp).AddComponent<Animator>();
        text.anim.gameObject.AddComponent<Text>();
        // The clip length is 0.5 s; SetText with true colours the text blue, and the pop-up
        // destroys itself within 40 frames.
        Host.SetClipLength(text.anim, 0.5f);
        text.SetText("12", true);
        Assert.Equal(Color.blue, text.anim.GetComponent<Text>().color);
        Host.Frames(40);
        Assert.True(popUp == null);

        OST ost = Make("Music").AddComponent<OST>();
        ost.bgm = ost.gameObject.AddComponent<AudioSource>();
        ost.credits = new AudioClip();
        // SwitchTrack puts the clip on bgm and starts it playing.
        ost.SwitchTrack(ost.credits);
        Assert.Same(ost.credits, ost.bgm.clip);
        Assert.True(ost.bgm.isPlaying);

        // The planet shakes within its own strength for the given time.
        Planet planet = Make("Planet").AddComponent<Planet>();
        planet.shakeStrength = 0.2f;
        // With a shake of 0.5 s and strength 0.2, the planet is off the origin but within 0.2 of
        // it at 25 frames, and back at zero 10 frames later.
        planet.Shake(0.5f);
        Host.Frames(25);
        Assert.NotEqual(new Vector3(0f, 0f, 0f), planet.transform.localPosition);
        Assert.True(Vector3.Distance(planet.transform.localPosition, new Vector3(0f, 0f, 0f)) <= 0.2f);
        Host.Frames(10);
        Assert.Equal(new Vector3(0f, 0f, 0f), planet.transform.localPosition);

        // A walker turned 90 degrees about y walks along its own facing.
        GameObject walker = Make("Walker");
        walker.transform.Rotate(new Vector3(0f, 90f, 0f));
        walker.AddComponent<CharacterController>();
        walker.AddComponent<Movement>();
        // Turning 90 degrees about y maps local right to world -z, so the horizontal input moves
        // the walker 6 along -z while x stays 0; y drops to -10.
        Host.Axis("Horizontal", 1f);
        Host.Frames(60);
        Assert.Equal(0f, walker.transform.position.x, 1);
        Assert.Equal(-10f, walker.transform.position.y, 1);
        Assert.Equal(-6f, walker.transform.position.z, 1);

        GameObject sky = Make("Sky");
        sky.AddComponent<Camera>();
        sky.AddComponent<SkyColor>();
        sky.AddComponent<PersCameraManager>();
        // SkyColor is expected to copy this ambient colour to the camera background, and the
        // 1280x1024 window is what the camera rect height is checked against.
        RenderSettings.ambientLight = Color.yellow;
        Screen.SetResolution(1280, 1024, false);
        Host.Frame();
        Assert.Equal(Color.yellow, sky.GetComponent<Camera>().backgroundColor);
        Assert.Equal(0.703125f, sky.GetComponent<Camera>().rect.height, 4);
    }
}
