/*
 * Serves as the base of game tests. It gives each test a reset Host, a reset dialogue database,
 * cleared GameManager flags and its own temporary save folder, and Dispose resets the host and
 * deletes that folder. Scenes are built by Fill methods registered with OnScene, which hooks
 * SceneManager.sceneLoaded. When game code loads a scene by name, the handler creates the
 * GameObjects and wires the fields its manager reads. StartMenu, OpenCharacterCreation and NewGame
 * chain these handlers to drive the game as a player would. Travel, Talk and PlayConversation
 * advance the game with Host.Frame, and SetRolls swaps the game's random source for queued values.
 */
using System;
using System.IO;
using System.Linq;
using PixelCrushers.DialogueSystem;
using Xunit;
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
    /// <summary>
    /// A new Guid in N format (32 hex digits, no hyphens) per test instance, so no two tests ever
    /// share save files.
    /// </summary>
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        // The host is reset first and the static handler list cleared with it. If filling kept its
        // old entries, OnScene would return early for them and no handler would be hooked to the
        // fresh host.
        Host.Reset();
        filling.Clear();
        DialogueManager.ResetDatabase();
        // The folder must exist before it is handed to the host as the persistent data path that
        // saves are written to.
        Directory.CreateDirectory(dataPath);
        Host.PersistentDataPath = dataPath;
        // These GameManager flags are static and outlive a test, so each test starts them at false
        // or null.
        GameManager.inGame = false;
        GameManager.theEnd = false;
        GameManager.startMapLoadGame = false;
        GameManager.actualScene = null;
        SteamManagerStatic.ShutDown();
        // Every test gets the MessageBox scene handler, registered before any scene can load.
        OnScene("MessageBox", FillMessageBox);
        // With no values the queue is empty, so every roll falls straight through to the base
        // random generator.
        SetRolls();
    }

    /// <summary>A fresh engine in the middle of a test: scenes, handlers and registrations go.</summary>
    protected static void ResetHost()
    {
        // Clears the handler list together with the host for the same reason as the constructor,
        // then puts the MessageBox handler back because every test expects it.
        Host.Reset();
        filling.Clear();
        OnScene("MessageBox", FillMessageBox);
    }

    /// <summary>
    /// xUnit calls this after each test. The recursive delete removes any saves the test wrote.
    /// </summary>
    public void Dispose()
    {
        Host.Reset();
        Directory.Delete(dataPath, true);
    }

    /// <summary>Runs the handler each time the named scene loads, with the scene being filled.</summary>
    private static readonly System.Collections.Generic.List<System.Action> filling = new System.Collections.Generic.List<System.Action>();

    /// <summary>
    /// Registers fill for a scene name, deduplicating by delegate. Method groups for the same
    /// static method compare equal, so registering FillMainMenu from several helpers hooks it once.
    /// </summary>
    protected static void OnScene(string name, System.Action fill)
    {
        // The check looks only at the delegate, not the name, so the same fill cannot be bound to
        // a second scene name.
        if (filling.Contains(fill)) return;
        filling.Add(fill);
        // The lambda captures name and runs fill on every load of that scene, reloads included.
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == name) fill(); };
    }

    /// <summary>
    /// Builds a named GameObject, optionally as a child and optionally inactive.
    /// </summary>
    protected static GameObject Make(string name, GameObject parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        // With worldPositionStays false, the child keeps its own local position, rotation and
        // scale under the parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        // The object is created active and deactivated afterwards, so inactive only means inactive
        // after creation.
        if (!active) go.SetActive(false);
        return go;
    }

    protected static GameObject MakeText(string name, GameObject parent = null)
    {
        GameObject go = Make(name, parent);
        go.AddComponent<Text>();
        return go;
    }

    /// <summary>
    /// Builds the tooltip prefab that the menu, map, creation, inventory, fight and game-over
    /// scenes share. It starts at alpha 0, and its actions, legend and needed-item containers start
    /// inactive.
    /// </summary>
    protected static GameObject TooltipPrefab()
    {
        GameObject prefab = Make("Tooltip");
        prefab.AddComponent<CanvasGroup>().alpha = 0f;
        TooltipController tc = prefab.AddComponent<TooltipController>();
        tc.firstRowContainer = Make("FirstRow", prefab);
        tc.tooltipTitle = MakeText("Title", tc.firstRowContainer);
        tc.tooltipText = MakeText("Text", prefab);
        tc.actionsContainer = Make("Actions", prefab, false);
        tc.legendContainer = Make("Legend", prefab, false);
        tc.textCost = MakeText("Cost", tc.legendContainer);
        tc.iconHealth = Make("HealthIcon", tc.legendContainer);
        tc.textHealth = MakeText("Health", tc.legendContainer);
        tc.itemNeededContainer = Make("Needed", prefab, false);
        // The action and item icon prefabs are passed through Host.Asset and stored before their
        // RawImage is added. The component still lands on the stored object because the returned
        // object is used.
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
        // The MainCamera tag is what Camera.main looks up.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        GameObject managerObject = Make("MainMenuManager");
        MainMenuManager menu = managerObject.AddComponent<MainMenuManager>();
        // The AudioController sits on the manager's object with music set to true.
        managerObject.AddComponent<AudioController>().music = true;
        menu.sfxSpeaker = Make("SfxSpeaker").AddComponent<AudioSource>();
        menu.musicSpeaker = Make("MusicSpeaker").AddComponent<AudioSource>();
        menu.mainButtons = Make("MainButtons");
        // The difficulty panel starts hidden until OpenDifficulty is called.
        menu.difficultyPanel = Make("DifficultyPanel", null, false);
        menu.creditsPanel = Make("CreditsPanel");
        menu.creditsScroll = Make("CreditsScroll", menu.creditsPanel);
        menu.creditsScroll.AddComponent<CreditsScroll>();
        // The credits panel is deactivated only after its scroll child and CreditsScroll component
        // are in place.
        menu.creditsPanel.SetActive(false);
        menu.versionLabel = MakeText("VersionLabel");
        menu.tooltipParent = Make("TooltipParent");
        menu.tooltipPrefab = TooltipPrefab();
    }

    /// <summary>The MessageBox scene: MessageBoxManager with its camera and text.</summary>
    protected static void FillMessageBox()
    {
        // Wires only the camera and text that the message box manager is given here.
        MessageBoxManager box = Make("MessageBoxManager").AddComponent<MessageBoxManager>();
        box.localCamera = Make("MessageBoxCamera");
        box.txtObj = MakeText("MessageText");
    }

    protected static GameObject SkillBarPrefab()
    {
        GameObject bar = Make("SkillBar");
        bar.AddComponent<Text>();
        bar.AddComponent<SkillBarManager>();
        // Gives the bar five Toggle children, Level1 to Level5, one per level.
        for (int i = 1; i <= 5; i++) Make("Level" + i, bar).AddComponent<Toggle>();
        return Host.Asset(bar);
    }

    protected static void FillCharacterCreation()
    {
        CharacterCreationManager cc = Make("CharacterCreationManager").AddComponent<CharacterCreationManager>();
        cc.localCamera = Make("CreationCamera");
        cc.skillBarsCanvas = Make("SkillBars");
        cc.baseCanvas = Make("BaseCanvas");
        cc.baseCanvas.AddComponent<CanvasGroup>();
        cc.baseCanvas.AddComponent<CanvasGroupManager>();
        cc.pointsText = MakeText("Points");
        cc.avatarContainer = Make("Avatar");
        cc.avatarContainer.AddComponent<RawImage>();
        cc.genderButton = Make("Gender");
        cc.genderButton.AddComponent<Button>();
        cc.genderButton.AddComponent<Image>();
        cc.iceBackground = Make("Ice", null, false);
        cc.buttonAvatarPrevious = Make("Previous");
        cc.buttonAvatarNext = Make("Next");
        // The four avatar path arrays are index-aligned with three entries each, so an avatar
        // index picks matching normal, small, iced and game-over paths.
        cc.playerAvatar = new[] { "Avatars/Player0", "Avatars/Player1", "Avatars/Player2" };
        cc.playerAvatarSmall = new[] { "Avatars/Player0Small", "Avatars/Player1Small", "Avatars/Player2Small" };
        cc.playerAvatarIced = new[] { "Avatars/Player0Iced", "Avatars/Player1Iced", "Avatars/Player2Iced" };
        cc.playerAvatarGameOver = new[] { "Avatars/Player0Over", "Avatars/Player1Over", "Avatars/Player2Over" };
        // Both fields get fresh empty Sprite objects.
        cc.mText = new Sprite();
        cc.fText = new Sprite();
        cc.prefabSkillBar = SkillBarPrefab();
        cc.tooltipPrefab = TooltipPrefab();
        cc.tooltipParent = Make("TooltipParent");
    }

    protected static void FillCutScene()
    {
        CutSceneManager cs = Make("CutSceneManager").AddComponent<CutSceneManager>();
        cs.button1 = Make("Intro1");
        // Only the first intro button starts active, and both cutscene objects start inactive.
        cs.button2 = Make("Intro2", null, false);
        cs.eventSystem = Make("EventSystem");
        cs.cutscene = new[] { Make("Intro", null, false), Make("Outro", null, false) };
    }

    /// <summary>
    /// Creates just a tagged main camera, with no MapManager.
    /// </summary>
    protected static void FillMapCamera()
    {
        GameObject camera = Make("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
    }

    protected static void StartMenu()
    {
        // The handler must be registered before LoadScene so the sceneLoaded event finds it. The
        // single frame lets the load happen and the menu come up.
        OnScene("MainMenu", FillMainMenu);
        SceneManager.LoadScene("MainMenu");
        Host.Frame();
    }

    /// <summary>From the menu's new game to character creation, on the difficulty button named.</summary>
    protected static void OpenCharacterCreation(string difficultyButton)
    {
        // Registered before the menu loads, so the CharacterCreation scene is filled when the
        // difficulty choice opens it.
        OnScene("CharacterCreation", FillCharacterCreation);
        StartMenu();
        // The difficulty button is a loose object carrying only the given name and a disabled
        // Outline, standing in for the clicked button.
        GameObject button = Make(difficultyButton);
        button.AddComponent<Outline>().enabled = false;
        // The panel is opened before a difficulty is chosen, the same order a player follows. The
        // frame that follows lets the next scene load.
        GameManager.mainMenuManager.OpenDifficulty();
        GameManager.mainMenuManager.SelectNewDifficulty(button);
        Host.Frame();
    }

    /// <summary>
    /// Builds an object with the listed component types, in order, and returns it through
    /// Host.Asset.
    /// </summary>
    protected static GameObject Prefab(string name, params System.Type[] components)
    {
        GameObject go = Make(name);
        foreach (System.Type t in components) go.AddComponent(t);
        return Host.Asset(go);
    }

    /// <summary>
    /// Gives the object a Text child named Count.
    /// </summary>
    protected static GameObject WithText(string name)
    {
        GameObject go = Make(name);
        MakeText("Count", go);
        return go;
    }

    /// <summary>The MainGame scene: the camera, MapManager with its canvases, counters, console, icons and prefabs.</summary>
    protected static void FillMainGame()
    {
        GameObject camera = Make("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        CameraController pan = camera.AddComponent<CameraController>();
        // The camera pans at speed 10, within borders of -10 to 10 on both axes.
        pan.panSpeed = 10f;
        pan.leftBorder = pan.bottomBorder = -10f;
        pan.rightBorder = pan.topBorder = 10f;
        MapManager map = Make("MapManager").AddComponent<MapManager>();
        map.sfxSpeaker = Make("MapSfx").AddComponent<AudioSource>();
        map.musicSpeaker = Make("MapMusic").AddComponent<AudioSource>();
        AudioClip ambient = new AudioClip();
        // One ambient clip whose length the host reports as 120 seconds.
        Host.SetClipLength(ambient, 120f);
        map.ambient = new[] { ambient };
        map.worldSpaceCanvas = Make("WorldSpaceCanvas");
        // The world-space canvas is scaled down to 0.01 on x and y.
        map.worldSpaceCanvas.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
        map.placesCanvas = Make("PlacesCanvas");
        map.notificationContainer = Make("Notifications");
        map.foodImage = WithText("Food");
        map.bulletsImage = WithText("Bullets");
        map.medicinesImage = WithText("Medicines");
        map.charactersBar = Make("CharactersBar");
        // The console starts hidden and carries an InputField child.
        map.console = Make("Console", null, false);
        Make("ConsoleInput", map.console).AddComponent<InputField>();
        map.iconEden = Make("IconEden", null, false);
        map.iconTemple = Make("IconTemple", null, false);
        map.iconRobert = Make("IconRobert", null, false);
        map.iconMorgan = Make("IconMorgan", null, false);
        map.tooltipPrefab = TooltipPrefab();
        map.tooltipParent = Make("MapTooltips");

        GameObject node = Make("Node");
        NodeController nc = node.AddComponent<NodeController>();
        // Footstep clips are a one-element array holding null.
        nc.walks = new AudioClip[] { null };
        nc.innerNode = Make("InnerNode", node);
        // The node's target marker starts inactive.
        nc.targetObject = Make("Target", node, false);
        Make("NodeButton", node).AddComponent<Button>();
        Make("NodeImage", node).AddComponent<RawImage>();
        map.prefabNode = Host.Asset(node);

        map.prefabPlace = PlacePrefab("Place");
        map.prefabSettlement = PlacePrefab("Settlement");

        GameObject player = Make("PlayerMarker");
        player.tag = "Player";
        // The player marker is tagged Player, and its Mover gets a canvas deactivation distance of
        // 0.05.
        player.AddComponent<Mover>().canvasDeactivationDistance = 0.05f;
        map.prefabPlayer = Host.Asset(player);
        map.prefabPlayerCharacter = CharacterPrefab("PlayerCard");
        map.prefabCharacter = CharacterPrefab("CharacterCard");

        map.prefabNotification = NotificationPrefab("Notification");
        map.prefabNotificationLight = NotificationPrefab("NotificationLight");
        map.prefabItemSlot = Prefab("ItemSlot", typeof(RawImage));
        map.prefabAvatarSlot = Prefab("AvatarSlot", typeof(RawImage));
    }

    /// <summary>
    /// Builds a place prefab with loot and danger sliders, name and description texts, a target
    /// object and an image. The same builder serves both places and settlements.
    /// </summary>
    private static GameObject PlacePrefab(string name)
    {
        GameObject place = Make(name);
        PlacesController pc = place.AddComponent<PlacesController>();
        pc.lootSlider = Make("Loot", place);
        pc.lootSlider.AddComponent<Slider>();
        pc.dangerSlider = Make("Danger", place);
        pc.dangerSlider.AddComponent<Slider>();
        pc.placeNameObject = MakeText("Name", place);
        pc.placeDescriptionObject = MakeText("Description", place);
        pc.placeTargetObject = Make("Target", place);
        Make("PlaceImage", place).AddComponent<RawImage>();
        return Host.Asset(place);
    }

    /// <summary>
    /// Builds a character card prefab with image, freeze mask and image, medkit and talk buttons,
    /// and a no-weapon alert. The player card and other character cards share this builder.
    /// </summary>
    private static GameObject CharacterPrefab(string name)
    {
        GameObject card = Make(name);
        CharacterMapController cmc = card.AddComponent<CharacterMapController>();
        cmc.characterImage = Make("Image", card);
        cmc.characterImage.AddComponent<RawImage>();
        cmc.maskImageFreeze = Make("Mask", card);
        cmc.characterImageFreeze = Make("Freeze", card);
        cmc.characterImageFreeze.AddComponent<RawImage>();
        cmc.buttonMedkit = Make("Medkit", card);
        cmc.buttonMedkit.AddComponent<Button>();
        cmc.buttonDialogue = Make("Talk", card);
        cmc.buttonDialogue.AddComponent<Button>();
        cmc.noWeaponAlert = Make("NoWeapon", card);
        return Host.Asset(card);
    }

    /// <summary>
    /// Builds a notification prefab with three text rows and an icons container. The normal and
    /// light notifications share this builder.
    /// </summary>
    private static GameObject NotificationPrefab(string name)
    {
        GameObject n = Make(name);
        NotificationController not = n.AddComponent<NotificationController>();
        not.firstTxtRow = MakeText("First", n);
        not.secondTxtRowStarting = MakeText("SecondStart", n);
        not.secondTxtRowEnding = MakeText("SecondEnd", n);
        not.iconsContainer = Make("Icons", n);
        return Host.Asset(n);
    }

    /// <summary>The Dialogue scene: DialogueFunctions with its three UIs, backgrounds, images and borders.</summary>
    protected static void FillDialogue()
    {
        // The dialogue manager base, backgrounds, images and borders are wired as fields. The
        // portrait is a separate RawImage.
        DialogueFunctions df = Make("DialogueFunctions").AddComponent<DialogueFunctions>();
        df.localCamera = Make("DialogueCamera");
        df.dialogueManagerBase = Make("DialogueManager");
        df.dialogueBackground = Make("Background");
        df.dialogueBackground.AddComponent<RawImage>();
        df.dialogueBackgroundCutScene = Make("CutSceneBackground");
        df.dialogueBackgroundCutScene.AddComponent<RawImage>();
        df.dialogueImage = Make("Image");
        df.dialogueImage.AddComponent<RawImage>();
        df.dialogueImage.AddComponent<CanvasGroup>();
        df.dialogueImage.AddComponent<CanvasGroupManager>();
        df.dialogueImageEvents = Make("EventImage");
        df.dialogueImageEvents.AddComponent<RawImage>();
        df.dialogueImageBorder = Make("Border");
        df.dialogueImageBorder.AddComponent<RawImage>();
        df.dialogueImageEventsBorder = Make("EventBorder");
        df.dialogueImageEventsBorder.AddComponent<RawImage>();
        df.dialogueUI = Make("DialogueUI");
        // Each of the three UIs (dialogue, event and cutscene) gets its own UnityUIDialogueUI
        // component.
        df.dialogueUI.AddComponent<PixelCrushers.DialogueSystem.UnityUIDialogueUI>();
        df.eventUI = Make("EventUI");
        df.eventUI.AddComponent<PixelCrushers.DialogueSystem.UnityUIDialogueUI>();
        df.cutsceneUI = Make("CutsceneUI");
        df.cutsceneUI.AddComponent<PixelCrushers.DialogueSystem.UnityUIDialogueUI>();
        df.responsePortrait = Make("Portrait");
        df.responsePortrait.AddComponent<RawImage>();
        // The three border textures are blank Texture2D objects.
        df.smallBorder = new Texture2D();
        df.mediumBorder = new Texture2D();
        df.bigBorder = new Texture2D();
    }

    /// <summary>Lets the Dialogue scene start the pending conversation, plays its script, then ends it.</summary>
    protected static void PlayConversation(System.Action script = null)
    {
        // One frame lets the Dialogue scene load and start the pending conversation. The assertion
        // fails the test if nothing started.
        Host.Frame();
        Assert.True(DialogueManager.IsConversationActive);
        if (script != null) script();
        // The conversation is always stopped here, and two more frames run so that whatever
        // stopping it sets off is processed before the caller goes on.
        DialogueManager.StopConversation();
        Host.Frames(2);
    }

    /// <summary>
    /// A new game from the menu as the player plays it: Explorer difficulty, a few skills, the
    /// cutscene, the map and the tutorial dialogues, which end on the map at the start node.
    /// </summary>
    protected static void NewGame()
    {
        // All four tutorial conversations are registered under the EN/ prefix before any of them
        // can be started.
        foreach (string c in new[] { GameManager.startTutorialDialogue, "Tutorial/Start", "Tutorial/Moving", "Tutorial/Tutorial End" })
            DialogueManager.AddConversation("EN/" + c);
        OpenCharacterCreation("ExplorerImageButton");
        // Athletics is set to level 2 and the other five skills to level 1, through each skill's
        // bar as a click would do.
        foreach (string skill in new[] { "skill_athletics", "skill_exploration", "skill_hunt", "skill_scavenging", "skill_melee", "skill_firearms" })
            GameManager.skills.Single(s => s.id == skill).skillBarObj.GetComponent<SkillBarManager>().LevelSelected(skill == "skill_athletics" ? 2 : 1);
        // The next three scenes are registered before StartGameCommand so each is filled when the
        // game loads it.
        OnScene("CutScene", FillCutScene);
        OnScene("MainGame", FillMainGame);
        OnScene("Dialogue", FillDialogue);
        GameManager.characterCreationManager.StartGameCommand(true);
        Host.Frame();
        // Skips the cutscene straight to the main game.
        UnityEngine.Object.FindObjectOfType<CutSceneManager>().NextScene("nextScene_mainGame");
        // Three conversations are played in turn. The second calls the EndTutorial Lua function
        // before it is stopped, and a final frame settles the map at the start node.
        PlayConversation();
        PlayConversation(() => Lua.Call("EndTutorial"));
        PlayConversation();
        Host.Frame();
    }

    /// <summary>
    /// Builds an equipment or crafting slot: an EmptyImage child plus an inactive image child whose
    /// ItemController is bound to the named slot.
    /// </summary>
    private static GameObject EquipSlot(string name, string image, string slot)
    {
        GameObject go = Make(name);
        Make("EmptyImage", go).AddComponent<RawImage>();
        GameObject equip = Make(image, go, false);
        equip.AddComponent<RawImage>();
        equip.AddComponent<ItemController>().actualSlot = slot;
        equip.AddComponent<ButtonExtended>();
        return go;
    }

    /// <summary>A panel toggle wired, as the scene wires it, to open its view.</summary>
    private static GameObject Toggled(string name, InventoryManager im, InventoryModes view)
    {
        GameObject go = Make(name);
        // The listener ignores the toggle's new value, so switching the toggle either on or off
        // calls ChangeView with the view.
        go.AddComponent<Toggle>().onValueChanged.AddListener(on => im.ChangeView((int)view));
        return go;
    }

    /// <summary>The Inventory scene: InventoryManager with its panels, slots, grids, prefabs and labels.</summary>
    protected static void FillInventory()
    {
        InventoryManager im = Make("InventoryManager").AddComponent<InventoryManager>();
        im.localCamera = Make("InventoryCamera");
        GameObject slot = Make("Slot");
        slot.AddComponent<RawImage>();
        InventorySlotController isc = slot.AddComponent<InventorySlotController>();
        slot.AddComponent<ButtonExtended>();
        isc.objCounter = WithText("Counter");
        // Moves the counter under the slot, keeping its local transform.
        isc.objCounter.transform.SetParent(slot.transform, false);
        isc.chanceStar = Make("Star", slot);
        GameObject item = Make("Item", slot);
        item.AddComponent<ItemController>();
        Make("InnerItem", item, false).AddComponent<RawImage>();
        im.prefabInventorySlot = Host.Asset(slot);
        im.actionPrefab = Prefab("Action", typeof(RawImage), typeof(ActionController));
        im.charactersPanelButton = Toggled("CharactersButton", im, InventoryModes.Inventory);
        im.craftingPanelButton = Toggled("CraftingButton", im, InventoryModes.Crafting);
        im.endFightPanelButton = Toggled("EndFightButton", im, InventoryModes.FightEnd);
        im.endHuntingPanelButton = Toggled("EndHuntButton", im, InventoryModes.Hunting);
        im.endScavengingPanelButton = Toggled("EndScavengingButton", im, InventoryModes.Scavenging);
        im.tradePanelButton = Toggled("TradeButton", im, InventoryModes.Trading);
        im.inventoryCanvas = Make("InventoryCanvas");
        im.inventoryGrid = Make("InventoryGrid");
        // The inventory grid, trash can, equipment slots, crafting slots and trader grid each get
        // their own local position, here and below, so none of them share a spot.
        im.inventoryGrid.transform.localPosition = new Vector3(-5f, 0f, 0f);
        ((RectTransform)im.inventoryGrid.transform).sizeDelta = new Vector2(4f, 4f);
        im.inventoryContentGrid = Make("InventoryContent", im.inventoryGrid);
        im.slotsNumber = MakeText("SlotsNumber");
        im.trashCan = Make("TrashCan");
        im.trashCan.transform.localPosition = new Vector3(0f, -5f, 0f);
        Make("DiscardBorder", im.trashCan, false);
        im.foodImage = WithText("Food");
        im.bulletsImage = WithText("Bullets");
        im.medicinesImage = WithText("Medicines");
        im.characterPanel = Make("CharacterPanel");
        im.slotArmor = EquipSlot("SlotArmor", "EquipImage", "Armor");
        im.slotArmor.transform.localPosition = new Vector3(5f, 5f, 0f);
        im.slotWeapon1 = EquipSlot("SlotWeapon1", "EquipImage", "Weapon1");
        im.slotWeapon1.transform.localPosition = new Vector3(5f, 0f, 0f);
        im.slotWeapon2 = EquipSlot("SlotWeapon2", "EquipImage", "Weapon2");
        im.slotWeapon2.transform.localPosition = new Vector3(5f, -5f, 0f);
        im.characterName = MakeText("CharacterName");
        im.characterAvatar = Make("CharacterAvatar");
        im.characterAvatar.AddComponent<RawImage>();
        im.skillMeleeValue = MakeText("Melee");
        im.skillBowValue = MakeText("Bow");
        im.skillFirearmsValue = MakeText("Firearms");
        im.characterActionsSlots = Make("CharacterActions");
        im.meleeActionsSlots = Make("MeleeActions");
        im.bowActionsSlots = Make("BowActions");
        im.firearmsActionsSlots = Make("FirearmsActions");
        im.armorActionsSlots = Make("ArmorActions");
        im.firstWeaponActionsSlots = Make("Weapon1Actions");
        im.secondWeaponActionsSlots = Make("Weapon2Actions");
        // The crafting, end-event and trader panels start inactive.
        im.craftingPanel = Make("CraftingPanel", null, false);
        im.slotCrafting1 = EquipSlot("SlotCrafting1", "CraftingImage", "Crafting1");
        im.slotCrafting1.transform.localPosition = new Vector3(10f, 5f, 0f);
        im.slotCrafting2 = EquipSlot("SlotCrafting2", "CraftingImage", "Crafting2");
        im.slotCrafting2.transform.localPosition = new Vector3(10f, 0f, 0f);
        im.slotCraftingResult = EquipSlot("SlotCraftingResult", "CraftingResultImage", "CraftingResult");
        im.craftingButton = Make("CraftButton");
        im.craftingButton.AddComponent<Button>();
        im.recipesContentGrid = Make("Recipes");
        im.endEventPanel = Make("EndEventPanel", null, false);
        im.endEventLootGrid = Make("LootGrid");
        im.endFightImage = Make("EndFightImage");
        im.endHuntImage = Make("EndHuntImage");
        im.endScavengingImage = Make("EndScavengingImage");
        // Seven end-event avatars are built. Each has a CharacterImage, and under a
        // MaskImageFreeze child, a CharacterImageFreeze image.
        im.endEventAvatars = new GameObject[7];
        for (int i = 0; i < 7; i++)
        {
            im.endEventAvatars[i] = Make("Avatar" + i);
            Make("CharacterImage", im.endEventAvatars[i]).AddComponent<RawImage>();
            GameObject mask = Make("MaskImageFreeze", im.endEventAvatars[i]);
            Make("CharacterImageFreeze", mask).AddComponent<RawImage>();
        }
        im.endEventTitle = MakeText("EndEventTitle");
        im.endEventMessage = MakeText("EndEventMessage");
        im.buttonTakeAll = Make("TakeAll");
        im.buttonTakeAll.AddComponent<Button>();
        im.traderPanel = Make("TraderPanel", null, false);
        im.traderGrid = Make("TraderGrid");
        im.traderGrid.transform.localPosition = new Vector3(-5f, 10f, 0f);
        ((RectTransform)im.traderGrid.transform).sizeDelta = new Vector2(4f, 4f);
        im.traderContentGrid = Make("TraderContent", im.traderGrid);
        im.traderName = MakeText("TraderName");
        im.traderAvatar = Make("TraderAvatar");
        im.traderAvatar.AddComponent<RawImage>();
        im.buttonTrade = Make("TradeConfirm");
        im.buttonTrade.AddComponent<Button>();
        im.giveValue = MakeText("Give");
        im.takeValue = MakeText("Take");
        im.tooltipPrefab = TooltipPrefab();
        im.tooltipParent = Make("InventoryTooltips");
    }

    protected static void FillHuntingScavenging()
    {
        // The hunting and scavenging manager works with a work time of 1 and a progress bar that
        // starts hidden.
        HuntScavengeManager hs = Make("HuntScavengeManager").AddComponent<HuntScavengeManager>();
        hs.localCamera = Make("HuntCamera");
        hs.lootSlider = Make("Loot");
        hs.lootSlider.AddComponent<Slider>();
        hs.dangerSlider = Make("Danger");
        hs.dangerSlider.AddComponent<Slider>();
        hs.panelImage = Make("Panel");
        hs.panelImage.AddComponent<RawImage>();
        hs.titleText = MakeText("Title");
        hs.descriptionText = MakeText("Description");
        hs.initialPanel = Make("Initial");
        hs.workTime = 1f;
        hs.bar = Make("Bar", null, false);
        Make("Fill", hs.bar).AddComponent<Image>();
        hs.buttons = Make("Buttons");
    }

    /// <summary>
    /// Builds an object with the given components plus a Value text child.
    /// </summary>
    private static GameObject TextChild(string name, params System.Type[] components)
    {
        GameObject go = Make(name);
        foreach (System.Type t in components) go.AddComponent(t);
        MakeText("Value", go);
        return go;
    }

    /// <summary>The Fights scene: FightsManager with its panels, bars, cards, prefabs and the particle manager.</summary>
    protected static void FillFights()
    {
        // A FightCanvas object is created but not stored in any field.
        Make("FightCanvas");
        FightsManager fm = Make("FightsManager").AddComponent<FightsManager>();
        fm.localCamera = Make("FightCamera");
        fm.bulletButton = TextChild("Bullets", typeof(Button));
        fm.explosiveGrenade = TextChild("Explosive", typeof(Button));
        fm.incendiaryGrenade = TextChild("Incendiary", typeof(Button));
        fm.smokeGrenade = TextChild("Smoke", typeof(Button));
        fm.cardName = MakeText("CardName");
        fm.cardDescription = MakeText("CardDescription");
        fm.cardImage = Make("CardImage");
        fm.cardImage.AddComponent<RawImage>();
        // The same object is assigned to both playCardActivate and activateButton.
        fm.playCardActivate = fm.activateButton = Make("Activate");
        fm.playCardActivate.AddComponent<Button>();
        fm.cardDamages = MakeText("Damages");
        fm.cardAlliesMorale = MakeText("AlliesMorale");
        fm.cardEnemiesMorale = MakeText("EnemiesMorale");
        fm.cardBullets = MakeText("CardBullets");
        fm.cardNoBullets = MakeText("CardNoBullets");
        fm.cardEffect1 = TextChild("Effect1", typeof(RawImage));
        fm.cardEffect2 = TextChild("Effect2", typeof(RawImage));
        fm.alliedRanged = Make("AlliedRanged");
        fm.alliedMelee = Make("AlliedMelee");
        fm.enemyMelee = Make("EnemyMelee");
        fm.enemyRanged = Make("EnemyRanged");
        fm.playerAvatar = Make("PlayerAvatar");
        fm.playerAvatar.AddComponent<RawImage>();
        fm.enemyAvatar = Make("EnemyAvatar");
        fm.enemyAvatar.AddComponent<RawImage>();
        fm.startingCharactersPanel = Make("StartPanel");
        fm.startingCharactersPanel.AddComponent<CanvasGroup>();
        fm.startingCharactersPanel.AddComponent<CanvasGroupManager>();
        fm.startingCharactersArea = Make("StartArea");
        fm.availableActionsArea = Make("Available");
        fm.selectedActionsArea = Make("Selected");
        fm.fightingPanel = Make("FightingPanel");
        fm.fightingPanel.AddComponent<CanvasGroup>();
        fm.fightingPanel.AddComponent<CanvasGroupManager>();
        fm.silouhettePrefab = Prefab("Silhouette", typeof(RawImage), typeof(SilhouettePrefabController));
        // The weapon selector prefab has an avatar image and two toggles, FirstSlot and
        // SecondSlot. Each toggle holds an ItemController and a Background image.
        GameObject selector = Make("WeaponSelector");
        selector.AddComponent<CharacterWeaponSelectorController>();
        selector.AddComponent<ToggleGroup>();
        Make("Avatar", selector).AddComponent<RawImage>();
        foreach (string slot in new[] { "FirstSlot", "SecondSlot" })
        {
            GameObject toggle = Make(slot, selector);
            toggle.AddComponent<Toggle>();
            toggle.AddComponent<ItemController>();
            Make("Background", toggle).AddComponent<RawImage>();
        }
        fm.weaponSelectorPrefab = Host.Asset(selector);
        fm.actionPrefab = Prefab("Card", typeof(RawImage), typeof(ActionController), typeof(Button), typeof(Animator));
        fm.effectPrefab = Prefab("Effect", typeof(RawImage), typeof(EffectController));
        fm.sliderAlliesHP = Make("AlliesHP");
        fm.sliderAlliesMorale = Make("AlliesMorale");
        fm.sliderEnemiesHP = Make("EnemiesHP");
        fm.sliderEnemiesMorale = Make("EnemiesMorale");
        // All four fight sliders get both a Slider and an Animator.
        foreach (GameObject slider in new[] { fm.sliderAlliesHP, fm.sliderAlliesMorale, fm.sliderEnemiesHP, fm.sliderEnemiesMorale })
        {
            slider.AddComponent<Slider>();
            slider.AddComponent<Animator>();
        }
        fm.alliesEffectsContainer = Make("AlliesEffects");
        fm.enemiesEffectsContainer = Make("EnemiesEffects");
        fm.statAlliesHP = MakeText("StatAlliesHP");
        fm.statAlliesMorale = MakeText("StatAlliesMorale");
        fm.statEnemiesHP = MakeText("StatEnemiesHP");
        fm.statEnemiesMorale = MakeText("StatEnemiesMorale");
        fm.statAlliesInflictedDmg = MakeText("StatAlliesInflicted");
        fm.statAlliesSufferedDmg = MakeText("StatAlliesSuffered");
        fm.statEnemiesInflictedDmg = MakeText("StatEnemiesInflicted");
        fm.statEnemiesSufferedDmg = MakeText("StatEnemiesSuffered");
        fm.iconAlliesInflictedDmg = Make("IconAlliesInflicted");
        fm.iconAlliesSufferedDmg = Make("IconAlliesSuffered");
        fm.iconEnemiesInflictedDmg = Make("IconEnemiesInflicted");
        fm.iconEnemiesSufferedDmg = Make("IconEnemiesSuffered");
        foreach (GameObject icon in new[] { fm.iconAlliesInflictedDmg, fm.iconAlliesSufferedDmg, fm.iconEnemiesInflictedDmg, fm.iconEnemiesSufferedDmg }) icon.AddComponent<RawImage>();
        fm.endTurnButton = Make("EndTurn");
        fm.endTurnButton.AddComponent<Button>();
        fm.labelPlayerTurn = Make("PlayerTurn");
        fm.labelEnemyTurn = Make("EnemyTurn");
        fm.labelMessage = Make("Message");
        fm.tooltipPrefab = TooltipPrefab();
        fm.tooltipParent = Make("FightTooltips");
        fm.winPanel = Make("Win", null, false);
        // The win and lose panels start inactive with fully transparent images.
        fm.winPanel.AddComponent<RawImage>().color = new Color(0f, 0f, 0f, 0f);
        fm.losePanel = Make("Lose", null, false);
        fm.losePanel.AddComponent<RawImage>().color = new Color(0f, 0f, 0f, 0f);

        ParticleCombatDamageEffect pm = Make("Particles").AddComponent<ParticleCombatDamageEffect>();
        pm.playerTurn = true;
        pm.fightmanager = fm;
        pm.enemyArea = Make("EnemyArea").transform;
        pm.allyArea = Make("AllyArea").transform;
        pm.sfxSpeaker = Make("ParticleSfx").AddComponent<AudioSource>();
        // Six sound slots, all null.
        pm.suoni = new AudioClip[6];
        GameObject particle = Prefab("Particle");
        // Reflection assigns the one particle prefab to every public GameObject field of the
        // particle manager, scream included.
        foreach (var f in typeof(ParticleCombatDamageEffect).GetFields().Where(f => f.FieldType == typeof(GameObject))) f.SetValue(pm, particle);
        // Assigned after the loop, so scream gets its own object instead of the shared particle.
        pm.scream = Make("Scream");
        GameObject screamParticle = Make("ScreamParticle", pm.scream);
        screamParticle.AddComponent<ParticleSystem>();
        screamParticle.AddComponent<DestroyParticle>();
        // The scream object is passed through Host.Asset, but the returned value is not kept.
        Host.Asset(pm.scream);
        fm.particleManager = pm.gameObject;

        GameObject popUp = Make("PopUpTextParent");
        FloatingText floating = popUp.AddComponent<FloatingText>();
        floating.anim = Make("PopUpText", popUp).AddComponent<Animator>();
        floating.anim.gameObject.AddComponent<Text>();
        // Registers the popup prefab under this path, so a lookup by that path finds it.
        Host.Register("PopUps/Prefab/PopUpTextParent", Host.Asset(popUp));
    }

    /// <summary>The LoadSave scene: LoadSaveManager and its seven slot rows, the first the autosave.</summary>
    protected static void FillLoadSave()
    {
        LoadSaveManager lsm = Make("LoadSaveManager").AddComponent<LoadSaveManager>();
        lsm.localCamera = Make("LoadSaveCamera");
        lsm.iceBackground = Make("Ice", null, false);
        lsm.panelTitle = MakeText("Title");
        GameObject[] rows = new GameObject[7];
        // Seven rows numbered 1 to 7. Only row 1 is the autosave slot.
        for (int i = 0; i < 7; i++)
        {
            rows[i] = Make("Slot" + (i + 1));
            SaveSlotController ssc = rows[i].AddComponent<SaveSlotController>();
            ssc.slotNumber = i + 1;
            ssc.autosaveSlot = i == 0;
            ssc.buttonLoadSave = WithText("LoadSaveButton");
            ssc.buttonDelete = Make("DeleteButton");
            ssc.labelName = MakeText("Name");
            ssc.labelDate = MakeText("Date");
        }
        // The rows are assigned to slot1 to slot7 in order.
        lsm.slot1 = rows[0]; lsm.slot2 = rows[1]; lsm.slot3 = rows[2]; lsm.slot4 = rows[3];
        lsm.slot5 = rows[4]; lsm.slot6 = rows[5]; lsm.slot7 = rows[6];
    }

    /// <summary>The GameOver scene: GameOverManager with its background and tooltip.</summary>
    protected static void FillGameOver()
    {
        // The game-over manager gets its background image and tooltip wiring.
        GameOverManager gom = Make("GameOverManager").AddComponent<GameOverManager>();
        gom.gameOverBackground = Make("GameOverBackground");
        gom.gameOverBackground.AddComponent<RawImage>();
        gom.tooltipPrefab = TooltipPrefab();
        gom.tooltipParent = Make("GameOverTooltips");
    }

    /// <summary>Opens a dialogue from the map and plays its script, ending the conversation unless told not to.</summary>
    protected static void Talk(string name, System.Action script, bool end = true)
    {
        // The conversation must be registered before StartDialogue starts it by name.
        DialogueManager.AddConversation("EN/" + name);
        GameManager.StartDialogue(name, 0);
        if (end) { PlayConversation(script); return; }
        Host.Frame();
        script();
    }

    protected static NodeController Node(int id)
    {
        // Single throws unless exactly one map node has this id.
        return GameManager.mapNodes.Single(n => n.id == id).nodeObj.GetComponent<NodeController>();
    }

    /// <summary>
    /// Finds the Mover on the marker of the single player character. Single throws if there is not
    /// exactly one.
    /// </summary>
    private static Mover Marker { get { return GameManager.characters.Single(c => c.isPlayer).playerObj.GetComponent<Mover>(); } }

    /// <summary>Clicks the node and runs frames until the marker arrives.</summary>
    protected static void Travel(int nodeId)
    {
        // Clicks the node to set the marker's target, then runs up to 1000 frames until the target
        // is cleared. The asserts fail if the marker has not arrived or the map's current node
        // differs.
        Node(nodeId).ChangePlayerTarget();
        for (int i = 0; i < 1000 && Marker.targetNode != null; i++) Host.Frame();
        Assert.Null(Marker.targetNode);
        Assert.Equal(nodeId, GameManager.mapManager.actualNode.id);
    }

    /// <summary>Random numbers that the game's rolls take in turn (each kept within the roll's range), then random ones.</summary>
    protected static void SetRolls(params int[] values)
    {
        // Reflection sets the static rnd field with a null target. Each call replaces the previous
        // queue.
        typeof(Utilities).GetField("rnd").SetValue(null, new Rolls(values));
    }

    /// <summary>
    /// Only Next(min, max) is overridden, so any other Random method always uses plain random
    /// numbers.
    /// </summary>
    private class Rolls : System.Random
    {
        private readonly System.Collections.Generic.Queue<int> queued;

        public Rolls(int[] values) { queued = new System.Collections.Generic.Queue<int>(values); }

        public override int Next(int minValue, int maxValue)
        {
            // Once the queue is empty, every call falls through to the base generator.
            if (queued.Count == 0) return base.Next(minValue, maxValue);
            int v = queued.Dequeue();
            // A queued value is clamped into the half-open range [min, max). For Next(1, 7), a
            // queued 9 gives 6 and a queued 0 gives 1. When max is at most min, min is returned
            // and the queued value is still used up.
            return maxValue <= minValue ? minValue : System.Math.Min(System.Math.Max(v, minValue), maxValue - 1);
        }
    }
}
