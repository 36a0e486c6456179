/*
 * Exercises saving to numbered slot files and loading from them, the confirm boxes that guard
 * overwriting and deleting, loading over a running game, reading an encrypted slot file, the
 * cipher itself, and the game-over screen's ways back. A save is made after changing many kinds of
 * game state, that state is then changed again, and a load must restore every saved value, so each
 * assert after the load pairs with a change made before the save. Confirm boxes are answered with
 * ResolveMessageBox, where 0 keeps things as they are and 1 goes ahead. A frame is stepped after
 * each click so the box can appear.
 */
using System.IO;
using System.Linq;
using PixelCrushers.DialogueSystem;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SaveTests : GameTest
{
    /// <summary>
    /// Maps a one-based slot number to the SaveSlotController on that row, so 1 gives slot1 and 7
    /// gives slot7; any other number is outside the array and throws.
    /// </summary>
    private static SaveSlotController Row(int slot)
    {
        return new[] { GameManager.loadSaveManager.slot1, GameManager.loadSaveManager.slot2, GameManager.loadSaveManager.slot3, GameManager.loadSaveManager.slot4, GameManager.loadSaveManager.slot5, GameManager.loadSaveManager.slot6, GameManager.loadSaveManager.slot7 }[slot - 1].GetComponent<SaveSlotController>();
    }

    /// <summary>
    /// Opens the slot panel from the map in save or load mode, then steps a frame so LoadSave is
    /// loaded before any rows are read.
    /// </summary>
    private void OpenLoadSave(bool save)
    {
        if (save) GameManager.mapManager.OnClickSave(); else GameManager.mapManager.OnClickLoad();
        Host.Frame();
    }

    [Fact]
    public void SaveLoadAndDeleteSlots()
    {
        NewGame();
        // Saved away from the start, on node 4.
        Travel(4);
        OnScene("LoadSave", FillLoadSave);
        OpenLoadSave(true);
        Assert.Equal("LoadSave", SceneManager.GetActiveScene().name);
        Assert.Equal(GameManager.GetLocalizedString("string_saveGameTitle"), GameManager.loadSaveManager.panelTitle.GetComponent<Text>().text);
        Assert.True(GameManager.loadSaveManager.iceBackground.activeSelf);
        // In save mode, row 1 has no save button, and the empty row 3 offers saving but not
        // deleting.
        Assert.False(Row(1).buttonLoadSave.activeSelf);
        Assert.True(Row(3).buttonLoadSave.activeSelf);
        Assert.False(Row(3).buttonDelete.activeSelf);

        // The state that a load brings back.
        GameManager.AddItemToInventory("item_scrap", 3);
        GameManager.ChangeQuestState("quest_supplies", 1);
        GameManager.ChangeQuestPhase("quest_supplies");
        GameManager.casualEvents.Add(new CasualEvent("Events/Casual", 4));
        GameManager.craftingCombinations.Single(c => c.id == "crafting_bandage").isPresent = true;
        GameManager.characters.Single(c => c.id == "Demetra").isPresent = true;
        // timeRespawn is set to 1 and a store is created here; after the load it reads 0 while the
        // store is still filled.
        GameManager.traders.Single().timeRespawn = 1;
        GameManager.traders.Single().CreateStore();
        GameManager.mapNodes.Single(n => n.id == 5).hiddenNode = 0;
        GameManager.tutorialHunting = false;
        Character player = GameManager.characters.Single(c => c.isPlayer);
        player.actualHp = 12;
        DialogueLua.SetVariable("metTrader", true);
        // Dialogue variables reach the save only through dialogueSystemSaveData, so the data is
        // captured after metTrader is set.
        GameManager.dialogueSystemSaveData = PersistentDataManager.GetSaveData();
        // The camera position is saved too and is compared after the load.
        Camera.main.transform.position = new Vector3(3f, 2f, -10f);
        // Clicking an empty row saves at once, with no confirm box; the row then closes LoadSave
        // and returns to MainGame.
        Row(3).OnClick();
        Assert.True(File.Exists(Path.Combine(dataPath, "saveSlot3.dat")));
        // slotsName is indexed from zero, so slot 3's name sits at index 2.
        Assert.Equal("Save 2", GameManager.slotsName[2]);
        Assert.Equal(3, GameManager.lastSaveSlot);
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("LoadSave", Host.LoadedScenes);
        Assert.Contains("Save 2", File.ReadAllText(Path.Combine(dataPath, "profile.dat")));

        // An occupied slot asks first: no keeps it, yes overwrites it.
        OpenLoadSave(true);
        Assert.True(Row(3).buttonDelete.activeSelf);
        Row(3).OnClick();
        Host.Frame();
        Assert.Equal("box_overwriteSave", GameManager.actualMessageBox);
        GameManager.ResolveMessageBox(0);
        Assert.Equal("LoadSave", SceneManager.GetActiveScene().name);
        Row(3).OnClick();
        Host.Frame();
        GameManager.ResolveMessageBox(1);
        Assert.DoesNotContain("LoadSave", Host.LoadedScenes);
        Host.Frame();

        // Changed after the save, then loaded back (asking while a game runs).
        GameManager.AddItemToInventory("item_scrap", 5);
        player.actualHp = 30;
        GameManager.tutorialHunting = true;
        OpenLoadSave(false);
        // The load panel shows only rows that hold a save: row 3 is shown and the empty row 2 is
        // hidden.
        Assert.True(Row(3).gameObject.activeSelf);
        Assert.False(Row(2).gameObject.activeSelf);
        Row(3).OnClick();
        Host.Frame();
        Assert.Equal("box_overwriteGame", GameManager.actualMessageBox);
        GameManager.ResolveMessageBox(0);
        Assert.Equal("LoadSave", SceneManager.GetActiveScene().name);
        // Answering no leaves the panel open, and actualScene still on LoadSave.
        Assert.Equal("LoadSave", GameManager.actualScene);
        Row(3).OnClick();
        Host.Frame();
        GameManager.ResolveMessageBox(1);
        Host.Frame();
        // After yes only MainGame is loaded, and every value below is the one saved, not the one
        // changed since.
        Assert.Equal(new[] { "MainGame" }, Host.LoadedScenes);
        Assert.Equal(3, GameManager.GetItemQuantity("item_scrap"));
        // The one phase change made before the save leaves the quest on supplies_2.
        Assert.Equal("supplies_2", GameManager.quests.Single(q => q.id == "quest_supplies").currentPhaseId);
        Assert.Equal(3, GameManager.casualEvents.Single().stepNumber);
        Assert.True(GameManager.craftingCombinations.Single(c => c.id == "crafting_bandage").isPresent);
        Assert.True(GameManager.characters.Single(c => c.id == "Demetra").isPresent);
        Assert.Equal(0, GameManager.traders.Single().timeRespawn);
        Assert.NotEmpty(GameManager.traders.Single().Store);
        Assert.Equal(0, GameManager.mapNodes.Single(n => n.id == 5).hiddenNode);
        Assert.False(GameManager.tutorialHunting);
        Character loaded = GameManager.characters.Single(c => c.isPlayer);
        Assert.Equal(12f, loaded.actualHp);
        // The player is looked up again after the load rather than reused; its hp and its equipped
        // armor are checked.
        Assert.Equal(player.hp, loaded.hp);
        Assert.Equal("item_leatherJacket", loaded.inventory.Single(i => i.currentSlot == "Armor").id);
        Assert.Equal(new Vector3(3f, 2f, -10f), Camera.main.transform.position);
        // Exactly nodes 2, 3 and 5 are active, listed in id order.
        Assert.Equal(4, GameManager.mapManager.actualNode.id);
        Assert.Equal(new[] { 2, 3, 5 }, GameManager.mapNodes.Where(n => n.nodeObj.GetComponent<NodeController>().active).Select(n => n.id));
        Assert.Contains("metTrader", GameManager.dialogueSystemSaveData);

        // Deleting asks; yes hides the slot.
        OpenLoadSave(false);
        Row(3).OnDelete();
        Host.Frame();
        Assert.Equal("box_deleteSaveSlot", GameManager.actualMessageBox);
        GameManager.ResolveMessageBox(0);
        // slots is zero-based like slotsName: slot 3 is index 2, which is still true after no and
        // false after yes.
        Assert.True(GameManager.slots[2]);
        Row(3).OnDelete();
        Host.Frame();
        GameManager.ResolveMessageBox(1);
        Assert.False(GameManager.slots[2]);
        Assert.False(Row(3).gameObject.activeSelf);
        // Escape closes the panel and returns to MainGame.
        Host.Press(KeyCode.Escape);
        Host.Frame();
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("LoadSave", Host.LoadedScenes);
    }

    /// <summary>
    /// An Autosave from the Rest event writes slot 1. The file is then rewritten encrypted, keyed
    /// by the device identifier, and loading it from the menu must restore the saved 2 scrap with
    /// no errors logged.
    /// </summary>
    [Fact]
    public void AnEncryptedSaveLoadsAsAPlainOne()
    {
        NewGame();
        GameManager.AddItemToInventory("item_scrap", 2);
        Talk("Events/Rest", () => Lua.Call("Autosave"));
        string file = Path.Combine(dataPath, "saveSlot1.dat");
        Assert.Equal("Autosave", GameManager.slotsName[0]);
        File.WriteAllText(file, GALRINIA_Cypher.Encrypt(File.ReadAllText(file), SystemInfo.deviceUniqueIdentifier));
        // Four more scrap after the save would make the quantity 6, so a result of 2 shows the
        // load took effect.
        GameManager.AddItemToInventory("item_scrap", 4);
        // Loaded from the menu's load panel.
        OnScene("LoadSave", FillLoadSave);
        StartMenu();
        GameManager.mainMenuManager.OpenLoadPanel();
        Host.Frame();
        Assert.Equal("LoadSave", SceneManager.GetActiveScene().name);
        Row(1).OnClick();
        Host.Frame();
        Assert.Equal(2, GameManager.GetItemQuantity("item_scrap"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void CipherRoundTripAndWrongKey()
    {
        // Encrypting the same text twice gives different outputs, yet each one decrypts with the
        // same key.
        string secret = GALRINIA_Cypher.Encrypt("<save>slot</save>", "device-a");
        Assert.NotEqual(secret, GALRINIA_Cypher.Encrypt("<save>slot</save>", "device-a"));
        Assert.Equal("<save>slot</save>", GALRINIA_Cypher.Decrypt(secret, "device-a"));
        // A wrong key may throw a CryptographicException or return other text; either passes, as
        // long as the original text does not come back.
        string wrong = null;
        try { wrong = GALRINIA_Cypher.Decrypt(secret, "device-b"); }
        catch (System.Security.Cryptography.CryptographicException) { }
        Assert.NotEqual("<save>slot</save>", wrong);
    }

    /// <summary>
    /// The game-over background is loaded from the player's avatarGameOverResource path, registered
    /// here as a texture so the very same object can be matched.
    /// </summary>
    [Fact]
    public void GameOverShowsThePlayerAndOffersTheWaysBack()
    {
        NewGame();
        Texture2D picture = new Texture2D();
        Host.Register("Avatars/Player0Over", picture);
        GameManager.characters.Single(c => c.isPlayer).avatarGameOverResource = "Avatars/Player0Over";
        OnScene("GameOver", FillGameOver);
        OnScene("LoadSave", FillLoadSave);
        OnScene("MainMenu", FillMainMenu);
        Talk("Events/Rest", () => Lua.Call("Autosave"));
        // Forcing lastSaveSlot to 0 exercises the fallback to slot 1, which holds the autosave
        // just written.
        GameManager.lastSaveSlot = 0;
        Talk("Events/Last Breath", () => Lua.Call("GameOver"), false);
        Host.Frame();
        Assert.True(GameManager.gameOver);
        Assert.Equal("GameOver", SceneManager.GetActiveScene().name);
        Assert.Same(picture, GameManager.gameOverManager.gameOverBackground.GetComponent<RawImage>().texture);

        // The last save (slot 1 when none was made) loads.
        GameManager.gameOverManager.OpenLastSave();
        // startMapLoadSlot is set to 1 at once; the load itself happens on the next frame.
        Assert.Equal(1, GameManager.startMapLoadSlot);
        Host.Frame();
        Assert.Equal(new[] { "MainGame" }, Host.LoadedScenes);
        // The autosave was made before any travel, so the map returns to startNode and
        // lastSaveSlot becomes 1.
        Assert.Equal(GameManager.startNode, GameManager.mapManager.actualNode.id);
        Assert.Equal(1, GameManager.lastSaveSlot);

        // The loaded game is no longer over: a load asks again, and no leaves the panel to Escape.
        OpenLoadSave(false);
        Row(1).OnClick();
        Host.Frame();
        Assert.Equal("box_overwriteGame", GameManager.actualMessageBox);
        GameManager.ResolveMessageBox(0);
        Host.Press(KeyCode.Escape);
        Host.Frame();
        Assert.Equal(new[] { "MainGame" }, Host.LoadedScenes);

        // A second game over, this time left through the load panel: opening the panel clears
        // saving, and slot 1 is offered.
        Talk("Events/Last Breath", () => Lua.Call("GameOver"), false);
        Host.Frame();
        GameManager.gameOverManager.OpenLoadPanel();
        Assert.False(GameManager.saving);
        Host.Frame();
        Assert.Equal("LoadSave", SceneManager.GetActiveScene().name);
        Assert.True(GameManager.loadSaveManager.slot1.activeSelf);
        // GoToMainMenu, called while the load panel is open, leaves only MainMenu loaded.
        GameManager.gameOverManager.GoToMainMenu();
        Host.Frame();
        Assert.Equal(new[] { "MainMenu" }, Host.LoadedScenes);
    }

    /// <summary>
    /// With no save at all, OpenLastSave starts the map again at startTutorialNode instead of
    /// loading a slot.
    /// </summary>
    [Fact]
    public void AGameOverWithNoSaveStartsTheMapAfresh()
    {
        NewGame();
        OnScene("GameOver", FillGameOver);
        Talk("Events/Last Breath", () => Lua.Call("GameOver"), false);
        Host.Frame();
        GameManager.gameOverManager.OpenLastSave();
        Host.Frame();
        Assert.Equal(new[] { "MainGame" }, Host.LoadedScenes);
        Assert.Equal(GameManager.startTutorialNode, GameManager.mapManager.actualNode.id);
    }
}
