/*
 * Plays fights through FightsManager. OpenFight starts a new game with a pistol in the player's
 * first weapon slot and loads the Fights scene; PlayerTurn and UntilPlayersTurnOrEnd act as a
 * player and then wait out the enemy. The tests check decks, damage, morale, ammo, effects and the
 * scene each outcome leads to. Cards are played by clicking their ActionController and keys are
 * pressed through Host, with a frame after most steps. Private fields of the manager are read by
 * name through reflection, and SetRolls fixes the next random rolls wherever an outcome must be
 * exact.
 */
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class FightsTests : GameTest
{
    /// <summary>
    /// The manager of the loaded fight; it can be null once the fight is gone, which
    /// UntilPlayersTurnOrEnd checks.
    /// </summary>
    private static FightsManager Fight { get { return GameManager.fightsManager; } }

    /// <summary>
    /// Reads a private instance float field by name through reflection. A wrong name makes GetField
    /// return null and the call throw, and a field of another type fails the cast.
    /// </summary>
    private static float Field(string name)
    {
        return (float)typeof(FightsManager).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Fight);
    }

    /// <summary>A new game with a pistol on the player, then the fight's scene and its weapon choice.</summary>
    private static void OpenFight(string enemyId, float partyHp = 0f)
    {
        NewGame();
        // A positive partyHp sets every present character's current hp, as the lost-fight test
        // does with 1; the default of 0 leaves them as they are.
        if (partyHp > 0f) foreach (Character c in GameManager.characters.Where(c => c.isPresent)) c.actualHp = partyHp;
        Character player = GameManager.characters.Single(c => c.isPlayer);
        GameManager.AddItemToInventory("item_pistol", 1);
        // The pistol is added and equipped in Weapon1, so the player has the shooting cards the
        // tests play.
        GameManager.EquipItem(player, GameManager.items.Single(i => i.id == "item_pistol"), "Weapon1");
        OnScene("Fights", FillFights);
        GameManager.tutorialFights = GameManager.tutorialInventory = false;
        GameManager.StartFight(enemyId, false);
        // The Fights scene load completes on this frame.
        Host.Frame();
    }

    private static GameObject Card(string actionName)
    {
        // Returns the first card in the hand with this action name; First throws when there is
        // none, which fails the test.
        return Fight.availableActionsArea.GetComponentsInChildren<ActionController>().First(a => a.action.actionName == actionName).gameObject;
    }

    /// <summary>Plays the best card the drawn hand allows, as a player would, then ends the turn.</summary>
    private static void PlayerTurn()
    {
        // Tries Aim with Shoot, then Shoot alone; both can be played in one turn when the hand
        // holds enough cards.
        foreach (string[] combo in new[] { new[] { "Aim", "Shoot" }, new[] { "Shoot" } })
        {
            // Worked: the Aim and Shoot combo is played only if the turn deck holds at least one
            // Aim and one Shoot. Each name needs as many copies as it appears in the combo.
            if (!combo.All(a => Fight.playerTurnDeck.Count(x => x.actionName == a) >= combo.Count(c => c == a))) continue;
            foreach (string a in combo) { Card(a).GetComponent<ActionController>().ClickAction(); Host.Frame(); }
            // Return plays the selection only while the play button is enabled; with too few
            // bullets it stays disabled.
            if (Fight.playCardActivate.GetComponent<Button>().interactable) { Host.Press(KeyCode.Return); Host.Frame(); }
        }
        // Space ends the turn.
        Host.Press(KeyCode.Space);
        Host.Frame();
    }

    private static void UntilPlayersTurnOrEnd()
    {
        // Frames run until the player's turn comes back, a win or lose panel shows, or the manager
        // is gone. The cap of 2000 frames keeps a stuck fight from looping forever.
        for (int i = 0; i < 2000 && Fight != null && !Fight.playerTurn && !Fight.winPanelActive && !Fight.losePanelActive; i++) Host.Frame();
    }

    [Fact]
    public void AWholeFightFromWeaponChoiceToTheLoot()
    {
        DialogueManager.AddConversation("EN/Events/Wolves Defeated");
        OpenFight("enemy_wolves");
        OnScene("Inventory", FillInventory);
        Assert.Equal("Fights", SceneManager.GetActiveScene().name);
        Assert.Equal(2, Fight.startingCharactersArea.transform.childCount);
        ItemController firstSlot = Fight.startingCharactersArea.GetComponentsInChildren<ItemController>().First(i => i.name == "FirstSlot");
        Assert.Equal("item_pistol", firstSlot.item.id);
        Assert.True(firstSlot.GetComponent<Toggle>().isOn);
        // Choosing weapon 1 in the first slot is expected to bring up the wolves' two melee
        // enemies.
        firstSlot.SelectWeapon(1);
        Assert.Equal(2, Fight.enemyMelee.transform.childCount);
        Assert.All(GameObject.FindGameObjectsWithTag("Enemy"), e => Assert.NotNull(e.GetComponent<SilhouettePrefabController>()));

        Fight.StartFight();
        Assert.True(Fight.playerTurn);
        // Starting the fight gives the player the turn with a hand of 12 cards.
        Assert.Equal(12, Fight.playerTurnDeck.Count);
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Ally").Length);
        float enemyHp = Fight.enemy.totalHp;
        int bullets = GameManager.GetItemQuantity("item_bullets");

        // At most 20 turns, each played by PlayerTurn and waited out, until the enemy's total hp
        // is gone.
        for (int turn = 0; turn < 20 && Fight.enemy.totalHp > 0; turn++)
        {
            PlayerTurn();
            UntilPlayersTurnOrEnd();
        }
        Assert.True(Fight.enemy.totalHp <= 0);
        Assert.True(GameManager.GetItemQuantity("item_bullets") < bullets);
        Assert.True(Fight.winPanel.activeSelf);
        Assert.NotEmpty(GameObject.Find("FightCanvas").GetComponentsInChildren<FloatingText>());
        // Over 70 frames the win panel hands over to the Inventory scene in mode 3, with Fights
        // unloaded and the meat as the only loot.
        Host.Frames(70);
        Assert.Equal("Inventory", SceneManager.GetActiveScene().name);
        Assert.Equal(3, GameManager.actualInventoryMode);
        Assert.DoesNotContain("Fights", Host.LoadedScenes);
        Assert.Equal("item_meat", GameManager.inventoryManager.loot.Single().id);
        GameManager.inventoryManager.TakeAll();
        GameManager.inventoryManager.CloseScene(true);
        // Closing the inventory after taking the loot is expected to set the wolves' defeat
        // conversation, by its bare name.
        Assert.Equal("Events/Wolves Defeated", GameManager.actualDialogue);
    }

    [Fact]
    public void ALostFightPlaysTheEnemysDialogueOrEndsTheGame()
    {
        // Each case resets the host and the conversation database first, so the second fight
        // starts from a clean state.
        foreach (var (enemyId, after) in new[] { ("enemy_wolves", "Dialogue"), ("enemy_raiders", "GameOver") })
        {
            ResetHost();
            DialogueManager.ResetDatabase();
            DialogueManager.AddConversation("EN/Events/Wolves Won");
            // With 1 hp each, the party is expected to lose within the 30 enemy turns allowed.
            OpenFight(enemyId, 1f);
            Fight.StartFight();
            for (int turn = 0; turn < 30 && !Fight.losePanelActive; turn++)
            {
                // Space ends every turn without a card, and the turn must pass to the enemy.
                Host.Press(KeyCode.Space);
                Host.Frame();
                Assert.False(Fight.playerTurn);
                UntilPlayersTurnOrEnd();
            }
            Assert.True(Fight.losePanel.activeSelf);
            // After 70 frames the wolves lead to the Dialogue scene and their conversation, and
            // the raiders lead to GameOver with gameOver set.
            Host.Frames(70);
            Assert.Equal(after, SceneManager.GetActiveScene().name);
            Assert.DoesNotContain("Fights", Host.LoadedScenes);
            Assert.Equal(enemyId == "enemy_raiders", GameManager.gameOver);
            if (after == "Dialogue") Assert.Equal("Events/Wolves Won", GameManager.actualDialogue);
        }
    }

    /// <summary>
    /// Generic form of Field, for private fields of any type, such as the effect lists and integer
    /// counters.
    /// </summary>
    private static T Private<T>(string name)
    {
        return (T)typeof(FightsManager).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Fight);
    }

    /// <summary>
    /// Text of the first Text under a card's display.
    /// </summary>
    private static string Shown(GameObject display) { return display.GetComponentInChildren<Text>().text; }

    [Fact]
    public void DecksDamageMoraleEffectsAmmoAndTheAi()
    {
        OpenFight("enemy_wolves");
        GameManager.AddItemToInventory("ExplosiveGrenade", 1);
        Fight.StartFight();

        // Decks: weapon, armour and other actions, a miss per missing skill level (five without
        // a weapon), trimmed to 12 while misses are 45% or more; the enemy's padded to 12.
        Assert.Equal(12, Fight.playerBaseDeck.Count);
        // Worked: 7 misses in 12 is about 58% for the player, and 6 in 12 is 50% for the enemy.
        Assert.Equal(7, Fight.playerBaseDeck.Count(a => a.id == "action_MalusMiss"));
        Assert.Equal(12, Fight.enemyBaseDeck.Count);
        Assert.Equal(6, Fight.enemyBaseDeck.Count(a => a.id == "action_MalusMiss"));

        // Damage: card x tiers x (own inflicted by morale) x (enemy suffered by morale), rounded.
        Card("Shoot").GetComponent<ActionController>().ClickAction();
        // Shoot alone shows 10 damage; with Aim added, the pair shows as the aimed shot with 25.
        Assert.Equal("10", Shown(Fight.cardDamages));
        Card("Aim").GetComponent<ActionController>().ClickAction();
        Assert.Equal(GameManager.GetLocalizedString("string_card_aimedShot"), Fight.cardName.GetComponent<Text>().text);
        Assert.Equal("25", Shown(Fight.cardDamages));
        Assert.Equal("2", Shown(Fight.cardAlliesMorale));
        Assert.Equal("5", Shown(Fight.cardEnemiesMorale));
        int bullets = GameManager.GetItemQuantity("item_bullets");
        // Worked: 15 hp left with the slider at 0.375 means a starting total of 40, less the 25
        // dealt. The pair costs 2 bullets.
        Fight.ActivateCard();
        Assert.Equal(15f, Fight.enemy.totalHp);
        Assert.Equal(15f, Private<float>("actualEnemiesMoraleValue"));
        Assert.Equal(52f, Private<float>("actualAlliesMoraleValue"));
        Assert.Equal(bullets - 2, GameManager.GetItemQuantity("item_bullets"));
        Assert.Equal(0.375f, Fight.sliderEnemiesHP.GetComponent<Slider>().value);

        // Consumables: one a turn, bullets five at a time, each adding its actions to the hand.
        Assert.True(Fight.explosiveGrenade.GetComponent<Button>().interactable);
        Assert.True(Fight.bulletButton.GetComponent<Button>().interactable);
        // Using the grenade spends it, disables the bullet button (one consumable a turn) and adds
        // Throw to the hand.
        Fight.AddOneShotElement("ExplosiveGrenade");
        Assert.Equal(0, GameManager.GetItemQuantity("ExplosiveGrenade"));
        Assert.False(Fight.bulletButton.GetComponent<Button>().interactable);
        Assert.Contains(Fight.playerTurnDeck, a => a.actionName == "Throw");

        // Ammo: a card that costs more bullets than there are can't be played.
        GameManager.items.Single(i => i.id == "item_bullets").quantity = 0;
        Card("Shoot").GetComponent<ActionController>().ClickAction();
        Assert.False(Fight.playCardActivate.GetComponent<Button>().interactable);
        Assert.True(Fight.cardNoBullets.activeSelf);
        // Clicking the selected card again takes it back out of the selection before the Guard is
        // played.
        Fight.selectedActionsArea.GetComponentInChildren<ActionController>().ClickAction();
        Host.Frame();

        // Effects last by the turns of the side they target: the guard halves the bite, then expires.
        Card("Guard").GetComponent<ActionController>().ClickAction();
        Fight.ActivateCard();
        Assert.Single(Private<List<PlayCardEffect>>("alliesActiveEffects"));
        Assert.Single(Fight.alliesEffectsContainer.GetComponentsInChildren<EffectController>());
        // Ending the turn leaves the guard active, because it lasts by the enemy's turns.
        // numMaxCards reads 1, and the AI timer lies between 0.19 and 0.31.
        Fight.EndTurn();
        Assert.Single(Private<List<PlayCardEffect>>("alliesActiveEffects"));
        Assert.Equal(1, Private<int>("numMaxCards"));
        Assert.InRange(Private<float>("timerIA"), 0.19f, 0.31f);

        // On the enemy's turn a multi-melee shows its damage on the allies, as every attack does.
        Fight.ShowEffect(new PlayCard { visualEffect = "MultiMelee" }, 9, 0, 0);
        Assert.Contains(GameObject.Find("FightCanvas").GetComponentsInChildren<FloatingText>(), t => t.anim.GetComponent<Text>().text == "9");

        // Rolls: damage first, then power rolls of 1, under the probability, take the strongest combo at once:
        // the frenzy, halved by the guard (a fallback pick of 1 would be the bite).
        SetRolls(1, 1, 1, 1);
        float hp = Private<float>("actualAlliesHPValue");
        UntilPlayersTurnOrEnd();
        Assert.Empty(Private<List<PlayCardEffect>>("alliesActiveEffects"));
        Assert.Equal(7f, hp - Private<float>("actualAlliesHPValue"));
        // An erosion shield kept as a negative value absorbs the bites and shrinks toward 0.
        PlayCardEffect shield = new PlayCardEffect { effectTarget = "Allies", objectModified = "Melee", modifierDirection = "Suffered", modifierType = "ErosionValue", modifierValue = -90, duration = 3 };
        Private<List<PlayCardEffect>>("alliesActiveEffects").Add(shield);
        hp = Private<float>("actualAlliesHPValue");
        Fight.EndTurn();
        SetRolls(1, 1, 1, 1);
        UntilPlayersTurnOrEnd();
        // Worked: a shield of -90 on the allies' suffered melee keeps their hp unchanged through
        // the enemy turn and ends between -89 and -1.
        Assert.Equal(hp, Private<float>("actualAlliesHPValue"));
        Assert.InRange(shield.modifierValue, -89f, -1f);
        // A scream made seconds after its prefab lives until its particle ends.
        Host.Frames(90);
        Fight.ShowEffect(new PlayCard { visualEffect = "MoralDamage" }, 0, 0, 4);
        Host.Frame();
        Assert.NotNull(GameObject.Find("ScreamParticle"));
        // After 60 more frames the particle is gone, and the scream with it.
        Host.Frames(60);
        Assert.Null(GameObject.Find("ScreamParticle"));
    }
}
