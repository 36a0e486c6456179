/*
 * Exercises the main menu and character creation through the test host. The menu tests cover the
 * difficulty panel, tooltips and unknown message boxes, and choosing a difficulty swaps the loot
 * and enemy tables before opening creation. The creation tests spend points on skill levels, set
 * the gender and avatar, start the game through the cutscene, and reopen creation from the map to
 * edit the existing player. Bar and Level reach a skill's bar and its level toggles through the
 * skill objects held by GameManager.
 */
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    private static SkillBarManager Bar(string skillId)
    {
        // Single throws if the skill id is missing or duplicated.
        return GameManager.skills.Single(s => s.id == skillId).skillBarObj.GetComponent<SkillBarManager>();
    }

    private static Toggle Level(string skillId, int level)
    {
        // Finds the toggle named Level plus the level number, searching inactive toggles too,
        // since levels the pool can't pay are hidden.
        return GameManager.skills.Single(s => s.id == skillId).skillBarObj.GetComponentsInChildren<Toggle>(true).Single(t => t.name == "Level" + level);
    }

    [Fact]
    public void NewGameOpensTheDifficultyAndCharacterCreation()
    {
        StartMenu();
        MainMenuManager menu = GameManager.mainMenuManager;
        menu.OpenDifficulty();
        Assert.True(menu.difficultyPanel.activeSelf);
        Assert.False(menu.mainButtons.activeSelf);
        Host.Press(KeyCode.Escape);
        Host.Frame();
        // Escape closes the difficulty panel and brings back the main buttons.
        Assert.False(menu.difficultyPanel.activeSelf);
        Assert.True(menu.mainButtons.activeSelf);

        menu.SetTooltip("tooltip_mainMenu_newGame");
        TooltipController tooltip = menu.tooltipParent.GetComponentInChildren<TooltipController>();
        Assert.Equal(GameManager.GetLocalizedString("string_tooltip_newGame"), tooltip.tooltipTitle.GetComponent<Text>().text);
        Host.Frames(40);
        // The tooltip fades in and is fully opaque after 40 frames.
        Assert.Equal(1f, tooltip.GetComponent<CanvasGroup>().alpha);
        menu.HideTooltip();
        Host.Frame();
        Assert.Null(menu.tooltipParent.GetComponentInChildren<TooltipController>());

        // An unknown box only closes.
        GameManager.ShowMessageBox("box_unknown", "string_nowhere");
        Host.Frame();
        GameManager.ResolveMessageBox(1);
        // After resolving an unknown box, actualMessageBox is reset to empty.
        Assert.Equal(string.Empty, GameManager.actualMessageBox);

        OnScene("CharacterCreation", FillCharacterCreation);
        GameObject survivor = Make("SurvivorImageButton");
        survivor.AddComponent<Outline>();
        menu.OpenDifficulty();
        menu.SelectNewDifficulty(survivor);
        Assert.Equal("Survivor", GameManager.difficulty);
        // Assert.Same checks that the Survivor loot and enemy tables are now the very lists in
        // use.
        Assert.Same(GameManager.lootPackagesSur, GameManager.lootPackages);
        Assert.Same(GameManager.enemiesSur, GameManager.enemies);
        Assert.True(GameManager.newCharacterCreation);
        Host.Frame();
        Assert.Equal("CharacterCreation", SceneManager.GetActiveScene().name);
        // Creation opens on top of the main menu, which stays loaded.
        Assert.Contains("MainMenu", Host.LoadedScenes);
    }

    [Fact]
    public void CharacterCreationBuildsThePlayerAndStartsTheGame()
    {
        // With the language preference at 1, the points label uses the Italian format checked
        // below.
        PlayerPrefs.SetInt("language", 1);
        OpenCharacterCreation("ExplorerImageButton");
        Assert.Same(GameManager.enemiesExp, GameManager.enemies);
        CharacterCreationManager cc = GameManager.characterCreationManager;
        Assert.Equal(GameManager.maxAvailablePoints, cc.availablePoints);
        Assert.Equal(string.Format("Punti disponibili: {0}", cc.availablePoints), cc.pointsText.GetComponent<Text>().text);
        Assert.Equal(GameManager.skills.Count, cc.skillBarsCanvas.transform.childCount);

        Bar("skill_athletics").LevelSelected(3);
        // Level 3 costs 1 + 2 + 3 = 6 points.
        Assert.Equal(GameManager.maxAvailablePoints - 6, cc.availablePoints);
        Assert.True(Level("skill_athletics", 3).isOn);
        Bar("skill_athletics").LevelSelected(3);
        // Choosing the current level again lowers it by one: at level 2 the cost is 3, so 3 points
        // come back.
        Assert.Equal(2, Bar("skill_athletics").actualLevel);
        Assert.Equal(GameManager.maxAvailablePoints - 3, cc.availablePoints);
        Assert.False(Level("skill_athletics", 3).isOn);
        Assert.Equal(string.Format("Punti disponibili: {0}", cc.availablePoints), cc.pointsText.GetComponent<Text>().text);

        cc.AvatarPrevious();
        Assert.Equal(2, cc.avatarID);
        cc.AvatarNext();
        cc.AvatarNext();
        Assert.Equal(1, cc.avatarID);
        cc.SwapGender();
        Assert.False(cc.IsPlayerMale);
        // After the swap the player is female and the button shows the fText sprite.
        Assert.Same(cc.fText, cc.genderButton.GetComponent<Image>().sprite);

        cc.StartGameCommand(false);
        Host.Frame();
        // Starting with points left asks first, and button 0 returns to creation.
        Assert.Equal("MessageBox", SceneManager.GetActiveScene().name);
        Assert.Equal(GameManager.GetLocalizedString("string_messageBox_pointsAvailable"), Object.FindObjectOfType<MessageBoxManager>().txtObj.GetComponent<Text>().text);
        Object.FindObjectOfType<MessageBoxManager>().ButtonPressed(0);
        Assert.Equal("CharacterCreation", SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("MessageBox", Host.LoadedScenes);

        OnScene("CutScene", FillCutScene);
        OnScene("MainGame", FillMapCamera);
        cc.StartGameCommand(false);
        Host.Frame();
        GameManager.ResolveMessageBox(1);
        Character player = GameManager.characters.Single(c => c.isPlayer);
        // Max hp follows the athletics level: base + 2 x per-level at athletics 2, and the player
        // starts at full hp.
        Assert.Equal(GameManager.characterCreationBaseHp + 2 * GameManager.characterCreationHpPerLevel, player.hp);
        Assert.Equal(player.hp, player.actualHp);
        Assert.Equal(0, player.isMale);
        // The avatar resource name comes from avatarID, which is 1 here.
        Assert.Equal("Avatars/Player1", player.avatarResource);
        Assert.Equal(2, player.Skills.Single(s => s.id == "skill_athletics").skillLevel);
        Assert.False(GameManager.newCharacterCreation);
        Assert.DoesNotContain("MainMenu", Host.LoadedScenes);

        Host.Frame();
        Assert.Contains("CutScene", Host.LoadedScenes);
        Assert.DoesNotContain("MainGame", Host.LoadedScenes);
        CutSceneManager cutScene = Object.FindObjectOfType<CutSceneManager>();
        // The intro cutscene plays before the map, and its last step opens MainGame with the
        // tutorial dialogue.
        Assert.True(cutScene.cutscene[0].activeSelf);
        cutScene.NextScene("nextScene_intro2ndRow");
        Assert.True(cutScene.button2.activeSelf);
        cutScene.NextScene("nextScene_mainGame");
        Host.Frame();
        Assert.Contains("MainGame", Host.LoadedScenes);
        Assert.DoesNotContain("CutScene", Host.LoadedScenes);
        Assert.Equal("Dialogue", SceneManager.GetActiveScene().name);
        Assert.Equal(GameManager.startTutorialDialogue, GameManager.actualDialogue);
    }

    [Fact]
    public void CharacterCreationEditsThePlayersSkillsFromTheMap()
    {
        OpenCharacterCreation("MercenaryImageButton");
        CharacterCreationManager cc = GameManager.characterCreationManager;
        Bar("skill_firearms").LevelSelected(2);
        OnScene("MainGame", FillMapCamera);
        cc.StartGameCommand(true);
        Host.Frame();
        // allowSceneActivation lets the pending asynchronous MainGame load complete.
        GameManager.asyncMainGame.allowSceneActivation = true;
        SceneManager.UnloadSceneAsync("CharacterCreation");
        Character player = GameManager.characters.Single(c => c.isPlayer);
        // The points left unspent at creation stay on the player for later edits.
        int left = player.totalAvailablePoints;

        // actualScene is set to MainGame before the load and to CharacterCreation after, so
        // creation opens as an edit from the map.
        GameManager.actualScene = "MainGame";
        SceneManager.LoadScene("CharacterCreation", LoadSceneMode.Additive);
        GameManager.actualScene = "CharacterCreation";
        Host.Frame();
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("CharacterCreation"));
        cc = GameManager.characterCreationManager;
        Assert.Equal(left, cc.availablePoints);
        Assert.False(cc.genderButton.GetComponent<Button>().interactable);
        Assert.False(cc.buttonAvatarNext.activeSelf);
        Assert.True(cc.iceBackground.activeSelf);
        // When editing, gender and avatar are locked and levels already bought can't be changed.
        Assert.False(Level("skill_firearms", 2).interactable);

        Bar("skill_athletics").LevelSelected(1);
        cc.StartGameCommand(false);
        // Athletics level 1 costs 1 point from the player's remaining pool.
        Assert.Equal(left - 1, player.totalAvailablePoints);
        Assert.Equal(1, player.Skills.Single(s => s.id == "skill_athletics").skillLevel);
        Assert.Equal(2, player.Skills.Single(s => s.id == "skill_firearms").skillLevel);
        // Max hp is recalculated from the new athletics level 1.
        Assert.Equal(GameManager.characterCreationBaseHp + GameManager.characterCreationHpPerLevel, player.hp);
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("CharacterCreation", Host.LoadedScenes);
    }

    [Fact]
    public void CharacterCreationCostsHidingTooltipsAndBack()
    {
        OpenCharacterCreation("SurvivorImageButton");
        CharacterCreationManager cc = GameManager.characterCreationManager;

        // Level L costs L(L+1)/2 in all; a toggle that the pool can't pay hides.
        Bar("skill_firearms").LevelSelected(5);
        // Firearms 5 costs 15 and melee 2 costs 3, leaving 2 of a 20-point pool.
        Assert.Equal(GameManager.maxAvailablePoints - 15, cc.availablePoints);
        Bar("skill_melee").LevelSelected(2);
        Assert.Equal(2, cc.availablePoints);
        Assert.True(Level("skill_athletics", 1).gameObject.activeSelf);
        // With 2 points left, athletics 1 (cost 1) stays visible, while athletics 2 (cost 3) and
        // melee 3 (3 more) are hidden.
        Assert.False(Level("skill_athletics", 2).gameObject.activeSelf);
        Assert.False(Level("skill_melee", 3).gameObject.activeSelf);
        Bar("skill_melee").LevelSelected(2);
        Assert.True(Level("skill_melee", 2).gameObject.activeSelf);
        // Melee drops to 1, leaving 4 points: melee 2 (2 more) shows again, but melee 3 (5 more)
        // stays hidden.
        Assert.False(Level("skill_melee", 3).gameObject.activeSelf);

        // The tooltip previews the cost and appears after its waiting time.
        Bar("skill_hunt").SetTooltip(2);
        GameObject tooltip = cc.tooltipParent.transform.Find("Tooltip(Clone)").gameObject;
        TooltipController tc = tooltip.GetComponent<TooltipController>();
        // Hunt is at 0, so level 2 costs 3 in all and 3 more.
        Assert.Equal("Skill hunt desc[br]Level 2 costs 3 points in all: 3 more.".Replace("[br]", System.Environment.NewLine), tc.tooltipText.GetComponent<Text>().text);
        // The tooltip starts transparent and only appears after its waiting time.
        Assert.Equal(0f, tooltip.GetComponent<CanvasGroup>().alpha);
        Host.Frames(40);
        Assert.Equal(1f, tooltip.GetComponent<CanvasGroup>().alpha);
        Bar("skill_hunt").HideTooltip();
        Host.Frame();
        Assert.True(tooltip == null);
        Bar("skill_melee").SetTooltip(1);
        // Melee is at 1, so choosing level 1 would lower it and give 1 point back.
        Assert.Contains("1 back", cc.tooltipParent.GetComponentInChildren<TooltipController>().tooltipText.GetComponent<Text>().text);
        cc.HideTooltip();
        cc.SetGenderTooltip();
        // The gender is still male here, so its tooltip shows the male text.
        Assert.Equal(GameManager.GetLocalizedString("string_tooltip_genderMale"), cc.tooltipParent.GetComponentsInChildren<TooltipController>().Last().tooltipText.GetComponent<Text>().text);

        Host.Press(KeyCode.Escape);
        Host.Frame();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("CharacterCreation", Host.LoadedScenes);
        Assert.True(GameManager.mainMenuManager.mainButtons.activeSelf);
        // Backing out with Escape returns to the main menu and resets every skill level to 0.
        Assert.All(GameManager.skills, s => Assert.Equal(0, s.skillLevel));
    }
}
