/*
 * Drives the map layer of the game through the test host and checks the shared static GameManager
 * and MapManager state after each step. Each test starts a game with NewGame or a scene setup
 * registered through OnScene, then exercises one area: travel and food, console commands and key
 * shortcuts, hunting and scavenging rolls, settlements, the diary, and leaving to the main menu. A
 * scene switch is checked by stepping one frame and reading both SceneManager's active scene and
 * GameManager.actualScene. BackToMap then unloads every additive scene so the next step starts
 * from MainGame again. Random outcomes are fixed with SetRolls before each call that rolls.
 */
using System.Linq;
using PixelCrushers.DialogueSystem;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MapTests : GameTest
{
    /// <summary>
    /// Read through GameManager on every access, so it always points at whichever map manager the
    /// current game holds.
    /// </summary>
    private static MapManager Map { get { return GameManager.mapManager; } }

    [Fact]
    public void MapStartBuildsNodesPlayerPlacesAndCards()
    {
        NewGame();
        // A new game lands straight on MainGame, with neither the dialogue scene nor character
        // creation left loaded.
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Assert.Equal("MainGame", GameManager.actualScene);
        Assert.DoesNotContain("Dialogue", Host.LoadedScenes);
        Assert.DoesNotContain("CharacterCreation", Host.LoadedScenes);
        Assert.False(GameManager.isTutorialActive);
        // The true argument also counts inactive nodes, so every map node must have exactly one
        // NodeController.
        Assert.Equal(GameManager.mapNodes.Count, Map.worldSpaceCanvas.GetComponentsInChildren<NodeController>(true).Length);
        Assert.Equal(GameManager.startNode, Map.actualNode.id);
        Character player = GameManager.characters.Single(c => c.isPlayer);
        // The player's map token sits exactly on the start node.
        Assert.Equal(Node(GameManager.startNode).transform.position, player.playerObj.transform.position);
        Assert.True(Node(GameManager.startNode).currentNode);
        // Assert.Equal on sequences checks order, so the places must appear in this child order.
        Assert.Equal(new[] { "place_forest", "place_ruins" }, Map.placesCanvas.GetComponentsInChildren<PlacesController>().Select(p => p.placeId));
        // The bar lists the player's card first, then Jerome's.
        Assert.Equal(new[] { player.characterMapObj, GameManager.characters.Single(c => c.id == "Jerome").characterMapObj }, Map.charactersBar.GetComponentsInChildren<CharacterMapController>().Select(c => c.gameObject));
        Assert.Equal(GameManager.startingFood.ToString(), Map.foodImage.GetComponentInChildren<Text>().text);
        // The starting kit puts the leather jacket in the Armor slot and leaves every slot whose
        // name starts with Weapon empty.
        Assert.Equal("item_leatherJacket", player.inventory.Single(i => i.currentSlot == "Armor").id);
        Assert.DoesNotContain(player.inventory, i => i.currentSlot.StartsWith("Weapon"));
        Assert.Empty(Host.Errors);

        // The tutorial's node is left behind: walking back to it arrives and pays food.
        Assert.False(Node(GameManager.startTutorialNode).currentNode);
        Travel(GameManager.startTutorialNode);
        // One trip costs exactly one movingCost of food.
        Assert.Equal(GameManager.startingFood - GameManager.movingCost, Food);
    }

    /// <summary>
    /// The current quantity of item_food, read again on each access.
    /// </summary>
    private static int Food { get { return GameManager.GetItemQuantity("item_food"); } }

    [Fact]
    public void TravelPaysFoodCountsDownAndPlaysTheNodesEvents()
    {
        // Conversations are registered under an EN/ prefix, while GameManager.actualDialogue later
        // holds the name without it.
        foreach (string c in new[] { "Events/Arrival Junkyard", "Quests/Supplies Windmill", "Events/Casual" })
            DialogueManager.AddConversation("EN/" + c);
        NewGame();
        // Puts quest_supplies in state 1 so its phase can fire when the party reaches node 4.
        GameManager.ChangeQuestState("quest_supplies", 1);
        MapPlace forest = GameManager.mapNodes.Single(n => n.id == 2).MapPlaces.Single(p => p.id == "place_forest");
        // Both respawn counters start at 2 so one trip shows a drop to 1. After several trips they
        // sit at 0, so the count does not go below 0.
        forest.timeRespawn = 2;
        Trader trader = GameManager.traders.Single();
        trader.timeRespawn = 2;
        // The casual event starts its count at 2: the trips to node 3 and node 4 bring stepNumber
        // to 0, and the trip after that plays the event and removes it.
        GameManager.casualEvents.Add(new CasualEvent("Events/Casual", 2));
        // Baseline food after the new game, used for all later food checks.
        int food = Food;

        Travel(3);
        Assert.False(Node(2).currentNode);
        Assert.True(Node(3).currentNode);
        Assert.True(GameManager.mapNodes.Single(n => n.id == 3).visitedNode);
        // Arriving at node 3 activates its neighbour, node 4, so that node can be travelled to
        // next.
        Assert.True(Node(4).active);
        Assert.Equal(food - GameManager.movingCost, Food);
        Assert.Equal(1, forest.timeRespawn);
        Assert.Equal(1, trader.timeRespawn);
        Assert.Equal("Events/Arrival Junkyard", GameManager.actualDialogue);
        PlayConversation();
        // The entering dialogue is cleared once it has played, so a later arrival does not replay
        // it.
        Assert.Equal(string.Empty, GameManager.mapNodes.Single(n => n.id == 3).enteringDialog);
        // The places panel now shows the new node's places in place of the start node's.
        Assert.Equal(new[] { "place_junkyard", "place_ammo_nation" }, Map.placesCanvas.GetComponentsInChildren<PlacesController>().Select(p => p.placeId));

        // The quest phase that targets the node plays its dialogue and moves on; the casual event waits.
        Travel(4);
        Assert.Equal("Quests/Supplies Windmill", GameManager.actualDialogue);
        Assert.Equal("supplies_2", GameManager.quests.Single(q => q.id == "quest_supplies").currentPhaseId);
        PlayConversation();
        Assert.Equal(0, GameManager.casualEvents.Single().stepNumber);

        // Food under the threshold warns; the casual event becomes the node's entering dialogue.
        Travel(3);
        // Three trips so far, each costing movingCost.
        Assert.Equal(food - 3 * GameManager.movingCost, Food);
        // The low-food warning is found by the localized title in its first text row.
        Assert.Contains(Map.notificationContainer.GetComponentsInChildren<NotificationController>(), n => n.firstTxtRow.GetComponent<Text>().text == GameManager.GetLocalizedString("string_alertOutOfFoodTitle"));
        Assert.Equal("Events/Casual", GameManager.actualDialogue);
        Assert.Empty(GameManager.casualEvents);
        PlayConversation();
        // Waits timeHidingAlert scaled by 60 host frames, plus 2 spare frames, so the alert's hide
        // delay has passed.
        Host.Frames((int)(GameManager.timeHidingAlert * 60) + 2);
        Assert.Empty(Map.notificationContainer.GetComponentsInChildren<NotificationController>());

        // With no food every present character starves; food stays at 0.
        GameManager.items.Single(i => i.id == "item_food").quantity = 0;
        // Food was set to 0 directly, so both of the next trips starve the party.
        Character player = GameManager.characters.Single(c => c.isPlayer);
        float hp = player.actualHp;
        Travel(4);
        Travel(2);
        // At node 2, only place_ruins is marked as a quest target.
        Assert.Equal(new[] { "place_ruins" }, Map.placesCanvas.GetComponentsInChildren<PlacesController>().Where(p => p.questTarget).Select(p => p.placeId));
        Assert.Equal(0, Food);
        // Each of the two trips deals starvingDamage to the player.
        Assert.Equal(hp - 2 * GameManager.starvingDamage, player.actualHp);
        Assert.Equal(0, forest.timeRespawn);
        // With its respawn counter at 0, the forest shows again among node 2's places.
        Assert.Contains("place_forest", Map.placesCanvas.GetComponentsInChildren<PlacesController>().Select(p => p.placeId));

        // At 0 total hp the game is over.
        foreach (Character c in GameManager.characters.Where(c => c.isPresent)) c.actualHp = GameManager.starvingDamage;
        // Each present character now holds exactly starvingDamage hp, so one more starving trip
        // brings total hp to 0.
        Travel(4);
        Assert.True(GameManager.gameOver);
        Assert.Equal("GameOver", SceneManager.GetActiveScene().name);
        Assert.Equal("GameOver", GameManager.actualScene);
    }

    /// <summary>
    /// Types the command into the console field, including when that field is inactive, and submits
    /// it through TestConsoleText. Every command checked here, malformed ones included, must leave
    /// the field empty.
    /// </summary>
    private static void Console(string command)
    {
        InputField input = Map.console.GetComponentInChildren<InputField>(true);
        input.text = command;
        Map.TestConsoleText();
        Assert.Equal(string.Empty, input.text);
    }

    /// <summary>
    /// Lets pending scene loads finish for one frame, then unloads every scene but MainGame. ToList
    /// takes a snapshot before unloading begins. Both SceneManager's active scene and
    /// GameManager.actualScene are reset, since the game tracks the scene separately.
    /// </summary>
    private static void BackToMap()
    {
        Host.Frame();
        foreach (string scene in Host.LoadedScenes.Where(s => s != "MainGame").ToList()) SceneManager.UnloadSceneAsync(scene);
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainGame"));
        GameManager.actualScene = "MainGame";
    }

    /// <summary>
    /// Checks that one frame later both the active scene and GameManager.actualScene name the
    /// expected scene, then returns to the map.
    /// </summary>
    private static void Opened(string scene)
    {
        Host.Frame();
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
        Assert.Equal(scene, GameManager.actualScene);
        BackToMap();
    }

    [Fact]
    public void MapToolsKeysConsoleAndNotifications()
    {
        NewGame();
        Character player = GameManager.characters.Single(c => c.isPlayer);
        CharacterMapController card = player.characterMapObj.GetComponent<CharacterMapController>();
        int medicines = GameManager.GetItemQuantity("item_medicines");
        card.UseMedkit();
        // At full hp a medkit is refused and costs nothing.
        Assert.Equal(medicines, GameManager.GetItemQuantity("item_medicines"));
        player.actualHp = player.hp - 25;
        card.UseMedkit();
        // From 25 below max, one medkit heals 20 (hp - 25 becomes hp - 5) and spends one medicine.
        Assert.Equal(player.hp - 5, player.actualHp);
        Assert.Equal(medicines - 1, GameManager.GetItemQuantity("item_medicines"));
        GameManager.items.Single(i => i.id == "item_medicines").quantity = 0;
        card.UseMedkit();
        // With no medicines left, the hp stays unchanged.
        Assert.Equal(player.hp - 5, player.actualHp);
        Host.Frame();
        // The medicines counter only shows the new value after a frame.
        Assert.Equal("0", Map.medicinesImage.GetComponentInChildren<Text>().text);

        // I, C and J open Inventory, CharacterCreation and Diary in turn. Each scene gets an empty
        // setup before its key is pressed.
        foreach (var key in new[] { KeyCode.I, KeyCode.C, KeyCode.J })
        {
            OnScene(key == KeyCode.I ? "Inventory" : key == KeyCode.C ? "CharacterCreation" : "Diary", () => { });
            Host.Press(key);
            Host.Frame();
            Opened(key == KeyCode.I ? "Inventory" : key == KeyCode.C ? "CharacterCreation" : "Diary");
        }
        Assert.Equal(0, GameManager.actualInventoryMode);
        Assert.Equal(player.id, GameManager.actualInventoryCharacterId);
        card = player.characterMapObj.GetComponent<CharacterMapController>();
        card.OpenPersonalInventory();
        Opened("Inventory");
        card.OpenDiary();
        Opened("Diary");
        card.OpenSkills();
        Opened("CharacterCreation");
        DialogueManager.AddConversation("EN/Party/Jerome");
        GameManager.characters.Single(c => c.id == "Jerome").characterMapObj.GetComponent<CharacterMapController>().OpenPersonalDialogue();
        // Jerome's card opens his personal party conversation.
        Assert.Equal("Party/Jerome", GameManager.actualDialogue);
        Opened("Dialogue");

        // Left Control is held while Backslash is pressed, which opens the console.
        Host.Hold(KeyCode.LeftControl, true);
        Host.Press(KeyCode.Backslash);
        Host.Frame();
        Host.Hold(KeyCode.LeftControl, false);
        Assert.True(Map.activeConsole);
        Assert.True(Map.console.activeSelf);
        Host.Press(KeyCode.J);
        Host.Frame();
        // While the console is open, J types into it instead of opening the diary.
        Assert.Equal("MainGame", GameManager.actualScene);

        Console("startdialogueevent Events/Lost Traveller");
        // Console events start as dialogue type 1, cutscenes as type 2.
        Assert.Equal(1, GameManager.actualDialogueType);
        Assert.Equal("Events/Lost Traveller", GameManager.actualDialogue);
        Opened("Dialogue");
        Console("startdialoguecutscene Ending");
        Assert.Equal(2, GameManager.actualDialogueType);
        Opened("Dialogue");
        Console("startfight enemy_wolves");
        Assert.Equal("enemy_wolves", GameManager.actualFightId);
        // A fight started from the console is not flagged as coming from an event.
        Assert.False(GameManager.actualFightIsFromEvent);
        Opened("Fights");
        Console("opentrade trader_junkyard");
        // A trade opens the inventory in mode 4 for that trader.
        Assert.Equal(4, GameManager.actualInventoryMode);
        Assert.Equal("trader_junkyard", GameManager.actualTraderId);
        Opened("Inventory");
        Console("savegame");
        // savegame and loadgame both open LoadSave and differ only in the saving flag.
        Assert.True(GameManager.saving);
        Opened("LoadSave");
        Console("loadgame");
        Assert.False(GameManager.saving);
        Opened("LoadSave");
        Console("autosavegame");
        // autosavegame writes slot 1's file and names slot 0 Autosave, without leaving MainGame.
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dataPath, "saveSlot1.dat")));
        Assert.Equal("Autosave", GameManager.slotsName[0]);
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);

        int cloth = GameManager.GetItemQuantity("item_cloth");
        Console("additem item_cloth 3");
        Console("additem item_cloth");
        Console("additem item_cloth many");
        // The three commands add 5 in all. With 3 from the first, the bare command and the
        // non-numeric amount together add 2.
        Assert.Equal(cloth + 5, GameManager.GetItemQuantity("item_cloth"));
        Console("addpartymember Demetra");
        Assert.True(GameManager.characters.Single(c => c.id == "Demetra").isPresent);
        Console("removepartymember Jerome");
        Assert.False(GameManager.characters.Single(c => c.id == "Jerome").isPresent);
        Console("healpartymember all -500");
        // Healing is clamped: -500 leaves the player at 0 hp, and 500 stops at Demetra's max hp.
        Assert.Equal(0f, player.actualHp);
        Console("healpartymember player 7");
        Assert.Equal(7f, player.actualHp);
        Console("healpartymember Demetra 500");
        Assert.Equal(GameManager.characters.Single(c => c.id == "Demetra").hp, GameManager.characters.Single(c => c.id == "Demetra").actualHp);
        Console("giveresources");
        Assert.Equal(9000, GameManager.GetItemQuantity("item_food"));
        Assert.Equal(500, GameManager.GetItemQuantity("item_medicines"));
        // The ambient track still plays, so a new track fades in after it.
        AudioClip track = new AudioClip();
        Host.SetClipLength(track, 60f);
        Host.Register("Audio/Soundtrack/Theme", track);
        // Before the command, the music speaker's last one-shot is the first ambient clip.
        Assert.Same(Map.ambient[0], Host.LastOneShot(Map.musicSpeaker));
        Console("playtrack Theme");
        Host.Frames(60);
        Assert.Same(Map.ambient[0], Host.LastOneShot(Map.musicSpeaker));
        // After 60 frames the old clip is still the last one-shot, and the volume is fading
        // between 0.01 and 60% of the game volume.
        Assert.InRange(Map.musicSpeaker.volume, 0.01f, GameManager.volume * 0.6f);
        Host.Frames(70);
        Assert.Same(track, Host.LastOneShot(Map.musicSpeaker));
        // After 70 more frames the new clip has started at full game volume.
        Assert.Equal(GameManager.volume, Map.musicSpeaker.volume);
        Console("resetach");
        Console("fullparty Demetra");
        // The argument matters: with Demetra, Fang stays absent, while with Jerome every
        // non-player becomes present.
        Assert.False(GameManager.characters.Single(c => c.id == "Fang").isPresent);
        Console("fullparty Jerome");
        Assert.True(GameManager.characters.Where(c => !c.isPlayer).All(c => c.isPresent));
        Host.Frame();
        // The bar then holds seven character cards.
        Assert.Equal(7, Map.charactersBar.GetComponentsInChildren<CharacterMapController>().Length);
        Assert.Equal("9000", Map.foodImage.GetComponentInChildren<Text>().text);

        // Notifications show their icons and hide after timeHidingAlert.
        Map.CreateNotification("First", "Start", "End", false, new System.Collections.Generic.List<object> { GameManager.items[0], player, "ignored" });
        NotificationController note = Map.notificationContainer.GetComponentsInChildren<NotificationController>().Last();
        Assert.Equal("First", note.firstTxtRow.GetComponent<Text>().text);
        Assert.Equal("End", note.secondTxtRowEnding.GetComponent<Text>().text);
        // Of the three icon sources, only the item and the character give an icon, so the string
        // adds none.
        Assert.Equal(2, note.iconsContainer.transform.childCount);
        Assert.StartsWith("Notification(", note.name);
        Host.Frames((int)(GameManager.timeHidingAlert * 60) + 2);
        // Unity's overloaded == reports a destroyed object as null, so this checks that the
        // notification was destroyed.
        Assert.True(note == null);
    }

    /// <summary>
    /// Single throws if no place, or more than one, has the id, so a missing place fails the test
    /// at once.
    /// </summary>
    private static PlacesController Place(string id)
    {
        return Map.placesCanvas.GetComponentsInChildren<PlacesController>().Single(p => p.placeId == id);
    }

    [Fact]
    public void HuntingAndScavengingRunTheWorkThenAnOutcome()
    {
        foreach (string c in new[] { "Tutorial/Hunting", "Tutorial/Scavenging" }) DialogueManager.AddConversation("EN/" + c);
        NewGame();
        OnScene("HuntingScavenging", FillHuntingScavenging);
        OnScene("Inventory", () => { });
        MapPlace forest = Map.actualNode.MapPlaces.Single(p => p.id == "place_forest");

        Place("place_forest").SelectPlace();
        // Selecting a place records it as MapManager.actualPlace before the panel scene loads.
        Assert.Equal("place_forest", Map.actualPlace.id);
        Host.Frame();
        HuntScavengeManager hs = GameManager.huntScavengeManager;
        Assert.Equal(GameManager.GetLocalizedString("string_place_forest"), hs.titleText.GetComponent<Text>().text);
        Assert.Equal(forest.loot, (int)hs.lootSlider.GetComponent<Slider>().value);
        Assert.Equal("Tutorial/Hunting", GameManager.actualDialogue);
        // Playing the hunting tutorial clears tutorialHunting, so it does not play again.
        Assert.False(GameManager.tutorialHunting);
        PlayConversation();

        // The bar runs over workTime, then the rolls: no chance event (roll above skill x 10), no danger: loot.
        SetRolls(50, 99);
        hs.StartProgressBar();
        Assert.True(hs.bar.activeSelf);
        Assert.False(hs.buttons.activeSelf);
        Host.Frames(30);
        // Halfway through the work time the bar is about half full, checked to one decimal place.
        Assert.Equal(0.5f, hs.bar.GetComponentInChildren<Image>().fillAmount, 1);
        Host.Frames(40);
        Assert.Equal("Inventory", SceneManager.GetActiveScene().name);
        Assert.Equal(1, GameManager.actualInventoryMode);
        Assert.Equal(GameManager.timeRespawnHunt, forest.timeRespawn);
        // A looted place gets the hunt respawn time and drops off the places panel.
        Assert.DoesNotContain("place_forest", Map.placesCanvas.GetComponentsInChildren<PlacesController>().Select(p => p.placeId));
        BackToMap();

        // Scavenging: a roll within the chance threshold starts the chance event (type 4).
        Place("place_ruins").SelectPlace();
        Host.Frame();
        Assert.Equal("Tutorial/Scavenging", GameManager.actualDialogue);
        PlayConversation();
        // Scavenging starts through StartPlace, and the chance roll of 5 falls within its
        // threshold.
        SetRolls(5, 99, 0);
        GameManager.huntScavengeManager.StartPlace();
        Assert.Equal("Events/Hidden Cache", GameManager.actualDialogue);
        Assert.Equal(4, GameManager.actualDialogueType);
        BackToMap();

        // A danger roll at or under the danger threshold starts the danger event (type 1).
        MapPlace ruins = Map.actualNode.MapPlaces.Single(p => p.id == "place_ruins");
        // The ruins' respawn is reset and the panel scene is loaded by hand, because the place was
        // just used.
        ruins.timeRespawn = 0;
        SetDanger(ruins, 3);
        GameManager.actualScene = "HuntingScavenging";
        SceneManager.LoadScene("HuntingScavenging", LoadSceneMode.Additive);
        Host.Frame();
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("HuntingScavenging"));
        SetRolls(99, 3, 0);
        GameManager.huntScavengeManager.StartPlace();
        // Scavenging keeps the raw danger of 3, so a danger roll of 3 is at the threshold and
        // triggers the event.
        Assert.Equal(3, ruins.thresholdDanger);
        Assert.Equal("Events/Raiders Ambush", GameManager.actualDialogue);
        Assert.Equal(1, GameManager.actualDialogueType);
        BackToMap();

        // Escape closes the panel.
        GameManager.actualScene = "HuntingScavenging";
        SceneManager.LoadScene("HuntingScavenging", LoadSceneMode.Additive);
        Host.Frame();
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("HuntingScavenging"));
        Host.Press(KeyCode.Escape);
        Host.Frame();
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("HuntingScavenging", Host.LoadedScenes);
    }

    private static void SetDanger(MapPlace place, int danger)
    {
        // Setting the minimum and maximum to the same value fixes the danger instead of leaving a
        // range.
        place.dangerMax = danger;
        place.dangerMin = danger;
    }

    [Fact]
    public void ChanceAndDangerThresholds()
    {
        NewGame();
        OnScene("HuntingScavenging", FillHuntingScavenging);
        OnScene("Inventory", () => { });
        Character player = GameManager.characters.Single(c => c.isPlayer);
        // With hunt skill 3 the thresholds below work out to 3 x 10 = 30 for chance and 20 - 3 x 5
        // = 5 for danger.
        player.Skills.Single(s => s.id == "skill_hunt").skillLevel = 3;
        Map.actualPlace = Map.actualNode.MapPlaces.Single(p => p.id == "place_forest");
        SetDanger(Map.actualPlace, 20);
        // The hunting tutorial is marked done, so StartPlace goes straight to the rolls.
        GameManager.tutorialHunting = false;
        GameManager.actualScene = "HuntingScavenging";
        SceneManager.LoadScene("HuntingScavenging", LoadSceneMode.Additive);
        Host.Frame();

        // Mode 1: skill x 10 for chance, danger less skill x 5 for danger, each roll at or under.
        SetRolls(30, 99, 0);
        // A chance roll of 30 equals the threshold of 30, so the chance event plays.
        GameManager.huntScavengeManager.StartPlace();
        Assert.Equal(30, Map.actualPlace.thresholdChance);
        Assert.Equal(5, Map.actualPlace.thresholdDanger);
        Assert.Equal("Events/Lost Traveller", GameManager.actualDialogue);
        GameManager.actualDialogue = string.Empty;
        SetRolls(31, 5, 0);
        GameManager.huntScavengeManager.StartPlace();
        // A chance roll of 31 misses, and a danger roll of 5 equals the threshold, so the danger
        // event plays.
        Assert.Equal("Events/Wolves Attack", GameManager.actualDialogue);
        GameManager.actualDialogue = string.Empty;
        SetRolls(31, 6);
        GameManager.huntScavengeManager.StartPlace();
        Assert.Equal(string.Empty, GameManager.actualDialogue);
        // When both rolls miss, no dialogue starts and the loot opens in inventory mode 1.
        Assert.Equal(1, GameManager.actualInventoryMode);

        // Mode 2 keeps the raw danger; mode 3 always has its danger.
        Map.actualPlace = Map.actualNode.MapPlaces.Single(p => p.id == "place_ruins");
        SetDanger(Map.actualPlace, 20);
        player.Skills.Single(s => s.id == "skill_scavenging").skillLevel = 3;
        SetRolls(31, 20, 0);
        GameManager.huntScavengeManager.StartPlace();
        // Even with scavenging skill 3, the threshold stays at the raw danger of 20, so a roll of
        // 20 triggers the ambush.
        Assert.Equal(20, Map.actualPlace.thresholdDanger);
        Assert.Equal("Events/Raiders Ambush", GameManager.actualDialogue);
        GameManager.actualDialogue = string.Empty;
        Map.actualPlace = Map.actualNode.MapPlaces.Single(p => p.id == "place_bunker");
        SetRolls(99, 99, 0);
        GameManager.huntScavengeManager.StartPlace();
        // The bunker triggers its danger event even on rolls of 99.
        Assert.Equal("Events/Raiders Ambush", GameManager.actualDialogue);
    }

    private static void FillSettlements()
    {
        // Builds the settlements scene's manager with its camera, tooltip setup and eight place
        // canvases. Each canvas is made with false as Make's last argument, and the test expects
        // only the chosen place's canvas to become active.
        SettlementsManager sm = Make("SettlementsManager").AddComponent<SettlementsManager>();
        sm.localCamera = Make("SettlementsCamera");
        sm.windTowerCanvas = Make("Wind", null, false);
        sm.junkyardCanvas = Make("Junkyard", null, false);
        sm.gardenCanvas = Make("Garden", null, false);
        sm.ammoNationCanvas = Make("AmmoNation", null, false);
        sm.morganCanvas = Make("Morgan", null, false);
        sm.edenCanvas = Make("Eden", null, false);
        sm.templeCanvas = Make("Temple", null, false);
        sm.peopleCanvas = Make("People", null, false);
        sm.tooltipPrefab = TooltipPrefab();
        sm.tooltipParent = Make("SettlementTooltips");
    }

    [Fact]
    public void SettlementsOpenThePlacesPanelAndItsDialogues()
    {
        DialogueManager.AddConversation("EN/Settlements/Junkyard Gate");
        NewGame();
        OnScene("SettlementsPanels", FillSettlements);
        foreach (string c in new[] { "Arrival Junkyard" }) DialogueManager.AddConversation("EN/Events/" + c);
        Travel(3);
        PlayConversation();

        // A place with an entering dialogue plays it once and hides.
        Place("place_junkyard").SelectPlace();
        Assert.Equal("Settlements/Junkyard Gate", GameManager.actualDialogue);
        PlayConversation();
        // After its gate conversation the junkyard is marked hidden with hiddenPlace set to 1.
        Assert.Equal(1, Map.actualPlace.hiddenPlace);

        Place("place_ammo_nation").SelectPlace();
        Host.Frame();
        Assert.Equal("SettlementsPanels", SceneManager.GetActiveScene().name);
        SettlementsManager sm = Object.FindObjectOfType<SettlementsManager>();
        Assert.True(sm.ammoNationCanvas.activeSelf);
        // Only the selected settlement's canvas is shown.
        Assert.False(sm.junkyardCanvas.activeSelf);
        GameManager.actualDialogue = null;
        sm.StartDialogue(string.Empty);
        // An empty conversation name starts nothing, so actualDialogue stays null.
        Assert.Null(GameManager.actualDialogue);
        sm.StartDialogue("Settlements/Ammo Shop");
        Assert.Equal("Settlements/Ammo Shop", GameManager.actualDialogue);
        // The Dialogue scene opened by StartDialogue is unloaded first, so CloseScene can return
        // straight to the map.
        SceneManager.UnloadSceneAsync("Dialogue");
        sm.CloseScene();
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Assert.Equal("MainGame", GameManager.actualScene);
        Assert.DoesNotContain("SettlementsPanels", Host.LoadedScenes);
    }

    private static void FillDiary()
    {
        // Builds the diary scene: the manager, a quest panel, a tooltip text, and a quest prefab.
        // The prefab holds a QuestController, texts named QuestName and QuestPhase, and a RawImage
        // used as the selection highlight.
        DiaryManager dm = Make("DiaryManager").AddComponent<DiaryManager>();
        dm.localCamera = Make("DiaryCamera");
        dm.questPanel = Make("Quests");
        dm.questTooltip = MakeText("QuestTooltip");
        GameObject quest = Make("Quest");
        quest.AddComponent<QuestController>();
        MakeText("QuestName", quest);
        MakeText("QuestPhase", quest);
        Make("SelectedTexture", quest).AddComponent<RawImage>();
        dm.questPrefab = Host.Asset(quest);
    }

    [Fact]
    public void DiaryListsQuestsInProgressAndShowsThePhase()
    {
        NewGame();
        OnScene("Diary", FillDiary);
        GameManager.ChangeQuestState("quest_supplies", 1);
        GameManager.ChangeQuestState("quest_eden", 1);
        // A quest in state 2 counts as done and must not be listed.
        GameManager.quests.Add(new Quest { id = "quest_done", state = 2 });
        Host.Press(KeyCode.J);
        Host.Frames(3);
        DiaryManager dm = GameManager.diaryManager;
        QuestController[] quests = dm.questPanel.GetComponentsInChildren<QuestController>();
        // Only the quests in state 1 are listed, in the order they were started.
        Assert.Equal(new[] { "quest_supplies", "quest_eden" }, quests.Select(q => q.quest.id));
        Assert.Equal(GameManager.GetLocalizedString("string_quest_supplies_1"), quests[0].gameObject.GetComponentsInChildren<Text>().Single(t => t.name == "QuestPhase").text);
        quests[0].ClickOnQuest();
        // The selected quest's highlight goes to alpha 0.5 and the tooltip shows its current
        // phase's description.
        Assert.Equal(0.5f, quests[0].GetComponentInChildren<RawImage>().color.a);
        Assert.Equal(GameManager.GetLocalizedString("string_quest_supplies_1_desc"), dm.questTooltip.GetComponent<Text>().text);
        quests[1].ClickOnQuest();
        // Selecting another quest clears the first highlight to alpha 0.
        Assert.Equal(0f, quests[0].GetComponentInChildren<RawImage>().color.a);
        Assert.Equal(0.5f, quests[1].GetComponentInChildren<RawImage>().color.a);
        Assert.Equal(GameManager.GetLocalizedString("string_quest_eden_1_desc"), dm.questTooltip.GetComponent<Text>().text);

        Host.Press(KeyCode.Escape);
        Host.Frame();
        Assert.DoesNotContain("Diary", Host.LoadedScenes);
        // Escape closes the diary and hands the scene back to MainGame.
        Assert.Equal("MainGame", GameManager.actualScene);
    }

    [Fact]
    public void LeavingTheMapAsksFirst()
    {
        NewGame();
        Map.GoToMainMenu(false);
        Host.Frame();
        // Leaving without saving first asks through the box_exitNoSaveGame message box.
        Assert.Equal("box_exitNoSaveGame", GameManager.actualMessageBox);
        Assert.Equal("MessageBox", SceneManager.GetActiveScene().name);
        // Button 0 cancels: the box unloads and the map stays.
        GameManager.ResolveMessageBox(0);
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("MessageBox", Host.LoadedScenes);
        Map.GoToMainMenu(false);
        Host.Frame();
        OnScene("MainMenu", FillMainMenu);
        // Button 1 confirms: the game ends and only the main menu remains loaded.
        GameManager.ResolveMessageBox(1);
        Assert.False(GameManager.inGame);
        Host.Frame();
        Assert.Equal(new[] { "MainMenu" }, Host.LoadedScenes);
        Assert.Equal("MainMenu", GameManager.actualScene);
    }
}
