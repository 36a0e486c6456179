/*
 * Checks a start from the main menu: stored PlayerPrefs options are applied, the version label
 * matches the version file in Resources/xml, the data lists are filled, the game is marked as not
 * running, and a profile file is written. The second half writes a profile, removes one slot from
 * memory and restarts, to check that slots are restored from the profile only when their file
 * exists.
 */
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void MenuStartLoadsDataAppliesOptionsAndKeepsTheProfile()
    {
        PlayerPrefs.SetFloat("volume", 0.4f);
        PlayerPrefs.SetInt("musicOff", 1);
        PlayerPrefs.SetInt("width", 1280);
        PlayerPrefs.SetInt("height", 720);
        PlayerPrefs.SetInt("vsync", 1);
        // inGame is set to true before the start, so the later assert shows that the start clears
        // it.
        GameManager.inGame = true;

        StartMenu();

        MainMenuManager menu = GameManager.mainMenuManager;
        string version = File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Resources", "xml", "version.txt"));
        Assert.Equal(version, menu.versionLabel.GetComponent<Text>().text);
        Assert.Equal(0.4f, menu.musicSpeaker.volume);
        // The single stored volume sets both the music speaker and the effects speaker.
        Assert.Equal(0.4f, menu.sfxSpeaker.volume);
        Assert.True(GameManager.musicOff);
        Assert.Equal(1280, Screen.currentResolution.width);
        Assert.Equal(720, Screen.currentResolution.height);
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.False(GameManager.inGame);
        Assert.Equal("MainMenu", GameManager.actualScene);
        Assert.Contains(GameManager.items, i => i.id == "item_food" && i.quantity == GameManager.startingFood);
        // All 22 lists are counted and each must be non-empty; any list that loads nothing lowers
        // the count below 22.
        Assert.Equal(22, new[] { GameManager.options.Count, GameManager.stringsEn.Count, GameManager.stringsIt.Count, GameManager.tooltips.Count, GameManager.flavorStrings.Count, GameManager.craftingCombinations.Count, GameManager.lootPackagesExp.Count, GameManager.lootPackagesSur.Count, GameManager.lootPackagesMer.Count, GameManager.actions.Count, GameManager.playCardsEffects.Count, GameManager.playCards.Count, GameManager.items.Count, GameManager.quests.Count, GameManager.mapPlaces.Count, GameManager.mapNodes.Count, GameManager.skills.Count, GameManager.characters.Count, GameManager.enemiesExp.Count, GameManager.enemiesSur.Count, GameManager.enemiesMer.Count, GameManager.traders.Count }.Count(n => n > 0));
        Assert.True(File.Exists(Path.Combine(dataPath, "profile.dat")));

        // A slot is used when the profile says so and its file exists.
        GameManager.slots[1] = true;
        GameManager.slotsName[1] = "Save 1";
        GameManager.slots[2] = true;
        GameManager.SaveProfile();
        // File names count from 1, so saveSlot2.dat belongs to slots[1]; slots[2] has no
        // saveSlot3.dat and comes back false after the restart.
        File.WriteAllText(Path.Combine(dataPath, "saveSlot2.dat"), string.Empty);
        // The in-memory entries are cleared after the profile is saved, so restoring them after
        // the restart can only come from profile.dat.
        GameManager.slots[1] = false;
        GameManager.slotsName[1] = string.Empty;

        ResetHost();
        StartMenu();

        Assert.True(GameManager.slots[1]);
        Assert.Equal("Save 1", GameManager.slotsName[1]);
        Assert.False(GameManager.slots[2]);
        Assert.Empty(Host.Errors);
    }
}
