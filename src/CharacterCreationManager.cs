/*
 * Runs the character-creation scene, both for building a new player and for editing the existing
 * player's skills. Start picks the mode from GameManager.newCharacterCreation, then fills in the
 * avatar, the points counter and one skill bar for each entry in GameManager.skills. Skill bars
 * call TestAvailablePoints when a level is previewed or chosen. That method spends or refunds
 * points on a triangular cost and hides level toggles the player can no longer afford. SetTooltip
 * creates tooltips, Update reveals them after a delay, and HideTooltip removes them; all three
 * share actualTooltip and the timer fields. BackCommand and StartGameCommand leave by switching
 * the active scene and unloading CharacterCreation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SceneManagement;

public class CharacterCreationManager : MonoBehaviour {

    public GameObject localCamera;

    public GameObject skillBarsCanvas;
    public GameObject baseCanvas;
    public GameObject pointsText;

    public GameObject avatarContainer;
    public GameObject genderButton;

    public GameObject iceBackground;

    public GameObject buttonAvatarPrevious;
    public GameObject buttonAvatarNext;

    // Player avatar
    public string[] playerAvatar;
    public string[] playerAvatarSmall;
    public string[] playerAvatarIced;
    public string[] playerAvatarGameOver;

    // Gender
    public Sprite mText;
    public Sprite fText;

    // Scalable objects
    public GameObject prefabSkillBar;

    // General Vars
    public int availablePoints = 50;
    public bool IsPlayerMale = true;
    /// <summary>
    /// Index into playerAvatar. AvatarNext and AvatarPrevious wrap it around at both ends.
    /// </summary>
    public int avatarID;

    [Header("Tooltip")]
    public GameObject tooltipPrefab;
    public GameObject tooltipParent;

    private bool timingShowTooltip;
    /// <summary>
    /// Seconds left before Update reveals actualTooltip. It is set from the delay that
    /// TooltipController.CreateTooltip returns.
    /// </summary>
    private float timerTooltip;
    private GameObject actualTooltip;

    private void Awake() {
        // Registered in Awake so that GameManager.characterCreationManager is already set when
        // Start methods run.
        GameManager.characterCreationManager = this;
    }

    // Use this for initialization
    void Start () {
        // A new character starts as male with the full point pool. The other branch edits the
        // character flagged isPlayer: it locks gender and avatar by disabling the gender button
        // and hiding the arrows, and it restores that character's remaining points.
        if (GameManager.newCharacterCreation) {
            IsPlayerMale = true;

            availablePoints = GameManager.maxAvailablePoints;

            avatarContainer.GetComponent<RawImage>().texture = Resources.Load(playerAvatar[avatarID]) as Texture2D;
        } else {
            localCamera.transform.position = Camera.main.transform.position;

            iceBackground.SetActive(true);

            Character actualPlayer = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();

            // isMale is stored as an int, and 1 means male.
            IsPlayerMale = (actualPlayer.isMale == 1);
            avatarContainer.GetComponent<RawImage>().texture = actualPlayer.avatar;
            genderButton.GetComponent<Button>().interactable = false;
            genderButton.GetComponent<Image>().sprite = IsPlayerMale ? mText : fText;
            buttonAvatarPrevious.SetActive(false);
            buttonAvatarNext.SetActive(false);

            availablePoints = actualPlayer.totalAvailablePoints;
        }

        var pointsTextComponent = pointsText.GetComponent<Text>();
        // The localized string is a format pattern; its {0} receives the point count.
        pointsTextComponent.text = string.Format(GameManager.GetLocalizedString("string_skillAvailablePoints"), availablePoints);

        CreateSkillBars();
    }

    // Update is called once per frame
    void Update () {
        // Once the timer reaches zero, ShowTooltip runs on every frame until HideTooltip clears
        // timingShowTooltip.
        if (timingShowTooltip) {
            if (timerTooltip > 0)
                timerTooltip -= Time.deltaTime;
            else
                ShowTooltip();
        }

        // Escape or C only leaves while GameManager.actualScene is CharacterCreation.
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.C))
            if (GameManager.actualScene == "CharacterCreation")
                BackCommand();
    }

    private void CreateSkillBars() {
        Character actualPlayer = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();

        foreach (Skill skillItem in GameManager.skills) {
            // Skill positions are scaled by the base canvas scale. For example, ccTextPositionX
            // 200 at scale 0.5 puts the bar at x 100.
            GameObject newSkillBar = Instantiate(prefabSkillBar, new Vector3(skillItem.ccTextPositionX * baseCanvas.transform.localScale.x, skillItem.ccTextPositionY * baseCanvas.transform.localScale.y, 0f), Quaternion.identity, skillBarsCanvas.transform);

            // The bar is stored on the shared Skill so TestAvailablePoints can reach every bar's
            // toggles. BackCommand clears it again.
            skillItem.skillBarObj = newSkillBar;

            SkillBarManager skillItemComponent = newSkillBar.GetComponent<SkillBarManager>();
            if (skillItemComponent != null)
                skillItemComponent.skillId = skillItem.id;

            // In edit mode, the player's level is copied into both the bar and the shared Skill.
            if (skillItemComponent != null && !GameManager.newCharacterCreation) {
                Skill actualPlayerSkill = actualPlayer.Skills.Where(x => x.id == skillItem.id).FirstOrDefault();
                skillItemComponent.actualLevel = actualPlayerSkill.skillLevel;
                skillItem.skillLevel = actualPlayerSkill.skillLevel;
            }

            var skillItemTextComponent = newSkillBar.GetComponent<Text>();
            if (skillItemTextComponent != null)
                skillItemTextComponent.text = GameManager.GetLocalizedString(skillItem.name);
        }

        // This runs as a second pass, once the first loop has set skillBarObj on every skill.
        if (!GameManager.newCharacterCreation) // Se non è un nuovo personaggio
            foreach (Skill skillItem in GameManager.skills) {
                Skill actualPlayerSkill = actualPlayer.Skills.Where(x => x.id == skillItem.id).FirstOrDefault();
                if (actualPlayerSkill.skillLevel > 0)
                    skillItem.skillBarObj.GetComponent<SkillBarManager>().LevelSelected(actualPlayerSkill.skillLevel, true, false, false);
            }
    }

    public void TestAvailablePoints(string skillId, int oldLevel, int level, bool tooltip, bool fixedSkillTooltip, bool scaleCost) {
        // Reaching level n costs n(n+1)/2 in total, so level 3 costs 6. Going from 1 to 3 costs 6
        // - 1 = 5, and going from 3 to 1 gives -5, which refunds 5.
        int oldLevelPointsUsed = oldLevel * (oldLevel + 1) / 2;
        int levelPointsUsed = level * (level + 1) / 2;
        int actualLevelUsedPoints = levelPointsUsed - oldLevelPointsUsed;

        // Tooltip previews, and calls with scaleCost false, leave the points unchanged.
        if (!tooltip && scaleCost)
            availablePoints = availablePoints - actualLevelUsedPoints;

        var pointsTextComponent = pointsText.GetComponent<Text>();
        pointsTextComponent.text = string.Format(GameManager.GetLocalizedString("string_skillAvailablePoints"), availablePoints);

        Skill actualSkill = GameManager.skills.Where(s => s.id == skillId).FirstOrDefault();
        // A committed change stores the level and recomputes toggle visibility. A preview only
        // builds a tooltip: a fixed level gets its own key, otherwise the sign of the cost picks
        // add or remove, and the balance is shown as an absolute value.
        if (!tooltip) {
            actualSkill.skillLevel = level;

            foreach (Skill skillItem in GameManager.skills) {
                // For each level above the current one, up to 5, the LevelN toggle is shown only
                // if its extra cost fits. Example: a skill at 2 (3 used) with 4 points left shows
                // Level3 (cost 3) and hides Level4 (cost 7) and Level5 (cost 12).
                for (int i = 5; i > skillItem.skillLevel; i--) {
                    int targetLevelPointsUsed = i * (i + 1) / 2;
                    int actualLevelPointsUsed = skillItem.skillLevel * (skillItem.skillLevel + 1) / 2;
                    int newIterationLevelUsedPoints = targetLevelPointsUsed - actualLevelPointsUsed;

                    string levelName = string.Format("Level{0}", i);

                    // Inactive toggles are included so that levels hidden earlier can be shown
                    // again.
                    Toggle actualToggle = skillItem.skillBarObj.GetComponentsInChildren<Toggle>(true).Where(x => x.name == levelName).FirstOrDefault();
                    if (actualToggle != null)
                        actualToggle.gameObject.SetActive(newIterationLevelUsedPoints <= availablePoints);
                }
            }
        } else
            SetTooltip(fixedSkillTooltip ? "tooltip_skillFixedLevel" : (actualLevelUsedPoints > 0 ? "tooltip_skillAddLevel" : "tooltip_skillRemoveLevel"), actualSkill, level, levelPointsUsed, Math.Abs(actualLevelUsedPoints));
    }

    public void BackCommand() {
        // For a new character, the shared skill levels and bar references are reset and control
        // returns to the main menu. The edit branch returns to MainGame without calling
        // ModifyPlayer.
        if (GameManager.newCharacterCreation) {
            foreach (Skill skillItem in GameManager.skills) {
                skillItem.skillLevel = 0;
                skillItem.skillBarObj = null;
            }

            GameManager.actualScene = "MainMenu";
            GameManager.mainMenuManager.mainButtons.SetActive(true);

            SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainMenu"));
        } else {
            GameManager.actualScene = "MainGame";

            SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainGame"));
        }

        // CharacterCreation is unloaded only after another scene has been made active.
        SceneManager.UnloadSceneAsync("CharacterCreation");
    }

    public void StartGameCommand(bool ignoreRest) {
        // If points are still unspent on a new character, a message box appears unless ignoreRest
        // is true.
        if (availablePoints > 0 && !ignoreRest && GameManager.newCharacterCreation) {
            GameManager.ShowMessageBox("box_pointsAvailable", "string_messageBox_pointsAvailable");
        } else if (GameManager.newCharacterCreation) {
            // The cutscene loads at scene 0 while MainGame loads with activation held back.
            // CutSceneManager.NextScene later sets allowSceneActivation to true.
            GameManager.newCharacterCreation = false;

            SceneManager.UnloadSceneAsync("MainMenu");

            Character player = new Character(true);
            GameManager.characters.Add(player);

            SceneManager.LoadSceneAsync("CutScene", LoadSceneMode.Additive);
            // The load finishes on a later frame, so CutSceneManager.Start reads this value after
            // it is set.
            CutSceneManager.SceneNumber = 0;

            GameManager.asyncMainGame = SceneManager.LoadSceneAsync("MainGame", LoadSceneMode.Additive);
            GameManager.asyncMainGame.allowSceneActivation = false;
        } else {
            // In edit mode, ModifyPlayer applies the changes to the existing player before
            // returning to MainGame.
            Character player = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();
            player.ModifyPlayer();

            GameManager.actualScene = "MainGame";
            SceneManager.UnloadSceneAsync("CharacterCreation");

            SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainGame"));
        }
    }

    public void AvatarNext() {
        // With 4 avatars, moving next from index 3 goes to 0.
        if (avatarID == playerAvatar.Length - 1)
            avatarID = 0;
        else
            avatarID++;

        avatarContainer.GetComponent<RawImage>().texture = Resources.Load(playerAvatar[avatarID]) as Texture2D;
    }

    public void AvatarPrevious() {
        // With 4 avatars, moving previous from index 0 goes to 3.
        if (avatarID == 0)
            avatarID = playerAvatar.Length - 1;
        else
            avatarID--;

        avatarContainer.GetComponent<RawImage>().texture = Resources.Load(playerAvatar[avatarID]) as Texture2D;
    }

    public void SwapGender() {
        IsPlayerMale = !IsPlayerMale;
        genderButton.GetComponent<Image>().sprite = IsPlayerMale ? mText : fText;
    }

    public void SetGenderTooltip() {
        // The key depends on gender and on whether the button is interactable; in edit mode it is
        // locked.
        SetTooltip(IsPlayerMale ? (genderButton.GetComponent<Button>().interactable ? "tooltip_genderMale" : "tooltip_genderMaleNoChange") : (genderButton.GetComponent<Button>().interactable ? "tooltip_genderFemale" : "tooltip_genderFemaleNoChange"));
    }

    #region Tooltips Management

    public void SetTooltip(string tooltipId) {
        // Passing a null skill makes the overload use the simpler CreateTooltip.
        SetTooltip(tooltipId, null, 0, 0, 0);
    }

    public void SetTooltip(string tooltipId, Skill skill, int proposedLevel, int levelValue, int balance) {
        // Every call creates a new tooltip object. It becomes fully visible when ShowTooltip sets
        // its CanvasGroup alpha to 1.
        GameObject newTooltip = Instantiate(tooltipPrefab, tooltipParent.transform);
        newTooltip.SetActive(true);
        newTooltip.transform.localScale = new Vector3(1f, 1f, 1f);

        newTooltip.GetComponent<TooltipController>().tooltipCanvas = tooltipParent;

        float time;
        if (skill != null)
            time = newTooltip.GetComponent<TooltipController>().CreateTooltip(tooltipId, skill, proposedLevel, levelValue, balance);
        else
            time = newTooltip.GetComponent<TooltipController>().CreateTooltip(tooltipId);
        newTooltip.GetComponent<TooltipController>().Update();

        actualTooltip = newTooltip;
        // The delay returned by CreateTooltip starts the countdown in Update.
        timerTooltip = time;
        timingShowTooltip = true;
    }

    public void ShowTooltip() {
        // The null check covers a tooltip that HideTooltip has already destroyed.
        if (actualTooltip != null) {
            actualTooltip.GetComponent<TooltipController>().Update();
            actualTooltip.GetComponent<CanvasGroup>().alpha = 1f;
        }
    }

    public void HideTooltip() {
        if (actualTooltip != null) {
            // Clearing the flag stops Update from calling ShowTooltip.
            timingShowTooltip = false;
            Destroy(actualTooltip);
            actualTooltip = null;
        }
    }

    #endregion
}
