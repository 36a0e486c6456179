/*
 * Drives the game through its conversations with xUnit. Each test starts a new game, registers
 * fillers with OnScene for the scenes it will reach, and then starts conversations directly or
 * through Talk, calling the functions a conversation registers in Lua. Scene loads and unloads
 * take effect only when Host.Frame runs, so each step that changes scene is followed by frames
 * before the active scene, the loaded scenes or the panels are checked. GameManager,
 * DialogueManager, Lua and the Steam statistics are reached statically, so settings such as the
 * language and useSteam carry from one step into the next.
 */
using System.Linq;
using PixelCrushers.DialogueSystem;
using StandIn;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class DialogueTests : GameTest
{
    /// <summary>
    /// Shortcut to the dialogue functions object, which owns the dialogue, event and cutscene
    /// panels and the image slots checked below.
    /// </summary>
    private static DialogueFunctions Df { get { return GameManager.dialogueFunctions; } }

    /// <summary>
    /// Reads the first text row of the last notification under the map's container, taken as the
    /// newest; callers check it right after a Lua call, relying on that call's notification being
    /// last.
    /// </summary>
    private static string LastNotification()
    {
        return GameManager.mapManager.notificationContainer.GetComponentsInChildren<NotificationController>().Last().firstTxtRow.GetComponent<Text>().text;
    }

    [Fact]
    public void ConversationsStartUnderTheLanguageAndRunThePendingActivity()
    {
        NewGame();
        // Fillers are registered before any conversation opens these scenes, so the scenes have
        // content once their load completes on a frame.
        OnScene("Inventory", FillInventory);
        OnScene("Fights", FillFights);
        OnScene("MainMenu", FillMainMenu);
        // The trading and fight tutorials are switched off before a conversation opens either
        // scene.
        GameManager.tutorialTrading = GameManager.tutorialFights = false;

        // Language 1 makes StartDialogue look for the conversation under the IT folder; later,
        // with language 0, the EN folder is used.
        GameManager.SetLanguage(1);
        DialogueManager.AddConversation("IT/Events/Greeting");
        // Type 0 is expected to show the dialogue panel and hide the event panel; type 3, below,
        // shows the event panel.
        GameManager.StartDialogue("Events/Greeting", 0);
        // The Dialogue scene load queued by StartDialogue completes at the start of this frame.
        Host.Frame();
        Assert.Equal("Dialogue", SceneManager.GetActiveScene().name);
        Assert.Equal("IT/Events/Greeting", DialogueManager.lastConversationStarted);
        Assert.True(Df.dialogueUI.activeSelf);
        Assert.False(Df.eventUI.activeSelf);
        Assert.Same(Df.dialogueUI.GetComponent<UnityUIDialogueUI>(), DialogueManager.DialogueUI);
        // A variable set during the conversation must reach the save data once it stops, and the
        // functions it registered in Lua, such as AddItem, must be gone again.
        DialogueLua.SetVariable("greeted", 1);
        DialogueManager.StopConversation();
        Host.Frame();
        Assert.Contains("greeted", GameManager.dialogueSystemSaveData);
        Assert.False(Lua.IsRegistered("AddItem"));
        // One frame after stopping, MainGame is active again and Dialogue is unloaded.
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("Dialogue", Host.LoadedScenes);

        // Without a localized entry the bare name plays; the saved variables come back.
        DialogueLua.SetVariable("greeted", 0);
        DialogueManager.AddConversation("Events/Old Friend");
        GameManager.StartDialogue("Events/Old Friend", 3);
        Host.Frame();
        Assert.Equal("Events/Old Friend", DialogueManager.lastConversationStarted);
        Assert.True(Df.eventUI.activeSelf);
        // Worked case: greeted was set to 0 just before the start and the save held 1, so reading
        // "1" shows that the saved variables were loaded when the conversation began.
        Assert.Equal("1", DialogueLua.GetVariable("greeted"));
        // The language goes back to 0 while this conversation still runs, so the conversations
        // that follow use the EN folder.
        GameManager.SetLanguage(0);
        DialogueManager.StopConversation();
        Host.Frame();

        // A trade, a fight, then the end.
        Talk("Events/Trader", () => Lua.Call("OpenTrade", "trader_junkyard"));
        // OpenTrade is expected to leave the Inventory scene active in mode 4; the return to
        // hunting and scavenging below gives mode 2 instead.
        Assert.Equal("Inventory", SceneManager.GetActiveScene().name);
        Assert.Equal(4, GameManager.actualInventoryMode);
        GameManager.inventoryManager.CloseScene(true);
        Talk("Events/Wolves", () => Lua.Call("StartFight", "ambush", "enemy_wolves"));
        Assert.Equal("Fights", SceneManager.GetActiveScene().name);
        Assert.Equal("enemy_wolves", GameManager.actualFightId);
        // A fight started from Lua here is expected not to count as coming from an event.
        Assert.False(GameManager.actualFightIsFromEvent);
        // The fight is not played: Fights is unloaded at once and MainGame made active, and
        // SetActiveScene would throw if MainGame had not stayed loaded under the fight.
        SceneManager.UnloadSceneAsync("Fights");
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainGame"));
        // The ruins are made the current place before ReturnToActivity sends the party back to
        // hunting and scavenging.
        GameManager.mapManager.actualPlace = GameManager.mapManager.actualNode.MapPlaces.Single(p => p.id == "place_ruins");
        Talk("Events/Back to Work", () => Lua.Call("ReturnToActivity", "HuntingScavenging"));
        Assert.Equal("Inventory", SceneManager.GetActiveScene().name);
        Assert.Equal(2, GameManager.actualInventoryMode);
        GameManager.inventoryManager.CloseScene(false);
        // TheEnd with "Ending" is expected to start EN/Ending under language 0, with the cutscene
        // panel shown, one frame after the Talk.
        DialogueManager.AddConversation("EN/Ending");
        Talk("Events/Last Words", () => Lua.Call("TheEnd", "Ending"), false);
        Host.Frame();
        Assert.Equal("EN/Ending", DialogueManager.lastConversationStarted);
        Assert.True(Df.cutsceneUI.activeSelf);
        DialogueManager.StopConversation();
        // Two frames after the ending stops, only MainMenu is loaded and the credits are open.
        Host.Frame();
        Host.Frame();
        Assert.Equal(new[] { "MainMenu" }, Host.LoadedScenes);
        Assert.True(GameManager.mainMenuManager.openedCredits);
    }

    [Fact]
    public void AChanceEventChainsItsDangerEventThenTheLoot()
    {
        // Both conversations of the chain are added under the EN folder, which the names checked
        // below carry.
        foreach (string c in new[] { "Events/Hidden Cache", "Events/Raiders Ambush" }) DialogueManager.AddConversation("EN/" + c);
        NewGame();
        OnScene("HuntingScavenging", FillHuntingScavenging);
        OnScene("Inventory", FillInventory);
        GameManager.tutorialScavenging = GameManager.tutorialInventory = false;
        // Selecting the ruins on the places canvas, plus one frame, sets up the place whose start
        // is rolled below.
        GameManager.mapManager.placesCanvas.GetComponentsInChildren<PlacesController>().Single(p => p.placeId == "place_ruins").SelectPlace();
        Host.Frame();
        // Fixes the coming rolls to 5, 1 and 0. With them, starting the place is expected to open
        // Hidden Cache before HuntingScavenging loads, and its end to chain Raiders Ambush.
        SetRolls(5, 1, 0);
        GameManager.huntScavengeManager.StartPlace();
        Host.Frame();
        Assert.DoesNotContain("HuntingScavenging", Host.LoadedScenes);
        Assert.True(Df.eventUI.activeSelf);
        Assert.Equal("EN/Events/Hidden Cache", DialogueManager.lastConversationStarted);
        DialogueManager.StopConversation();
        Host.Frame();
        Host.Frame();
        Assert.Equal("EN/Events/Raiders Ambush", DialogueManager.lastConversationStarted);
        // Dialogue type 1 is expected for the chained danger conversation.
        Assert.Equal(1, GameManager.actualDialogueType);
        DialogueManager.StopConversation();
        // After the danger event stops, two frames bring the loot up in the Inventory scene in
        // mode 2.
        Host.Frames(2);
        Assert.Equal("Inventory", SceneManager.GetActiveScene().name);
        Assert.Equal(2, GameManager.actualInventoryMode);
    }

    [Fact]
    public void TheRegisteredFunctionsChangeTheGame()
    {
        NewGame();
        // Host.Register puts assets under resource paths. The texture widths decide the border:
        // the 800-wide image gets the big border, the 550-wide one the medium border.
        Host.Register("Textures/Dialogue/Backgrounds/Ruins", new Texture2D());
        Texture2D face = new Texture2D { width = 800 }, portrait = new Texture2D { width = 550 };
        Host.Register("Textures/Dialogue/Images/Face", face);
        Host.Register("Textures/Dialogue/Images/Portrait", portrait);
        AudioClip theme = new AudioClip(), shot = new AudioClip();
        Host.Register("Audio/Soundtrack/Theme", theme);
        Host.Register("Audio/SFX/Shot", shot);
        MapManager map = GameManager.mapManager;
        map.actualPlace = map.actualNode.MapPlaces.Single(p => p.id == "place_ruins");
        Character player = GameManager.characters.Single(c => c.isPlayer);
        Character demetra = GameManager.characters.Single(c => c.id == "Demetra");
        // Food and the player's points are read first, so the checks below can add their changes
        // to these starting values.
        int food = GameManager.GetItemQuantity("item_food"), points = player.totalAvailablePoints;
        DialogueManager.AddConversation("EN/Events/Next");

        Talk("Events/Everything", () =>
        {
            // Worked: food rises by 3 and then falls by 2, so GetResource must give the start plus
            // 1.
            Lua.Call("AddResource", "item_food", "3");
            Assert.Equal(GameManager.GetLocalizedString("string_alertAddResourcesTitle"), LastNotification());
            Lua.Call("UseResource", "item_food", "2");
            Assert.Equal(food + 1, (int)Lua.Call("GetResource", "item_food"));
            // The list names cloth twice, an empty entry and scrap. Removing one cloth leaves 1,
            // and the AddItem notification, the one before the newest, carries 3 icons, so the
            // empty entry adds none.
            Lua.Call("AddItem", "item_cloth,item_cloth,,item_scrap");
            Lua.Call("RemoveItem", "item_cloth");
            Assert.Equal(1, (int)Lua.Call("GetItem", "item_cloth"));
            Assert.Equal(3, map.notificationContainer.GetComponentsInChildren<NotificationController>().Reverse().Skip(1).First().iconsContainer.transform.childCount);
            // The wolves' loot brings 3 more food, so the total is the start plus 1 plus 3.
            Lua.Call("AddLootToInventory", "loot_wolves");
            Assert.Equal(food + 1 + 3, GameManager.GetItemQuantity("item_food"));
            // At the ruins the opportunity unlocks chance loot holding a single smoke grenade. At
            // the forest it unlocks the chance but adds nothing. The ruins are then made current
            // again for the later calls.
            Lua.Call("AddOpportunityLoot");
            Assert.True(map.actualPlace.unlockLootPackagesChance);
            Assert.Equal("SmokeGrenade", map.actualPlace.chanceLoot.Single().id);
            map.actualPlace = map.actualNode.MapPlaces.Single(p => p.id == "place_forest");
            Lua.Call("AddOpportunityLoot");
            Assert.True(map.actualPlace.unlockLootPackagesChance);
            Assert.Empty(map.actualPlace.chanceLoot);
            map.actualPlace = map.actualNode.MapPlaces.Single(p => p.id == "place_ruins");
            // A non-numeric amount adds no experience, so only the 5 points count.
            Lua.Call("AddExp", "5");
            Lua.Call("AddExp", "lots");
            Assert.Equal(points + 5, player.totalAvailablePoints);
            Assert.Equal(2, (int)Lua.Call("GetPlayerSkill", "skill_athletics"));
            // An unknown skill reads as 0 rather than failing.
            Assert.Equal(0, (int)Lua.Call("GetPlayerSkill", "skill_nothing"));
            Assert.True((bool)Lua.Call("IsPCMale"));

            Lua.Call("StartQuest", "quest_supplies");
            Assert.Equal(string.Format(GameManager.GetLocalizedString("string_alertNewQuestTitle"), GameManager.GetLocalizedString("string_quest_supplies")), LastNotification());
            Lua.Call("GoToSubquest", "quest_supplies", "supplies_3");
            Assert.Equal("supplies_3", GameManager.quests.Single(q => q.id == "quest_supplies").currentPhaseId);
            // An empty phase argument still closes the quest, with state 2.
            Lua.Call("SetQuestDone", "quest_supplies", "");
            Assert.Equal(2, GameManager.quests.Single(q => q.id == "quest_supplies").state);

            // The names are split at the comma and the space before April is dropped, since
            // removing "April" afterwards leaves only Demetra.
            Lua.Call("AddPartyMember", "Demetra, April");
            Lua.Call("RemovePartyMember", "April");
            Assert.True((bool)Lua.Call("FindNPC", "Demetra"));
            Assert.False((bool)Lua.Call("FindNPC", "April"));
            // Node and area ids arrive as strings. Unlocking place_eden also shows the Eden icon
            // on the map and sets its flag.
            Lua.Call("UnlockNode", "5");
            Assert.False(GameManager.mapNodes.Single(n => n.id == 5).nodeObj.GetComponent<NodeController>().hidden);
            Lua.Call("UnlockArea", "5", "place_eden");
            Assert.Equal(0, GameManager.mapNodes.Single(n => n.id == 5).MapPlaces.Single(p => p.id == "place_eden").hiddenPlace);
            Assert.True(map.iconEden.activeSelf);
            Assert.True(GameManager.showIconEden);

            Lua.Call("LoadDialogueBackground", "Ruins");
            Assert.NotNull(Df.dialogueBackground.GetComponent<RawImage>().texture);
            Lua.Call("LoadDialogueImage", "Face");
            Assert.Same(face, Df.dialogueImage.GetComponent<RawImage>().texture);
            Assert.Same(Df.bigBorder, Df.dialogueImageBorder.GetComponent<RawImage>().texture);
            Lua.Call("LoadDialogueImage", "Portrait");
            Assert.Same(Df.mediumBorder, Df.dialogueImageBorder.GetComponent<RawImage>().texture);
            // The music speaker is stopped before PlayTrack, whose clip is then expected as the
            // last one-shot on that speaker.
            map.musicSpeaker.Stop();
            Lua.Call("PlayTrack", "Theme");
            Assert.Same(theme, Host.LastOneShot(map.musicSpeaker));
            Lua.Call("PlayEffect", "Shot");
            Assert.Same(shot, Host.LastOneShot(map.sfxSpeaker));
            Lua.Call("Autosave");
            // Autosave is expected to fill slot 0.
            Assert.True(GameManager.slots[0]);
            Lua.Call("GoToAct", "2");

            // Heal and wound, clamped to 0..hp, for all, others, the player, a random other, or an id.
            Lua.Call("HealPartyMember", "all", "-500", "-500");
            Assert.True(GameManager.characters.Where(c => c.isPresent).All(c => c.actualHp == 0));
            Assert.Equal(GameManager.GetLocalizedString("string_alertWoundPartyMemberTitle"), LastNotification());
            Lua.Call("HealPartyMember", "player", "10", "10");
            Assert.Equal(10f, player.actualHp);
            Lua.Call("HealPartyMember", "other", "500", "500");
            Assert.Equal(demetra.hp, demetra.actualHp);
            Assert.Equal(10f, player.actualHp);
            Lua.Call("HealPartyMember", "all", "-500", "-500");
            // After all are emptied again, healing a random other by 4 leaves the others' total at
            // exactly 4, so only one member is healed.
            Lua.Call("HealPartyMember", "random", "4", "4");
            Assert.Equal(4f, GameManager.characters.Where(c => c.isPresent && !c.isPlayer).Sum(c => c.actualHp));
            float before = demetra.actualHp;
            // With bounds 8 and 3, the gain is expected to be from 3 to 7, an integer range with
            // the upper end excluded. Equal bounds, such as 10 and 10, give exactly that value.
            Lua.Call("HealPartyMember", "Demetra", "8", "3");
            Assert.InRange(demetra.actualHp - before, 3f, 7f);

            Lua.Call("StartCasualEvent", "Events/Casual", "2", "3");
            // A second casual event with the same name leaves a single entry, still at step 2.
            Lua.Call("StartCasualEvent", "Events/Casual", "5", "6");
            Assert.Equal(2, GameManager.casualEvents.Single().stepNumber);
            // The padded id still finds Demetra, and a negative change leaves her at level 1;
            // raising her two levels then gives 40 hp.
            Lua.Call("LevelUp", " Demetra ", "-3");
            Assert.Equal(1, demetra.actualLevel);
            Lua.Call("LevelUp", "Demetra", "2");
            Assert.Equal(40, demetra.hp);
            // Opening a conversation from inside one is expected to start EN/Events/Next on the
            // next frame, with the Dialogue scene still loaded.
            Lua.Call("OpenDialogue", "Events/Next");
        }, false);
        Host.Frame();
        Assert.Equal("EN/Events/Next", DialogueManager.lastConversationStarted);
        Assert.Contains("Dialogue", Host.LoadedScenes);
    }

    [Fact]
    public void AchievementsReachSteamOnlyWhenItRuns()
    {
        NewGame();
        // Stored achievements are cleared here and again at the end, because the list is static
        // and would carry into other tests.
        SteamUserStats.ResetAllStats(true);
        GameManager.useSteam = true;
        SteamManagerStatic.Start();
        // Steam is switched on and its two managers are started before the conversation unlocks
        // anything.
        SteamStatsAndAchievementsStatic.Start();
        Talk("Events/Eden", () =>
        {
            Lua.Call("UnlockAchievement", "Achievement_Eden");
            // An unknown achievement name is expected not to be stored.
            Lua.Call("UnlockAchievement", "Achievement_Nobody");
        });
        Assert.Equal(new[] { "Achievement_Eden" }, SteamUserStats.StoredAchievements);

        // With useSteam off, an unlock from a conversation leaves the stored list unchanged.
        GameManager.useSteam = false;
        Talk("Events/Wolf", () => Lua.Call("UnlockAchievement", "Achievement_Wolf"));
        Assert.Equal(new[] { "Achievement_Eden" }, SteamUserStats.StoredAchievements);
        SteamUserStats.ResetAllStats(true);
    }
}
