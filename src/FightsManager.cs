/*
 * Runs a turn-based card fight between the present party and one enemy. Start reads both sides
 * from GameManager and opens a weapon-selection panel; StartFight then builds the base decks,
 * places the allied silhouettes and gives the first turn to StartPlayerTurn. On each turn 12
 * actions are drawn from a draw pile into UI buttons. Selecting buttons moves actions between a
 * turn deck and a selected deck, and ShowPlayCard matches the selected names against play cards,
 * either to preview the result or to apply damage, morale and effects. EndTurn switches sides,
 * Update drives the enemy's steps through NextStepIA on a timer, and the win and lose panels fade
 * in before the next scene loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FightsManager : MonoBehaviour {

    /// <summary>
    /// Start moves this object to the main camera's position, so the fight UI is placed where the
    /// camera already is.
    /// </summary>
    public GameObject localCamera;

    //VARIABILI PER I CONSUMABILI
    [Header("Oggetti per i consumabili")]
    public GameObject bulletButton;
    public GameObject explosiveGrenade;
    public GameObject incendiaryGrenade;
    public GameObject smokeGrenade;
    /// <summary>
    /// Gates the four consumable buttons in UpdateCounters. StartPlayerTurn sets it to true;
    /// StartEnemyTurn and AddOneShotElement set it to false, so after one consumable is used the
    /// buttons stay off until the next player turn.
    /// </summary>
    bool activeButtons;

    //VARIABILI PER LA GESTIONE DELLE MOSSE
    [Header("Oggetti per le mosse")]
    public GameObject cardName;
    public GameObject cardDescription;
    public GameObject cardImage;
    /// <summary>
    /// ShowPlayCard makes this button interactable only during the player turn, when a play card
    /// matches the selection and its ammo cost is zero or covered by the bullets in the inventory.
    /// </summary>
    public GameObject playCardActivate;
    public GameObject cardDamages;
    public GameObject cardAlliesMorale;
    public GameObject cardEnemiesMorale;
    /// <summary>
    /// ShowPlayCard shows exactly one of cardBullets and cardNoBullets when the matched card costs
    /// ammo, depending on whether the inventory holds at least that many bullets.
    /// </summary>
    public GameObject cardBullets;
    public GameObject cardNoBullets;
    /// <summary>
    /// Only the first two entries of a play card's Effects list get a preview slot; any further
    /// effects are still applied on activation but are not shown.
    /// </summary>
    public GameObject cardEffect1;
    public GameObject cardEffect2;

    //VARIABILI PER LA GESTIONE DELLE SILHOUETTES
    [Header("Oggetti per Silhouette")]
    public GameObject alliedRanged;
    public GameObject alliedMelee;
    public GameObject enemyMelee;
    public GameObject enemyRanged;
    /// <summary>
    /// Holds the ParticleCombatDamageEffect component, which is used for the encounter start, every
    /// turn change and the visuals picked in ShowEffect.
    /// </summary>
    public GameObject particleManager;

    //VARIABILI PER LA GESTIONE DELLE AVATAR
    [Header("Oggetti per Avatar")]
    public GameObject alliedRangedAvatars;
    public GameObject alliedMeleeAatars;
    public GameObject enemyRangedAvatars;
    public GameObject enemyMeleeAvatars;
    public GameObject playerAvatar;
    public GameObject enemyAvatar;

    //VARIABILI PER LA GESTIONE DEI PANNELLI
    [Header("Pannelli")]
    public GameObject generalCanvas;
    public GameObject startingCharactersPanel;
    public GameObject startingCharactersArea;
    /// <summary>
    /// UI buttons of the cards in the available area. NextStepIA looks up the enemy's next action
    /// here by name, and EndTurn destroys every entry.
    /// </summary>
    private List<GameObject> actionsList = new List<GameObject>();
    /// <summary>
    /// UI buttons of the cards in the selected area, kept apart from actionsList so that activation
    /// can destroy just these.
    /// </summary>
    private List<GameObject> selectedActionsList = new List<GameObject>();
    public GameObject actionsArea;
    public GameObject availableActionsArea;
    public GameObject selectedActionsArea;
    public GameObject fightingPanel;

    //VARIABILI PER I PREFABS
    [Header("Prefab")]
    public GameObject silouhettePrefab;
    public GameObject weaponSelectorPrefab;
    public GameObject actionPrefab;
    public GameObject effectPrefab;

    //VARIABILI PER LE BARRE DI STATO
    [Header("Slider")]
    public GameObject sliderAlliesHP;
    public GameObject sliderAlliesMorale;
    /// <summary>
    /// Sum of hp plus armour bonusHP over the present characters, computed in
    /// OpenAlliedWeaponPanel; actualAlliesHPValue is the matching pooled current value that enemy
    /// attacks lower.
    /// </summary>
    private float totalAlliesHPValue;
    private float actualAlliesHPValue;
    /// <summary>
    /// Allied morale always restarts at 50 out of 100; OpenAlliedWeaponPanel sets these values
    /// again.
    /// </summary>
    private float totalAlliesMoraleValue = 100;
    private float actualAlliesMoraleValue = 50;
    public GameObject sliderEnemiesHP;
    /// <summary>
    /// Starting enemy HP. The enemy's current HP is not kept here but in enemy.totalHp, which
    /// player attacks lower.
    /// </summary>
    private float totalEnemiesHPValue;
    public GameObject sliderEnemiesMorale;
    private float totalEnemiesMoraleValue;
    /// <summary>
    /// Starts at half of enemy.totalMorale and is clamped between 0 and totalEnemiesMoraleValue
    /// whenever a card is activated.
    /// </summary>
    private float actualEnemiesMoraleValue;

    //VARIABILI PER GLI EFFETTI
    [Header("Effetti")]
    public GameObject alliesEffectsContainer;
    public GameObject enemiesEffectsContainer;
    /// <summary>
    /// UI icons built by RefreshEffects. They are destroyed and recreated on every refresh, so no
    /// other code should hold on to them.
    /// </summary>
    public List<GameObject> alliesEffectsObjects;
    public List<GameObject> enemiesEffectsObjects;
    /// <summary>
    /// Effects in force on each side. Each element is a clone made in ShowPlayCard, so changing its
    /// duration or modifierValue does not touch the card definition.
    /// </summary>
    private List<PlayCardEffect> alliesActiveEffects;
    private List<PlayCardEffect> enemiesActiveEffects;

    //VARIABILI PER LE STATISTICHE
    [Header("Statistiche")]
    public GameObject statAlliesHP;
    public GameObject statAlliesMorale;
    public GameObject statEnemiesHP;
    public GameObject statEnemiesMorale;
    public GameObject statAlliesInflictedDmg;
    public GameObject statAlliesSufferedDmg;
    public GameObject iconAlliesInflictedDmg;
    public GameObject iconAlliesSufferedDmg;
    public GameObject statEnemiesInflictedDmg;
    public GameObject statEnemiesSufferedDmg;
    public GameObject iconEnemiesInflictedDmg;
    public GameObject iconEnemiesSufferedDmg;

    //VARIABILI PER I MAZZI
    [Header("Mazzi")]
    public List<Action> playerDeck;
    public List<Action> playerBaseDeck;
    public List<Action> playerTurnDeck;
    public List<Action> playerSelectedDeck;
    public List<Action> enemyDeck;
    public List<Action> enemyBaseDeck;
    public List<Action> enemyTurnDeck;
    public List<Action> enemySelectedDeck;

    //VARIABILI PER LA GESTIONE DEL TURNO
    [Header("Gestione turno")]
    public GameObject endTurnButton;
    public GameObject activateButton;
    public GameObject labelPlayerTurn;
    public GameObject labelEnemyTurn;
    /// <summary>
    /// Chooses the branch in ShowPlayCard (which cards can match, who hits whom, which effect list
    /// a card writes to) and blocks player input during the enemy turn.
    /// </summary>
    public bool playerTurn;
    public GameObject labelMessage;

    //VARIABILI PER LA GESTIONE DELL'IA
    [Header("Gestione IA")]
    public Enemy enemy;
    /// <summary>
    /// While this is true, Update counts timerIA down and calls NextStepIA when it reaches zero.
    /// NextStepIA clears it at once and sets it again only when another step should follow.
    /// </summary>
    bool inFightIA;
    float timerIA;
    /// <summary>
    /// Number of play cards the enemy tries this turn, compared with numActualCard, which
    /// NextStepIA increments after each activation.
    /// </summary>
    int numMaxCards;
    int numActualCard;
    /// <summary>
    /// seekingDeck is the enemy's candidate play cards in priority order. reseekingDeck collects
    /// the candidates found playable while scanning, and seekingActions holds the action names
    /// still to be selected for the chosen card.
    /// </summary>
    List<PlayCard> seekingDeck;
    List<PlayCard> reseekingDeck;
    List<string> seekingActions;

    //VARIABILI PER I TOOLTIP
    [Header("Tooltip")]
    public GameObject tooltipPrefab;
    public GameObject tooltipParent;
    /// <summary>
    /// Set by each SetTooltip overload; Update counts timerTooltip down and then calls ShowTooltip.
    /// HideTooltip clears it.
    /// </summary>
    bool timingShowTooltip;
    float timerTooltip;
    GameObject actualTooltip;

    //VARIABILE PER FINESTRE DI FINE COMBATTIMENTO
    [Header("Canvas end fight")]
    public GameObject winPanel;
    /// <summary>
    /// Set by WinFight; Update raises the panel alpha each frame and calls WinFightEnd once the
    /// alpha reaches 1.
    /// </summary>
    public bool winPanelActive;
    /// <summary>
    /// Alpha added to the panel per frame, computed once in Start from that frame's deltaTime.
    /// Example: with a deltaTime of 0.02 and speed 1 the panel becomes opaque after 50 frames.
    /// </summary>
    float winTimeParameter;
    public float winFadeSpeed;
    public GameObject losePanel;
    public bool losePanelActive;
    float loseTimeParameter;
    public float loseFadeSpeed;

    void Awake()
    {
        // Registers this instance so that other code can reach the fight through
        // GameManager.fightsManager.
        GameManager.fightsManager = this;        
    }

    // Use this for initialization
    void Start() {

        // Places this fight's camera at the position of the camera that was main when the fight
        // scene started.
        localCamera.transform.position = Camera.main.transform.position;

        // The flag is cleared before the dialogue starts, so the fights tutorial plays only once.
        if (GameManager.tutorialFights)
        {
            GameManager.tutorialFights = false;
            GameManager.StartDialogue("Tutorial/Fights", (int)DialoguePosition.Tutorial);
        }

        // Both fade speeds are fixed at 1 here, so any values set in the inspector have no effect.
        winFadeSpeed = 1;
        loseFadeSpeed = 1;
        winTimeParameter = Time.deltaTime * (1 / winFadeSpeed);
        loseTimeParameter = Time.deltaTime * (1 / loseFadeSpeed);
        activeButtons = false;

        // Takes the first character marked isPlayer; its small avatar is shown on the allied side.
        var player = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();
        playerAvatar.GetComponent<RawImage>().texture = player.avatarSmall;

        // The fight uses the Clone of the enemy whose id matches GameManager.actualFightId. Later
        // code subtracts damage from this object's totalHp.
        enemy = GameManager.enemies.Where(x => x.id == GameManager.actualFightId).FirstOrDefault().Clone();
        totalEnemiesHPValue = enemy.totalHp;
        totalEnemiesMoraleValue = enemy.totalMorale;
        // Example: an enemy with totalMorale 80 starts the fight at 40.
        actualEnemiesMoraleValue = enemy.totalMorale / 2f;
        enemyAvatar.GetComponent<RawImage>().texture = enemy.avatarSmall;

        alliesActiveEffects = new List<PlayCardEffect>();
        enemiesActiveEffects = new List<PlayCardEffect>();

        playerDeck = new List<Action>();
        playerBaseDeck = new List<Action>();
        playerTurnDeck = new List<Action>();
        playerSelectedDeck = new List<Action>();

        enemyDeck = new List<Action>();
        enemyBaseDeck = new List<Action>();        
        enemyTurnDeck = new List<Action>();
        enemySelectedDeck = new List<Action>();        

        seekingDeck = new List<PlayCard>();
        reseekingDeck = new List<PlayCard>();
        seekingActions = new List<string>();

        // activeButtons is still false here, so the counters show the quantities while every
        // consumable button stays non-interactable.
        UpdateCounters();

        //Carica la grafica dei nemici
        PlaceEnemies();

        //Apri il menu di selezione delle armi
        OpenAlliedWeaponPanel();

        //Aggiorna le barre di stato
        RefreshBarValue(sliderAlliesHP.GetComponent<Slider>(), totalAlliesHPValue, actualAlliesHPValue, false);
        // These bars read the totals that OpenAlliedWeaponPanel has just computed, so it must run
        // before them. The enemy HP bar is not refreshed at this point.
        RefreshBarValue(sliderAlliesMorale.GetComponent<Slider>(), totalAlliesMoraleValue, actualAlliesMoraleValue, false);
        RefreshBarValue(sliderEnemiesMorale.GetComponent<Slider>(), totalEnemiesMoraleValue, actualEnemiesMoraleValue, false);
        //Aggiorna le statistiche
        RefreshStatistics(
            actualAlliesHPValue,
            totalAlliesHPValue,
            actualAlliesMoraleValue,
            totalAlliesMoraleValue,
            1,
            1,
            enemy.totalHp,
            totalEnemiesHPValue,
            actualEnemiesMoraleValue,
            totalEnemiesMoraleValue,
            1,
            1);
    }

    // Update is called once per frame
    void Update() {
        //Gestione IA
        if (inFightIA)
        {
            // NextStepIA decides itself whether to set a new timer, so nothing else calls it while
            // the flag is down.
            if(timerIA > 0)
            {
                timerIA -= Time.deltaTime;
            }
            else
            {
                NextStepIA();
            }
        }

        //Gestione timer tooltip
        if (timingShowTooltip)
        {
            // The tooltip has already been built by SetTooltip; it is made visible only once the
            // delay returned by CreateTooltip has run out.
            if(timerTooltip > 0)
            {
                timerTooltip -= Time.deltaTime;
            }
            else
            {
                ShowTooltip();
            }
        }

        //Eventi tastiera
        if(Input.GetKeyDown(KeyCode.Space) && GameManager.actualScene == "Fights")
        {
            // Space ends the turn only in the Fights scene, during the player turn, and when the
            // end-turn button is interactable, so the key follows the same rules as the button.
            if (playerTurn && endTurnButton.GetComponent<Button>().interactable)
            {
                EndTurn();
            }
        }
        else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            // Because of the else, a frame in which Space is also pressed ignores Enter. Enter
            // activates the previewed card only when the activate button would allow it.
            if (GameManager.actualScene == "Fights" && playerTurn && activateButton.GetComponent<Button>().interactable)
            {
                ActivateCard();
            }
        }

        //Aapertura/chiusura finestra vittoria
        if (winPanelActive)
        {
            // Color is a struct, so the new alpha is written back as a whole new Color. Once the
            // alpha reaches 1 the flag is cleared first, so WinFightEnd runs just once.
            var c = winPanel.GetComponent<RawImage>().color;
            if(c.a < 1)
            {
                // The += changes the local copy c, and that copy's alpha is then used for the new
                // color.
                winPanel.GetComponent<RawImage>().color = new Color(c.r, c.g, c.b, c.a += winTimeParameter);
            }
            else
            {
                // Clearing the flag before WinFightEnd stops later frames from loading the
                // Inventory scene again.
                winPanelActive = false;
                WinFightEnd();
            }
        }
        if (losePanelActive)
        {
            var c = losePanel.GetComponent<RawImage>().color;
            if (c.a < 1)
            {
                losePanel.GetComponent<RawImage>().color = new Color(c.r, c.g, c.b, c.a += loseTimeParameter);
            }
            else
            {
                losePanelActive = false;
                LoseFightEnd();
            }
        }

        //Carica la musica di combattimento
        if (!GameManager.mapManager.musicSpeaker.isPlaying && !GameManager.musicOff)
        {
            // Whenever the map's music source is silent and music is enabled, the fight track is
            // loaded from Resources and played on a loop.
            var clipFight = Resources.Load("Audio/Soundtrack/Fight") as AudioClip;
            GameManager.PlayClipOnCurrentScene(clipFight, true);
        }
    }

    //Aggiorna i contatori dei consumabili
    public void UpdateCounters()
    {
        // The quantities are read again from the inventory on every call, so this method stays
        // correct after items are used or earned in the fight.
        var totalBullets = GameManager.GetItemQuantity("item_bullets");
        var totalExplosiveGrenade = GameManager.GetItemQuantity("ExplosiveGrenade");
        var totalIncendiaryGrenade = GameManager.GetItemQuantity("IncendiaryGrenade");
        var totalSmokeGrenade = GameManager.GetItemQuantity("SmokeGrenade");

        bulletButton.GetComponentInChildren<Text>().text = totalBullets.ToString();
        explosiveGrenade.GetComponentInChildren<Text>().text = totalExplosiveGrenade.ToString();
        incendiaryGrenade.GetComponentInChildren<Text>().text = totalIncendiaryGrenade.ToString();
        smokeGrenade.GetComponentInChildren<Text>().text = totalSmokeGrenade.ToString();

        // The bullet button needs more than 4 bullets because AddOneShotElement takes 5 bullets
        // per use, while each grenade takes 1.
        bulletButton.GetComponent<Button>().interactable = totalBullets > 4 && activeButtons;
        explosiveGrenade.GetComponent<Button>().interactable = totalExplosiveGrenade > 0 && activeButtons;
        incendiaryGrenade.GetComponent<Button>().interactable = totalIncendiaryGrenade > 0 && activeButtons;
        smokeGrenade.GetComponent<Button>().interactable = totalSmokeGrenade > 0 && activeButtons;        
    }

    //Posiziona le silhouette delle sagome
    public void PlaceEnemies()
    {
        // Adds one silhouette per entry in each list. The entry is both the
        // SilhouettePrefabController id and the Resources path of the texture.
        foreach(var silhouette in enemy.silhouettesRangedList)
        {
            var go = Instantiate(silouhettePrefab, enemyRanged.transform);
            go.GetComponent<SilhouettePrefabController>().silhouetteID = silhouette;
            go.GetComponent<RawImage>().texture = Resources.Load(silhouette) as Texture;
            // Rotating 180 degrees around Y mirrors the image horizontally. The object takes its
            // parent's scale and is tagged Enemy.
            go.transform.Rotate(new Vector3(0, 180, 0));
            go.transform.localScale = enemyRanged.transform.localScale;
            go.gameObject.tag = "Enemy";
        }

        foreach (var silhouette in enemy.silhouettesMeleeList)
        {
            var go = Instantiate(silouhettePrefab, enemyMelee.transform);            
            go.GetComponent<SilhouettePrefabController>().silhouetteID = silhouette;
            go.GetComponent<RawImage>().texture = Resources.Load(silhouette) as Texture;
            go.transform.Rotate(new Vector3(0, 180, 0));
            go.transform.localScale = enemyMelee.transform.localScale;
            go.gameObject.tag = "Enemy";
        }
    }

    public void LoadAlliedSilhouette(string partyMember, Item weapon)
    {
        // With no weapon the character counts as Melee. Any equipSlot other than "Melee" puts the
        // silhouette into the ranged container.
        string slot = weapon != null ? weapon.equipSlot : "Melee";
        GameObject container = slot == "Melee" ? alliedMelee : alliedRanged;
        var go = Instantiate(silouhettePrefab, container.transform);
        // Example: the player with no weapon loads "Silhouettes/Party/Player_Melee".
        go.GetComponent<RawImage>().texture = Resources.Load($"Silhouettes/Party/{partyMember}_{slot}") as Texture;
        go.transform.localScale = new Vector3(1, 1, 1);
        go.gameObject.tag = "Ally";
    }

    //Apri il menu delle armi
    public void OpenAlliedWeaponPanel()
    {
        // Besides building the selectors, this method sets the allied HP totals and resets allied
        // morale. Start relies on this before it refreshes the bars.
        int hp = 0;
        int actualHp = 0;
        // Puts the player first and the other present characters after it by order, which is also
        // the order of the selectors in the panel.
        var allies = GameManager.characters.Where(x => x.isPresent).OrderByDescending(x => x.isPlayer).ThenBy(x => x.order);
        foreach (var ally in allies)
        {
            var go = Instantiate(weaponSelectorPrefab, startingCharactersArea.transform);
            go.transform.localScale = startingCharactersArea.transform.localScale;
            go.GetComponentInChildren<RawImage>().texture = ally.avatar;
            go.GetComponent<CharacterWeaponSelectorController>().character = ally;

            var weapon1 = ally.inventory.Where(x => x.currentSlot == "Weapon1").FirstOrDefault();
            var firstSlotSelector = go.GetComponentsInChildren<Toggle>().Where(x => x.name == "FirstSlot").FirstOrDefault().gameObject;
            firstSlotSelector.GetComponent<ItemController>().item = weapon1;
            firstSlotSelector.GetComponent<ItemController>().character = ally;
            // Slot one is toggled on whenever it holds a weapon. An empty slot can't be toggled,
            // and its background is made fully transparent.
            firstSlotSelector.GetComponent<Toggle>().isOn = weapon1 != null ? true : false;
            firstSlotSelector.GetComponent<Toggle>().interactable = weapon1 != null ? true : false;
            firstSlotSelector.GetComponentsInChildren<RawImage>(true).Where(x => x.name == "Background").FirstOrDefault().texture = weapon1 != null ? weapon1.icon : null;
            firstSlotSelector.GetComponentsInChildren<RawImage>(true).Where(x => x.name == "Background").FirstOrDefault().color = new Color(1, 1, 1, weapon1 != null ? 0.5f : 0);

            var weapon2 = ally.inventory.Where(x => x.currentSlot == "Weapon2").FirstOrDefault();
            var secondSlotSelector = go.GetComponentsInChildren<Toggle>().Where(x => x.name == "SecondSlot").FirstOrDefault().gameObject;
            secondSlotSelector.GetComponent<ItemController>().item = weapon2;
            secondSlotSelector.GetComponent<ItemController>().character = ally;
            // Slot two starts selected only when slot one is empty. In that case defaultWeapon
            // becomes 2, which StartFight and CreateDecks use to pick the weapon.
            secondSlotSelector.GetComponent<Toggle>().isOn = weapon1 == null && weapon2 != null ? true : false;
            if (weapon1 == null && weapon2 != null)
                ally.defaultWeapon = 2;
            secondSlotSelector.GetComponent<Toggle>().interactable = weapon2 != null ? true : false;
            secondSlotSelector.GetComponentsInChildren<RawImage>(true).Where(x => x.name == "Background").FirstOrDefault().texture = weapon2 != null ? weapon2.icon : null;
            secondSlotSelector.GetComponentsInChildren<RawImage>(true).Where(x => x.name == "Background").FirstOrDefault().color = new Color(1, 1, 1, weapon2 != null ? 0.5f : 0);

            var armor = ally.inventory.Where(x => x.currentSlot == "Armor").FirstOrDefault();
            // Armour bonusHP counts toward both the total and the current pool. Example: hp 30 at
            // 25 with +5 armour gives 35 and 30.
            if (armor != null)
            {
                actualHp += armor.bonusHP;
                hp += armor.bonusHP;
            }

            //Deseleziona tutte le armi se non ve ne sono
            if(weapon1 == null && weapon2 == null)
            {
                // A character with no weapon has both toggles switched off, and CreateDecks then
                // gives them five MalusMiss cards.
                go.GetComponent<ToggleGroup>().SetAllTogglesOff();
            }

            actualHp += Convert.ToInt32(ally.actualHp);
            hp += ally.hp;
        }
        // Example: two allies with hp 30 and 20, actual HP 25 and 20, and +5 armour on the first
        // give a total of 55 and a current value of 50.
        totalAlliesHPValue = hp;
        actualAlliesHPValue = actualHp;
        totalAlliesMoraleValue = 100;
        actualAlliesMoraleValue = 50;

    }

    //Esegue l'aggiornamento della barra di stato
    public void RefreshBarValue(Slider slider, float totalValue, float actualValue, bool animate)
    {
        // The slider gets the fraction of the current value over the total. Example: 30 of 120
        // sets it to 0.25.
        var newValue = actualValue / totalValue;
        slider.value = newValue;

        if (animate)
        {
            // This only sets the Animator's ValueChange bool to true; it is not reset here.
            slider.GetComponent<Animator>().SetBool("ValueChange", true);
        }
    }

    //Esegue l'aggiornamento delle statistiche
    public void RefreshStatistics(
        float playerActualHp,
        float playerTotalHp,
        float playerActualMorale,
        float playerTotalMorale,
        float playerCoeffInflicted,
        float playerCoeffSuffered,
        float enemyActualHp,
        float enemyTotalHp,
        float enemyActualMorale,
        float enemyTotalMorale,
        float enemyCoeffInflicted,
        float enemyCoeffSuffered
        )
    {
        statAlliesHP.GetComponent<Text>().text = string.Format("{0}/{1}", playerActualHp, playerTotalHp);
        statAlliesMorale.GetComponent<Text>().text = string.Format("{0}/{1}", playerActualMorale, playerTotalMorale);
        // Coefficients are shown with two decimals. Example: 1.5 is shown as "x1.50".
        statAlliesInflictedDmg.GetComponent<Text>().text = string.Format("x{0}", playerCoeffInflicted.ToString("#0.00"));
        statAlliesSufferedDmg.GetComponent<Text>().text = string.Format("x{0}", playerCoeffSuffered.ToString("#0.00"));
        iconAlliesInflictedDmg.GetComponent<RawImage>().texture = playerCoeffInflicted >= 1 ? Resources.Load("Actions/Effects/EffectsOffenceNormalUp") as Texture2D : Resources.Load("Actions/Effects/EffectsOffenceNormalDown") as Texture2D;
        // Up and down are swapped for suffered damage: a coefficient of 1 or more means more
        // damage taken, so it shows the defence-down icon.
        iconAlliesSufferedDmg.GetComponent<RawImage>().texture = playerCoeffSuffered >= 1 ? Resources.Load("Actions/Effects/EffectsDefenceNormalDown") as Texture2D : Resources.Load("Actions/Effects/EffectsDefenceNormalUp") as Texture2D;

        statEnemiesHP.GetComponent<Text>().text = string.Format("{0}/{1}", enemyActualHp, enemyTotalHp);
        statEnemiesMorale.GetComponent<Text>().text = string.Format("{0}/{1}", enemyActualMorale, enemyTotalMorale);
        statEnemiesInflictedDmg.GetComponent<Text>().text = string.Format("x{0}", enemyCoeffInflicted.ToString("#0.00"));
        statEnemiesSufferedDmg.GetComponent<Text>().text = string.Format("x{0}", enemyCoeffSuffered.ToString("#0.00"));
        iconEnemiesInflictedDmg.GetComponent<RawImage>().texture = enemyCoeffInflicted >= 1 ? Resources.Load("Actions/Effects/EffectsOffenceNormalUp") as Texture2D : Resources.Load("Actions/Effects/EffectsOffenceNormalDown") as Texture2D;
        iconEnemiesSufferedDmg.GetComponent<RawImage>().texture = enemyCoeffSuffered >= 1 ? Resources.Load("Actions/Effects/EffectsDefenceNormalDown") as Texture2D : Resources.Load("Actions/Effects/EffectsDefenceNormalUp") as Texture2D;
    }

    //Imposta tooltip su statistiche player HP
    public void ShowStatisticsAlliesHP()
    {
        ShowStatistics(true, false, false, false);
    }

    //Imposta tooltip su statistiche player morale
    public void ShowStatisticsAlliesMorale()
    {
        ShowStatistics(false, true, false, false);
    }

    //Imposta tooltip su statistiche nemico HP
    public void ShowStatisticsEnemiesHP()
    {
        ShowStatistics(false, false, true, false);
    }

    //Imposta tooltip su statistiche nemico morale
    public void ShowStatisticsEnemiesMorale()
    {
        ShowStatistics(false, false, false, true);
    }

    //Disabilita le statistiche visualizzate
    public void ShowStatisticsNone()
    {
        ShowStatistics(false, false, false, false);
    }

    //Mostra il valore di una singola statistica
    public void ShowStatistics(bool showAlliesHP, bool showAlliesMorale, bool showEnemiesHP, bool showEnemiesMorale)
    {
        //Mostra le statistiche dei player se richiesto
        statAlliesHP.SetActive(showAlliesHP);
        // The HP flag toggles only the HP text. The morale flag also toggles the inflicted and
        // suffered coefficient texts and their icons.
        statAlliesMorale.SetActive(showAlliesMorale);
        statAlliesInflictedDmg.SetActive(showAlliesMorale);
        statAlliesSufferedDmg.SetActive(showAlliesMorale);
        iconAlliesInflictedDmg.SetActive(showAlliesMorale);
        iconAlliesSufferedDmg.SetActive(showAlliesMorale);

        //Mostra le statistiche dei nemici se richiesto
        statEnemiesHP.SetActive(showEnemiesHP);
        statEnemiesMorale.SetActive(showEnemiesMorale);
        statEnemiesInflictedDmg.SetActive(showEnemiesMorale);
        statEnemiesSufferedDmg.SetActive(showEnemiesMorale);
        iconEnemiesInflictedDmg.SetActive(showEnemiesMorale);
        iconEnemiesSufferedDmg.SetActive(showEnemiesMorale);
    }

    //Esegue l'aggiornamento degli effetti delle attirudini
    public void RefreshEffects(List<PlayCardEffect> effectsList, GameObject effectsContainer, List<GameObject> effectsObjects)
    {
        //Elimina tutti gli oggetti
        foreach (var effectObject in effectsObjects)
        {
            // All old icons are destroyed and the list is cleared before rebuilding, so the icons
            // always match effectsList one to one and in the same order.
            Destroy(effectObject);
        }
        effectsObjects.Clear();

        //Crea tutti gli oggetti in base all'effetto
        foreach (var effect in effectsList)
        {
            var go = Instantiate(effectPrefab, effectsContainer.transform);
            go.transform.localScale = effectsContainer.transform.localScale;
            effectsObjects.Add(go);

            // A negative modifierValue uses iconNegative; zero or above uses iconPositive.
            go.GetComponent<RawImage>().texture = effect.modifierValue < 0 ? effect.iconNegative : effect.iconPositive;
            go.GetComponent<EffectController>().effect = effect;
        }

        //Imposta tooltip
        HideTooltip();
    }

    //Imposta combattimento
    public void StartFight()
    {
        startingCharactersPanel.GetComponent<CanvasGroupManager>().CanvasGroupActivator("000");
        labelMessage.SetActive(false);

        //Prepara i mazzi
        CreateDecks();

        fightingPanel.GetComponent<CanvasGroupManager>().CanvasGroupActivator("111");
        // Silhouettes are placed after CreateDecks and use the same defaultWeapon slot, so what is
        // shown matches the weapon whose actions went into the deck.
        foreach (var ally in GameManager.characters.Where(x => x.isPresent))
        {
            var weapon = ally.inventory.Where(x => x.currentSlot == $"Weapon{ally.defaultWeapon}").FirstOrDefault();
            LoadAlliedSilhouette(ally.isPlayer ? "Player" : ally.id, weapon);
        }

        // StartEncounter runs before the first CambiaTurno, and StartPlayerTurn calls CambiaTurno
        // once more.
        particleManager.GetComponent<ParticleCombatDamageEffect>().StartEncounter();
        particleManager.GetComponent<ParticleCombatDamageEffect>().CambiaTurno();

        StartPlayerTurn();
    }


    //Crea i mazzi del giocatore e del nemico
    public void CreateDecks()
    {
        //Aggiunge le azioni relative alle armi equipaggiate
        foreach (var member in GameManager.characters.Where(x => x.isPresent))
        {
            // Each present member adds the actions of the weapon in slot Weapon{defaultWeapon},
            // those of their armour, and their OtherActions to the player's base deck.
            var armor = member.inventory.Where(x => x.currentSlot == "Armor").FirstOrDefault();
            var weapon = member.inventory.Where(x => x.currentSlot == $"Weapon{member.defaultWeapon}").FirstOrDefault();
            if (weapon != null)
            {
                playerBaseDeck.AddRange(weapon.Actions);

                // The skill used is the first one whose id contains the weapon's equipSlot,
                // ignoring case. The member must have such a skill.
                var skill = member.Skills.Where(x => x.id.ToLower().Contains(weapon.equipSlot.ToLower())).FirstOrDefault();
                // Adds one MalusMiss for each level the skill lacks below 5. Example: skillLevel 3
                // runs i = 5 and 4, giving two miss cards; level 5 or higher gives none.
                for (int i = 5; i > skill.skillLevel; i--)
                {
                    var malusAction = GameManager.actions.Where(y => y.id == "action_MalusMiss").FirstOrDefault();
                    playerBaseDeck.Add(malusAction);
                }
            }
            else
            {
                // A member with no weapon in the default slot adds five MalusMiss cards in place
                // of weapon actions.
                var malusAction = GameManager.actions.Where(y => y.id == "action_MalusMiss").FirstOrDefault();
                for (int i = 0; i < 5; i++)
                {
                    playerBaseDeck.Add(malusAction);
                }
            }

            //Aggiunge le azioni relative all'armatura       
            if (armor != null)
            {
                playerBaseDeck.AddRange(armor.Actions);
            }
            // The base deck is added to and never cleared, so each call appends another full
            // build.
            playerBaseDeck.AddRange(member.OtherActions);

        }

        // Pads a short deck with MalusMiss up to 12, the number DrawFromDeck draws each turn.
        // Example: 9 cards get 3 miss cards.
        if (playerBaseDeck.Count < 12)
        {
            for (int i = playerBaseDeck.Count; i < 12; i++)
            {
                var malusAction = GameManager.actions.Where(y => y.id == "action_MalusMiss").FirstOrDefault();
                playerBaseDeck.Add(malusAction);
            }
        }
        else
        {
            // With 12 or more cards, MalusMiss cards are removed one at a time while they make up
            // 45% or more and the deck is larger than 12. Example: 20 cards with 10 misses go to
            // 19 with 9 (0.47), then 18 with 8 (0.44), and the loop stops.
            var malus = playerBaseDeck.Where(y => y.id == "action_MalusMiss").Count();
            for (int i = playerBaseDeck.Count - 1; i >= 0; i--)
            {
                var percentage = (float)malus / playerBaseDeck.Count;
                if (percentage >= 0.45f && playerBaseDeck.Count > 12)
                {
                    var malusAction = playerBaseDeck.Where(y => y.id == "action_MalusMiss").FirstOrDefault();
                    malus--;
                    playerBaseDeck.Remove(malusAction);
                }
                else
                    break;
            }
        }

        //Aggiunge le azioni del nemico
        enemyBaseDeck.AddRange(enemy.Actions);

        //Se il numero di carte è inferiore a 12 inserisce delle carte malus
        if (enemyBaseDeck.Count < 12)
        {
            // The enemy deck is only padded to 12 with MalusMiss; unlike the player's, it is never
            // trimmed.
            for (int i = enemyBaseDeck.Count; i < 12; i++)
            {
                var malusAction = GameManager.actions.Where(y => y.id == "action_MalusMiss").FirstOrDefault();
                enemyBaseDeck.Add(malusAction);
            }
        }

        //Prepara i due mazzi
        ShuffleDeck(playerDeck, playerBaseDeck);
        ShuffleDeck(enemyDeck, enemyBaseDeck);
    }


    //Ripristina il mazzo dal mazzo base
    public void ShuffleDeck(List<Action> deck, List<Action> baseDeck)
    {
        // Does not shuffle: it resets the draw pile to a copy of the base deck. DrawFromDeck
        // supplies the randomness by taking cards from random indices.
        deck.Clear();
        deck.AddRange(baseDeck);
    }

    //Avvia la sessione di gioco
    public void StartPlayerTurn()
    {
        //Attiva i pulsanti
        activeButtons = true;
        // Turns the consumable buttons back on for the new player turn, limited by the quantities
        // in the inventory.
        UpdateCounters();

        //Attiva il tasto di fine turno
        endTurnButton.GetComponent<Button>().interactable = true;

        //Indica che è il tuo turno di gioco
        playerTurn = true;
        particleManager.GetComponent<ParticleCombatDamageEffect>().CambiaTurno();
        labelPlayerTurn.SetActive(true);

        //Modifica la durata degli effetti su allies
        for (int i = alliesActiveEffects.Count - 1; i >= 0; i--)
        {
            // Allied effects that target Allies and enemy-side effects that target Enemies lose
            // one duration at the start of the player turn, which covers every effect the player's
            // cards create. Any effect at 0 or below is removed, even if it was not decremented
            // here.
            var effect = alliesActiveEffects[i];
            if (effect.effectTarget == "Allies")
                effect.duration--;

            if (effect.duration <= 0)
            {
                alliesActiveEffects.Remove(effect);
            }
        }
        //Modifica la durata degli effetti su enemies
        for (int i = enemiesActiveEffects.Count - 1; i >= 0; i--)
        {
            var effect = enemiesActiveEffects[i];
            if (effect.effectTarget == "Enemies")
                effect.duration--;

            if (effect.duration <= 0)
            {
                enemiesActiveEffects.Remove(effect);
            }
        }

        //Aggiorna gli effetti attivi
        RefreshEffects(alliesActiveEffects, alliesEffectsContainer, alliesEffectsObjects);
        RefreshEffects(enemiesActiveEffects, enemiesEffectsContainer, enemiesEffectsObjects);

        //Controlla se hai perso
        if (actualAlliesHPValue <= 0)
        {
            // LoseFight only starts the fade of the lose panel, so the player still draws this
            // turn's cards.
            LoseFight();
        }

        //Pesca le carte
        DrawFromDeck(playerDeck, playerBaseDeck, playerTurnDeck);
    }

    //Inizia il turno del tuo nemico
    public void StartEnemyTurn()
    {
        //Disattiva i pulsanti attive
        activeButtons = false;
        // The consumables and both turn buttons are disabled, so the player can't act while the AI
        // plays.
        UpdateCounters();

        //Disattiva i tasti
        endTurnButton.GetComponent<Button>().interactable = false;
        activateButton.GetComponent<Button>().interactable = false;

        //Indica che è il turno del nemico
        playerTurn = false;
        particleManager.GetComponent<ParticleCombatDamageEffect>().CambiaTurno();
        labelEnemyTurn.SetActive(true);

        //Modifica la durata degli effetti allies
        for (int i = alliesActiveEffects.Count - 1; i >= 0; i--)
        {
            // This mirrors StartPlayerTurn for the effects the enemy's cards create, which
            // ShowPlayCard stores with target Enemies in the allied list and target Allies in the
            // enemy list.
            var effect = alliesActiveEffects[i];
            if (effect.effectTarget == "Enemies")
                effect.duration--;

            if (effect.duration <= 0)
            {
                alliesActiveEffects.Remove(effect);
            }
        }
        //Modifica la durata degli effetti enemies
        for (int i = enemiesActiveEffects.Count - 1; i >= 0; i--)
        {
            var effect = enemiesActiveEffects[i];
            if (effect.effectTarget == "Allies")
                effect.duration--;

            if (effect.duration <= 0)
            {
                enemiesActiveEffects.Remove(effect);
            }
        }

        //Aggiorna gli effetti attivi
        RefreshEffects(alliesActiveEffects, alliesEffectsContainer, alliesEffectsObjects);
        RefreshEffects(enemiesActiveEffects, enemiesEffectsContainer, enemiesEffectsObjects);

        //Controlla se hai vinto
        if (enemy.totalHp <= 0)
        {
            // WinFight starts the fade, but the enemy still draws and the AI is still armed.
            WinFight();
        }

        //Pesca le carte
        DrawFromDeck(enemyDeck, enemyBaseDeck, enemyTurnDeck);

        //Seleziona le azioni per il turno del nemico
        numActualCard = 0;
        // The number of cards to play and the delay before the first step are both rolled from the
        // enemy's configured ranges.
        numMaxCards = Utilities.rnd.Next(enemy.iaMinCardsToPlay, enemy.iaMaxCardsToPlay);
        // The time values are tenths of a second. Example: a roll of 15 waits 1.5 seconds.
        timerIA = Utilities.rnd.Next(enemy.iaMinTime, enemy.iaMaxTime) * 0.1f;
        inFightIA = true;
    }

    //Passa al prossimo step dell'IA
    public void NextStepIA()
    {
        // Each call does one step: it starts a search, selects one action, or activates the card.
        // Every branch except EndTurn sets inFightIA again, so Update calls it again after the new
        // delay.
        inFightIA = false;

        // A new search starts only when nothing is in progress. While a card's actions are being
        // selected, either seekingDeck still holds the remaining candidates or enemySelectedDeck
        // is not empty.
        if (numActualCard < numMaxCards)
        {
            //Crea il mazzo con le carte da ordinare secondo i criteri stabiliti
            if(seekingDeck.Count == 0 && enemySelectedDeck.Count == 0)
            {
                bool firstPhaseComplete = false;
                var rndAggression = Utilities.rnd.Next(1, 100);
                // A roll no greater than iaAggression orders the candidates by damages; otherwise
                // by alliesMorale, then enemiesMorale, all from highest to lowest.
                seekingDeck = rndAggression <= enemy.iaAggression ? new List<PlayCard>(enemy.availablePlayCards.OrderByDescending(z => z.damages)) : new List<PlayCard>(enemy.availablePlayCards.OrderByDescending(z => z.alliesMorale).ThenByDescending(z => z.enemiesMorale));
                reseekingDeck.Clear();

                while (!firstPhaseComplete)
                {
                    //Se il mazzo è vuoto ed esiste un reseeking deck aggiorna il mazzo e lo svuota
                    if (seekingDeck.Count == 0)
                    {
                        // If the scan found no playable card, numActualCard is set to the maximum,
                        // so the next step ends the enemy turn.
                        if (reseekingDeck.Count == 0)
                        {
                            numActualCard = numMaxCards;
                            timerIA = Utilities.rnd.Next(enemy.iaMinTime, enemy.iaMaxTime) * 0.1f;
                            inFightIA = true;
                            return;
                        }
                        // When no card was chosen on the probability roll, one of the playable
                        // cards found during the scan is picked at random.
                        var rndEq = Utilities.rnd.Next(0, reseekingDeck.Count);
                        var eq = reseekingDeck[rndEq];
                        seekingActions = new List<string>(eq.Actions);
                        firstPhaseComplete = true;
                        break;
                    }

                    //Carica la prima carta dal mazzo
                    var card = seekingDeck[0];

                    //Carica le azioni dell'equipaggiamento
                    var equipmentActionsDictionary = card.Actions.Select(y => y).GroupBy(y => y).Select(y => new { Element = y.Key, Counter = y.Count() }).ToDictionary(y => y.Element, y => y.Counter);
                    // Counts each action name the card needs and each name in the enemy turn deck.
                    // The card is playable if every needed name is present at least as often.
                    // Example: a card needing A, A, B fits a hand with A, A, B but not one with a
                    // single A.
                    var availableActions = enemyTurnDeck.Select(y => y.actionName).Select(y => y).GroupBy(y => y).Select(y => new { Element = y.Key, Counter = y.Count() }).ToDictionary(y => y.Element, y => y.Counter);

                    //Verifica se è ammissibile nell'insieme
                    if (equipmentActionsDictionary.All(k => availableActions.ContainsKey(k.Key) && !(availableActions[k.Key] < k.Value)))
                    {
                        // Every playable card goes into reseekingDeck, so the fallback pick can
                        // only land on a card that fits the hand.
                        reseekingDeck.Add(card);
                        //Se il numero è inferiore ai parametri inseriti va come seek, altrimenti va alla fine come reseek
                        var rndPow = Utilities.rnd.Next(1, 100);
                        // A roll no greater than iaPowerfulProbability takes this card at once;
                        // otherwise the scan moves on to the next card in priority order.
                        if(rndPow <= enemy.iaPowerfulProbability)
                        {
                            seekingActions = new List<string>(card.Actions);
                            firstPhaseComplete = true;
                            break;
                        }                        
                    }

                    //Elimina la carta dal mazzo
                    seekingDeck.RemoveAt(0);
                }
            }

            //Esegue la selezione
            if (seekingActions.Count > 0)
            {
                var actionName = seekingActions[0];
                // Finds the first available UI button whose action has this name. Buttons already
                // moved to the selected area are in selectedActionsList, so they are never picked
                // again.
                var actionObject = actionsList.Where(g => g.GetComponent<ActionController>().action.actionName == actionName).FirstOrDefault();
                // Passing false moves the button from the available area to the selected area and
                // adds its action to enemySelectedDeck, as a player click would.
                SelectAction(actionObject, false, enemyTurnDeck, enemySelectedDeck);
                seekingActions.RemoveAt(0);
                // Once the last needed action is selected, the card is previewed; it is activated
                // only on the next step.
                if (seekingActions.Count == 0)
                {
                    ShowPlayCard(false, enemyTurnDeck, enemySelectedDeck);
                }
            }
            else
            {
                // An empty seekingActions means the previewed card is now activated. Clearing both
                // search lists lets the next step start a fresh search.
                ShowPlayCard(true, enemyTurnDeck, enemySelectedDeck);
                numActualCard++;
                seekingDeck.Clear();
                reseekingDeck.Clear();
            }

            // Every step except the one that ends the turn waits a new random delay before the
            // next.
            timerIA = Utilities.rnd.Next(enemy.iaMinTime, enemy.iaMaxTime) * 0.1f;
            inFightIA = true;
        }
        else
        {
            // When the planned number of cards is reached, EndTurn clears the enemy state and
            // starts the player turn.
            EndTurn();
        }

    }

    //Conclude il turno di gioco
    public void EndTurn()
    {
        //Cancella gli elementi UI
        foreach (var element in actionsList)
        {
            // UI from both areas is destroyed first. Calling ShowPlayCard with empty lists then
            // matches no card and hides every part of the preview.
            Destroy(element);
        }
        actionsList.Clear();
        foreach (var element in selectedActionsList)
        {
            Destroy(element);
        }
        selectedActionsList.Clear();

        //Disattiva la card di play selezionata
        ShowPlayCard(false, new List<Action>(), new List<Action>());

        // Cards left in the turn deck are discarded: DrawFromDeck already removed them from the
        // draw pile, so they return only when the pile is reset from the base deck.
        if (playerTurn)
        {
            //Svuota il mazzo del giocatore
            playerTurnDeck.Clear();
            playerSelectedDeck.Clear();

            //Disattiva il testo turno
            labelPlayerTurn.SetActive(false);

            //Esegui turno del nemico
            StartEnemyTurn();
        }
        else
        {
            //Svuota il mazzo del nemico
            inFightIA = false;
            // The AI is stopped and its pending actions are cleared, so no late NextStepIA runs
            // during the player turn.
            timerIA = 0;
            seekingActions.Clear();
            enemyTurnDeck.Clear();
            enemySelectedDeck.Clear();

            //Disattiva il testo turno
            labelEnemyTurn.SetActive(false);

            //Esegui turno del giocatore
            StartPlayerTurn();
        }
    }

    //Pesca 12 carte casuali dal mazzo passato per parametro
    public void DrawFromDeck(List<Action> deck, List<Action> baseDeck, List<Action> turnDeck)
    {

        //Se il numero di carte è inferiore a 12 ripesca l'intero mazzo
        if (deck.Count < 12)
        {
            // A pile with fewer than 12 cards is reset to the full base deck, and its remaining
            // cards are dropped. CreateDecks pads every base deck to at least 12, so the 12 draws
            // below always find a card.
            ShuffleDeck(deck, baseDeck);
        }

        //Crea le carte casuali sul mazzo del giocatore
        for (int i = 1; i <= 12; i++)
        {
            //Rimuovi la carta dal mazzo
            var index = Utilities.rnd.Next(0, deck.Count);
            // Drawing without replacement: each card leaves the pile, so one copy can't be drawn
            // twice in the same turn.
            var randAction = deck[index];
            deck.RemoveAt(index);

            //Aggiungi la carta al mazzo dei giocatori
            turnDeck.Add(randAction);

            //Crea l'oggetto UI per il giocatore
            var go = Instantiate(actionPrefab, availableActionsArea.transform);
            go.transform.localScale = availableActionsArea.transform.localScale;
            // Each drawn card gets its own interactable button in the available area and an entry
            // in actionsList, which SelectAction and NextStepIA work on.
            actionsList.Add(go);
            go.GetComponent<RawImage>().texture = randAction.icon;
            go.GetComponent<ActionController>().action = randAction;
            go.GetComponent<Button>().interactable = true;
            go.GetComponent<Animator>().enabled = true;
        }
    }

    //Aggiunge un elemento ammissibile nel mazzo
    public void AddOneShotElement(string elementId)
    {
        // Overload for the player's consumable buttons; it always adds the item's actions to the
        // player's turn deck.
        AddOneShotElement(elementId, playerTurnDeck, playerSelectedDeck);
    }

    //Aggiunge un elemento ammissibile nel mazzo
    public void AddOneShotElement(string elementId, List<Action> turnDeck, List<Action> selectedDeck)
    {
        //Seleziona l'elemento
        var item = GameManager.items.Where(x => x.id == elementId).FirstOrDefault();

        //Rimuove l'item dall'inventario e disattiva i pulsanti
        GameManager.AddItemToInventory(elementId, elementId == "item_bullets" ? -5 : -1);
        // Bullets cost 5 per use and other items 1. Disabling the buttons right after means one
        // consumable per player turn.
        activeButtons = false;
        UpdateCounters();

        // The item's actions go into both the UI and the turn deck, so they can take part in a
        // play card this turn; EndTurn discards them like the drawn cards.
        foreach (var itemAction in item.Actions)
        {
            //Crea i nuovi elementi
            var go = Instantiate(actionPrefab, availableActionsArea.transform);
            go.transform.localScale = availableActionsArea.transform.localScale;
            actionsList.Add(go);
            go.GetComponent<RawImage>().texture = itemAction.icon;
            go.GetComponent<ActionController>().action = itemAction;
            go.GetComponent<Button>().interactable = true;
            go.GetComponent<Animator>().enabled = true;

            //Imposta il mazzo del giocatore
            turnDeck.Add(itemAction);
        }

        //Aggiorna la carta visualizzata
        ShowPlayCard(false, turnDeck, selectedDeck);
    }

    //Seleziona l'azione corrente
    public void SelectAction(GameObject go, bool selected)
    {
        // Clicks are ignored during the enemy turn; the AI calls the four-argument overload
        // directly.
        if (playerTurn)
        {
            SelectAction(go, selected, playerTurnDeck, playerSelectedDeck);
        }
    }

    //Seleziona l'azione corrente
    /* Funzionamento: il riferimento della stessa azione viene mantenuto distinto su tre deck: il primo contiene le carte del mazzo a disposizione del giocatore per il turno
     * Il secondo contiene le carte selezionate per creare l'azione da eseguire.
     * Se l'azione viene spostata dalla zona delle selezionate a quella a disposizione il riferimento viene spostato dalla playerSelected alla playerTurn, e viceversa
     */
    public void SelectAction(GameObject go, bool selected, List<Action> turnDeck, List<Action> selectedDeck)
    {
        // selected tells where the button is now: true means it sits in the selected area and goes
        // back to the available area, false means the reverse.
        var action = go.GetComponent<ActionController>().action;

        //Rimuovi l'elemento UI dalla rispettiva lista
        if (selected)
        {
            selectedActionsList.Remove(go);
        }
        else
        {
            actionsList.Remove(go);
        }

        //Elimina la carta
        Destroy(go);

        //Crea il nuovo elemento
        var newGo = Instantiate(actionPrefab, selected ? availableActionsArea.transform : selectedActionsArea.transform);
        // The button is destroyed and recreated under the other area instead of reparented, taking
        // that area's scale.
        newGo.transform.localScale = selected ? availableActionsArea.transform.localScale : selectedActionsArea.transform.localScale;
        if (selected)
        {
            actionsList.Add(newGo);
        }
        else
        {
            selectedActionsList.Add(newGo);
        }
        newGo.GetComponent<RawImage>().texture = action.icon;
        newGo.GetComponent<ActionController>().action = action;
        // The new button stores the opposite flag, so the next click on it moves it back.
        newGo.GetComponent<ActionController>().selected = !selected;
        newGo.GetComponent<Button>().interactable = true;
        newGo.GetComponent<Animator>().enabled = true;

        //Aggiungi o togli la carta dal mazzo
        if (selected)
        {
            // turnDeck is not changed here: a selected action stays in both turnDeck and
            // selectedDeck until activation removes it from turnDeck.
            selectedDeck.Remove(action);
        }
        else
        {
            selectedDeck.Add(action);
        }

        //Aggiorna la carta visualizzata
        ShowPlayCard(false, turnDeck, selectedDeck);
    }

    //Recupera la proprietà dell'azione. Flag activate: se vero azione no preview ma attivazione
    public void ShowPlayCard(bool activate, List<Action> turnDeck, List<Action> selectedDeck)
    {
        //Controlla di avere abbastanza proiettili
        var playerBullets = GameManager.GetItemQuantity("item_bullets");

        //Legge le azioni selezionate
        var selectedActionsNames = new List<string>(selectedDeck.Select(x => x.actionName));

        //Se non ci sono azioni selezionate o la sequenza non corrisponde nessuna combinazione azzera la visual
        PlayCard card = null;
        // With nothing selected, card stays null and every part of the preview is hidden below.
        if (selectedActionsNames.Count > 0)
        {
            // On the player turn the candidates are the global play cards with
            // playerLevelRequested above 0; on the enemy turn, the enemy's availablePlayCards. The
            // first card for which Utilities.ScrambledEquals accepts its Actions against the
            // selected names is used.
            card = playerTurn ? GameManager.playCards.Where(x => x.playerLevelRequested > 0 && Utilities.ScrambledEquals(x.Actions, selectedActionsNames)).FirstOrDefault() : enemy.availablePlayCards.Where(x => Utilities.ScrambledEquals(x.Actions, selectedActionsNames)).FirstOrDefault();
        }

        // Name and description go through GameManager.GetLocalizedString. With no card both become
        // empty; the image keeps its last texture but is hidden.
        cardName.GetComponent<Text>().text = card != null ? GameManager.GetLocalizedString(card.name) : string.Empty;
        cardDescription.GetComponent<Text>().text = card != null ? GameManager.GetLocalizedString(card.description) : string.Empty;
        if(card != null && card.icon != null)
            cardImage.GetComponent<RawImage>().texture = card.icon;

        cardImage.SetActive(card != null && card.icon != null ? true : false);
        // During the enemy turn the button is always off, even when the enemy's card is shown.
        playCardActivate.GetComponent<Button>().interactable = playerTurn && (card != null && (card.ammo == 0 || (card.ammo != 0 && playerBullets >= card.ammo)));

        cardDamages.SetActive(card != null && card.damages != 0);
        cardAlliesMorale.SetActive(card != null && card.alliesMorale != 0);
        cardEnemiesMorale.SetActive(card != null && card.enemiesMorale != 0);
        // Example: a card costing 5 ammo with 3 bullets in the inventory shows cardNoBullets, and
        // the activate button stays off.
        cardBullets.SetActive(card != null && card.ammo != 0 && playerBullets >= card.ammo);
        cardNoBullets.SetActive(card != null && card.ammo != 0 && playerBullets < card.ammo);
        cardEffect1.SetActive(card != null && card.Effects.Count > 0);
        cardEffect2.SetActive(card != null && card.Effects.Count > 1);

        if (card != null)
        {
            //Calcola il tasso di bonus sui danni
            var tierSilverSelected = selectedDeck.Where(x => x.actionTier == "Silver").Count();
            var tierGoldSelected = selectedDeck.Where(x => x.actionTier == "Gold").Count();
            // The tier multiplier is averaged over the selected cards: silver counts
            // tierSilverMultiplier, gold counts tierGoldMultiplier, any other tier counts 1.
            // Example: one silver (1.5), one gold (2) and one plain card give 4.5 / 3 = 1.5. The
            // count can't be zero here, because a card matches only when something is selected.
            var tierMultiplier = ((card.tierSilverMultiplier * tierSilverSelected) + (card.tierGoldMultiplier * tierGoldSelected) + (selectedDeck.Count - tierSilverSelected - tierGoldSelected)) / selectedDeck.Count;

            //Calcola i coefficienti moltiplicativi per gli allies
            var playerMoralPercentage = actualAlliesMoraleValue / totalAlliesMoraleValue;
            // Allied coefficients move linearly from the global minimum to the maximum as allied
            // morale rises. Example: a range of 0.5 to 1.5 at morale 50/100 gives 1.0.
            var minCoeffInflicted = (GameManager.maxDamageInflicted - GameManager.minDamageInflicted) * playerMoralPercentage + GameManager.minDamageInflicted;
            var minCoeffSuffered = (GameManager.maxDamageSuffered - GameManager.minDamageSuffered) * playerMoralPercentage + GameManager.minDamageSuffered;

            //Calcola i coefficienti moltiplicativi per i nemici
            var enemyMoralPercentage = actualEnemiesMoraleValue / totalEnemiesMoraleValue;
            // The same interpolation for the enemy uses its own ranges and its morale fraction.
            // min names the allied coefficients and max the enemy's.
            var maxCoeffInflicted = (enemy.maxDamageInflicted - enemy.minDamageInflicted) * enemyMoralPercentage + enemy.minDamageInflicted;
            var maxCoeffSuffered = (enemy.maxDamageSuffered - enemy.minDamageSuffered) * enemyMoralPercentage + enemy.minDamageSuffered;

            //Calcola il valore base dell'attacco
            float calculatedDamages = card.damages * tierMultiplier;
            // The card's damage and both morale values are first scaled by the tier multiplier;
            // the effects below then change them further.
            float calculatedAlliesMorale = card.alliesMorale * tierMultiplier;
            float calculatedEnemiesMorale = card.enemiesMorale * tierMultiplier;

            //Calcola i bonus/malus per il danno
            float modifierDmgPercentage = 1;
            // The damage percentage scales the damage. The morale percentage scales
            // calculatedAlliesMorale, and the stats percentage scales calculatedEnemiesMorale.
            float modifierMoralePercentage = 1;
            float modifierStatsPercentage = 1;

            // Walks backward because an ErosionValue effect may be removed from this list during
            // the loop.
            for (int i = alliesActiveEffects.Count - 1; i >= 0; i--)
            {
                var effect = alliesActiveEffects[i];
                float modifierValue = effect.modifierValue;
                // Example: a modifierValue of 20 gives 1.2, and -25 gives 0.75.
                float percentage = (100 + modifierValue) / 100;
                var objectModified = effect.objectModified.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                if (effect.modifierType == "Percent")
                {
                    // A percent effect on this card's damageType counts only in the attacking
                    // direction: Inflicted when the player attacks, Suffered when the enemy does.
                    // The continue stops it from also counting as a morale modifier.
                    if (objectModified.Contains(card.damageType))
                    {
                        if (effect.modifierDirection == "Inflicted" && playerTurn ||
                            (effect.modifierDirection == "Suffered" && !playerTurn))
                        {
                            modifierDmgPercentage *= percentage;
                            continue;
                        }
                    }

                    if (objectModified.Contains("Morale"))
                    {
                        // A percent effect on Morale goes to the morale percentage when its target
                        // is the acting side, otherwise to the stats percentage.
                        if (effect.effectTarget == "Allies" && playerTurn ||
                            (effect.effectTarget == "Enemies" && !playerTurn))
                        {
                            modifierMoralePercentage *= percentage;
                        }
                        else
                        {
                            modifierStatsPercentage *= percentage;
                        }
                    }

                }
                else
                {
                    if (objectModified.Contains(card.damageType))
                    {
                        if (effect.modifierDirection == "Inflicted" && playerTurn ||
                            (effect.modifierDirection == "Suffered" && !playerTurn))
                        {
                            // Erosion absorbs flat damage up to its absolute value. If the hit is
                            // larger, the damage is reduced and the effect is removed on
                            // activation; if not, the damage becomes 0 and the effect keeps what
                            // is left. Any other non-percent type adds its value to the damage.
                            if (effect.modifierType == "ErosionValue")
                            {
                                modifierValue = Mathf.Abs(modifierValue);
                                if (calculatedDamages >= modifierValue)
                                {
                                    calculatedDamages = calculatedDamages - modifierValue;
                                    //Se l'attacco è attivato, rimuovi l'effetto
                                    if (activate)
                                    {
                                        alliesActiveEffects.Remove(effect);
                                        RefreshEffects(alliesActiveEffects, alliesEffectsContainer, alliesEffectsObjects);
                                    }
                                }
                                else
                                {
                                    if(activate)
                                    {
                                        // Example: 3 damage against erosion -5 zeroes the damage
                                        // and leaves modifierValue at -2 on activation.
                                        effect.modifierValue = Mathf.Sign(effect.modifierValue) * (modifierValue - calculatedDamages);
                                    }
                                    calculatedDamages = 0;
                                }
                            }
                            else
                            {
                                // Flat modifiers are added as signed values. Example: 10 damage
                                // with -3 becomes 7.
                                calculatedDamages = calculatedDamages + modifierValue;
                            }
                            continue;
                        }
                    }
                }
            }

            // The same rules as the allied loop, with the turn test reversed: an effect on the
            // enemy side counts for Inflicted when the enemy attacks and Suffered when the player
            // does.
            for (int i = enemiesActiveEffects.Count - 1; i >= 0; i--)
            {
                var effect = enemiesActiveEffects[i];
                float modifierValue = effect.modifierValue;
                float percentage = (100 + modifierValue) / 100;
                var objectModified = effect.objectModified.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                if (effect.modifierType == "Percent")
                {
                    if (objectModified.Contains(card.damageType))
                    {
                        if (effect.modifierDirection == "Inflicted" && !playerTurn ||
                            (effect.modifierDirection == "Suffered" && playerTurn))
                        {
                            modifierDmgPercentage *= percentage;
                            continue;
                        }
                    }

                    if (objectModified.Contains("Morale"))
                    {
                        if (effect.effectTarget == "Allies" && !playerTurn ||
                            (effect.effectTarget == "Enemies" && playerTurn))
                        {
                            modifierMoralePercentage *= percentage;
                        }
                        else
                        {
                            modifierStatsPercentage *= percentage;
                        }
                    }
                }
                else
                {
                    if (objectModified.Contains(card.damageType))
                    {
                        if (effect.modifierDirection == "Inflicted" && !playerTurn ||
                            (effect.modifierDirection == "Suffered" && playerTurn))
                        {
                            if (effect.modifierType == "ErosionValue")
                            {
                                modifierValue = Mathf.Abs(modifierValue);
                                if (calculatedDamages >= modifierValue)
                                {
                                    calculatedDamages = calculatedDamages - modifierValue;
                                    //Se l'attacco è attivato, rimuovi l'effetto
                                    if (activate)
                                    {
                                        enemiesActiveEffects.Remove(effect);
                                        RefreshEffects(enemiesActiveEffects, enemiesEffectsContainer, enemiesEffectsObjects);
                                    }
                                }
                                else
                                {
                                    if(activate)
                                    {
                                        effect.modifierValue = Mathf.Sign(effect.modifierValue) * (modifierValue - calculatedDamages);
                                    }
                                    calculatedDamages = 0;
                                }
                            }
                            else
                            {
                                calculatedDamages = calculatedDamages + modifierValue;
                            }
                            continue;
                        }
                    }
                }
            }

            // Player attacks use allied inflicted times enemy suffered; enemy attacks use allied
            // suffered times enemy inflicted. Example: 10 damage, percentage 1.2, coefficients 1.0
            // and 0.9 give 10.8, rounded to 11.
            float calculatedMinDamages = Mathf.RoundToInt(calculatedDamages * modifierDmgPercentage * minCoeffInflicted * maxCoeffSuffered);
            float calculatedMaxDamages = Mathf.RoundToInt(calculatedDamages * modifierDmgPercentage * minCoeffSuffered * maxCoeffInflicted);

            calculatedAlliesMorale *= modifierMoralePercentage;
            calculatedEnemiesMorale *= modifierStatsPercentage;

            //Attribuisce i valori calcolati
            cardDamages.GetComponentInChildren<Text>().text = Mathf.RoundToInt(playerTurn ? calculatedMinDamages : calculatedMaxDamages).ToString();
            // Which damage value is shown follows the turn: the player's attack value on the
            // player turn, the enemy's otherwise.
            cardAlliesMorale.GetComponentInChildren<Text>().text = Mathf.RoundToInt(calculatedAlliesMorale).ToString();
            cardEnemiesMorale.GetComponentInChildren<Text>().text = Mathf.RoundToInt(calculatedEnemiesMorale).ToString();
            cardBullets.GetComponentInChildren<Text>().text = card.ammo.ToString();
            cardNoBullets.GetComponentInChildren<Text>().text = card.ammo.ToString();
            if (card.Effects.Count > 0)
            {
                var effect1 = card.Effects[0];
                // Tier bonuses are applied with the sign of the base value, so they add to its
                // size. Example: -10 with silver multiplier 2 and one silver card gives -12.
                var multiplier = effect1.modifierValue < 0 ? -1 : 1;
                var val = effect1.modifierValue;
                if (effect1.tierSilverMultiplier.HasValue)
                    val += effect1.tierSilverMultiplier.Value * tierSilverSelected * multiplier;
                if (effect1.tierGoldMultiplier.HasValue)
                    val += effect1.tierGoldMultiplier.Value * tierGoldSelected * multiplier;

                cardEffect1.GetComponentInChildren<RawImage>().texture = val < 0 ? effect1.iconNegative : effect1.iconPositive;
                cardEffect1.GetComponentInChildren<Text>().text = Mathf.RoundToInt(val).ToString();
            }
            if (card.Effects.Count > 1)
            {
                var effect2 = card.Effects[1];
                var multiplier = effect2.modifierValue < 0 ? -1 : 1;
                var val = effect2.modifierValue;
                if (effect2.tierSilverMultiplier.HasValue)
                    val += effect2.tierSilverMultiplier.Value * tierSilverSelected * multiplier;
                if (effect2.tierGoldMultiplier.HasValue)
                    val += effect2.tierGoldMultiplier.Value * tierGoldSelected * multiplier;

                cardEffect2.GetComponentInChildren<RawImage>().texture = val < 0 ? effect2.iconNegative : effect2.iconPositive;
                cardEffect2.GetComponentInChildren<Text>().text = Mathf.RoundToInt(val).ToString();
            }

            //Se richiesto l'attivazione recupera i riferimenti della carta e attiva l'azione, altrimenti restituisci il valore solo a video
            if (activate)
            {
                if (playerTurn)
                {
                    // On the player turn the card lowers enemy HP and enemy morale (never below 0)
                    // and raises allied morale (never above the total).
                    enemy.totalHp -= Mathf.RoundToInt(calculatedMinDamages);
                    actualEnemiesMoraleValue = Mathf.RoundToInt(Math.Max(actualEnemiesMoraleValue - calculatedEnemiesMorale, 0));
                    actualAlliesMoraleValue = Mathf.RoundToInt(Math.Min(actualAlliesMoraleValue + calculatedAlliesMorale, totalAlliesMoraleValue));

                    // The card's ammo cost is taken from the inventory; a card with 0 ammo takes
                    // nothing.
                    GameManager.AddItemToInventory("item_bullets", card.ammo * -1);
                    UpdateCounters();

                    //Controlla se le risorse sono finite
                    if (enemy.totalHp <= 0)
                    {
                        // WinFight and LoseFight only start a panel fade, so the effects, bars and
                        // cleanup below still run.
                        WinFight();
                    }
                    if (actualAlliesHPValue <= 0)
                    {
                        LoseFight();
                    }

                    //Applica gli effetti
                    foreach (var eff in card.Effects)
                    {
                        var multiplier = eff.modifierValue < 0 ? -1 : 1;
                        var val = eff.modifierValue;
                        if (eff.tierSilverMultiplier.HasValue)
                            val += eff.tierSilverMultiplier.Value * tierSilverSelected * multiplier;
                        if (eff.tierGoldMultiplier.HasValue)
                            val += eff.tierGoldMultiplier.Value * tierGoldSelected * multiplier;
                        if (eff.effectTarget == "Allies")
                        {
                            // A new effect replaces an active one with the same id instead of
                            // stacking. The clone uses the tier-adjusted value and the card's full
                            // duration.
                            var oldEffect = alliesActiveEffects.Where(z => z.id == eff.id).FirstOrDefault();
                            if (oldEffect != null)
                                alliesActiveEffects.Remove(oldEffect);

                            alliesActiveEffects.Add(eff.Clone(val, eff.duration, eff.tierSilverMultiplier, eff.tierGoldMultiplier));
                            RefreshEffects(alliesActiveEffects, alliesEffectsContainer, alliesEffectsObjects);
                        }
                        else
                        {
                            var oldEffect = enemiesActiveEffects.Where(z => z.id == eff.id).FirstOrDefault();
                            if (oldEffect != null)
                                enemiesActiveEffects.Remove(oldEffect);

                            enemiesActiveEffects.Add(eff.Clone(val, eff.duration, eff.tierSilverMultiplier, eff.tierGoldMultiplier));
                            RefreshEffects(enemiesActiveEffects, enemiesEffectsContainer, enemiesEffectsObjects);
                        }
                    }

                    //Mostra effetto del danno
                    if (!string.IsNullOrEmpty(card.visualEffect))
                    {
                        ShowEffect(card, calculatedMinDamages, calculatedEnemiesMorale, calculatedAlliesMorale);
                    }
                }
                else
                {
                    // On the enemy turn the card's alliesMorale and enemiesMorale are read from
                    // the enemy's side: its enemiesMorale lowers allied morale and its
                    // alliesMorale raises enemy morale.
                    float roundDmg = Mathf.RoundToInt(calculatedMaxDamages);
                    // The rounded damage first lowers the pooled allied HP, which includes armour
                    // bonusHP; the loop below then lowers each character's actualHp.
                    actualAlliesHPValue -= Mathf.RoundToInt(calculatedMaxDamages);
                    actualAlliesMoraleValue = Mathf.RoundToInt(Math.Max(actualAlliesMoraleValue - calculatedEnemiesMorale, 0));
                    actualEnemiesMoraleValue = Mathf.RoundToInt(Math.Min(actualEnemiesMoraleValue + calculatedAlliesMorale, totalEnemiesMoraleValue));

                    //Selezione del bersaglio per il danno

                    if (actualAlliesHPValue > 0)
                    {
                        // Damage is spread only if the pool is still above 0 after the hit. It
                        // stops when no present character has HP left.
                        while (roundDmg > 0)
                        {
                            if (GameManager.characters.Where(x => x.isPresent && x.actualHp > 0).Count() <= 0)
                            {
                                break;
                            }

                            // The target is picked at random from the present characters who still
                            // have HP left.
                            var rndChar = Utilities.rnd.Next(0, GameManager.characters.Where(x => x.isPresent && x.actualHp > 0).Count());
                            var chrTgt = GameManager.characters.Where(x => x.isPresent && x.actualHp > 0).ToArray()[rndChar];

                            // Leftover damage carries over. Example: 12 damage on a character with
                            // 5 HP sets them to 0 and sends 7 to another random living character.
                            if (roundDmg > chrTgt.actualHp)
                            {
                                roundDmg -= chrTgt.actualHp;
                                chrTgt.actualHp = 0;
                            }
                            else
                            {
                                chrTgt.actualHp -= roundDmg;
                                roundDmg = 0;
                            }
                        }
                    }

                    //Applica gli effetti
                    foreach (var eff in card.Effects)
                    {
                        var multiplier = eff.modifierValue < 0 ? -1 : 1;
                        var val = eff.modifierValue;
                        if (eff.tierSilverMultiplier.HasValue)
                            val += eff.tierSilverMultiplier.Value * tierSilverSelected * multiplier;
                        if (eff.tierGoldMultiplier.HasValue)
                            val += eff.tierGoldMultiplier.Value * tierGoldSelected * multiplier;

                        // For the enemy, target Allies means its own side, so such effects go into
                        // the enemy list and the others into the allied list.
                        if (eff.effectTarget == "Allies")
                        {
                            var oldEffect = enemiesActiveEffects.Where(z => z.id == eff.id).FirstOrDefault();
                            if (oldEffect != null)
                                enemiesActiveEffects.Remove(oldEffect);

                            enemiesActiveEffects.Add(eff.Clone(val, eff.duration, eff.tierSilverMultiplier, eff.tierGoldMultiplier));
                            RefreshEffects(enemiesActiveEffects, enemiesEffectsContainer, enemiesEffectsObjects);
                        }
                        else
                        {
                            var oldEffect = alliesActiveEffects.Where(z => z.id == eff.id).FirstOrDefault();
                            if (oldEffect != null)
                                alliesActiveEffects.Remove(oldEffect);

                            alliesActiveEffects.Add(eff.Clone(val, eff.duration, eff.tierSilverMultiplier, eff.tierGoldMultiplier));
                            RefreshEffects(alliesActiveEffects, alliesEffectsContainer, alliesEffectsObjects);
                        }
                    }

                    //Controlla se le risorse sono finite
                    if (enemy.totalHp <= 0)
                    {
                        WinFight();
                    }
                    if (actualAlliesHPValue <= 0)
                    {
                        LoseFight();
                    }

                    //Mostra effetto del danno
                    if (!string.IsNullOrEmpty(card.visualEffect))
                    {
                        ShowEffect(card, calculatedMaxDamages, calculatedEnemiesMorale, calculatedAlliesMorale);
                    }
                }

                //Aggiorna le barre di stato
                RefreshBarValue(sliderAlliesHP.GetComponent<Slider>(), totalAlliesHPValue, actualAlliesHPValue, (calculatedDamages > 0 && !playerTurn) ? true : false);
                // Each bar animates only when its value actually changed this turn in the
                // direction the card pushes it.
                RefreshBarValue(sliderAlliesMorale.GetComponent<Slider>(), totalAlliesMoraleValue, actualAlliesMoraleValue, (calculatedAlliesMorale > 0 && playerTurn || calculatedEnemiesMorale > 0 && !playerTurn) ? true : false);
                RefreshBarValue(sliderEnemiesHP.GetComponent<Slider>(), totalEnemiesHPValue, enemy.totalHp, (calculatedDamages > 0 && playerTurn) ? true : false);
                RefreshBarValue(sliderEnemiesMorale.GetComponent<Slider>(), totalEnemiesMoraleValue, actualEnemiesMoraleValue, (calculatedEnemiesMorale > 0 && playerTurn || calculatedAlliesMorale > 0 && !playerTurn) ? true : false);
                //Aggiorna le statistiche
                RefreshStatistics(
                    actualAlliesHPValue,
                    totalAlliesHPValue,
                    actualAlliesMoraleValue,
                    totalAlliesMoraleValue,
                    minCoeffInflicted,
                    minCoeffSuffered,
                    enemy.totalHp,
                    totalEnemiesHPValue,
                    actualEnemiesMoraleValue,
                    totalEnemiesMoraleValue,
                    maxCoeffInflicted,
                    maxCoeffSuffered);


                //Cancella il mazzo dal selezionato
                foreach (var action in selectedDeck)
                {
                    // Each selected action is removed once from the turn deck, so the used cards
                    // can't be picked again this turn.
                    turnDeck.Remove(action);
                }
                // With the selection cleared and its UI destroyed, the final non-activating call
                // matches no card and hides the preview.
                selectedDeck.Clear();

                //Cancella gli elementi UI
                foreach (var element in selectedActionsList)
                {
                    Destroy(element);
                }
                selectedActionsList.Clear();

                //Rimuove la card visualizzata
                ShowPlayCard(false, turnDeck, selectedDeck);
            }
        }
    }

    //Metodo per l'attivazione della play card
    public void ActivateCard()
    {
        // Used by the Enter key and the activate button. During the enemy turn it activates the
        // enemy's current selection.
        if (playerTurn)
        {
            ShowPlayCard(true, playerTurnDeck, playerSelectedDeck);
        }
        else
        {
            ShowPlayCard(true, enemyTurnDeck, enemySelectedDeck);
        }
    }

    //Metodi per la gestione dei tooltip

    //Imposta il valore del tooltip
    public void SetTooltip(string tooltipId)
    {
        // Passing a null Item makes the overload below call the plain CreateTooltip(tooltipId).
        Item item = null;
        SetTooltip(tooltipId, item);
    }

    //Imposta il valore del tooltip
    public void SetTooltip(string tooltipId, Item item)
    {
        var newTooltip = Instantiate(tooltipPrefab, tooltipParent.transform);
        newTooltip.SetActive(true);
        newTooltip.transform.localScale = new Vector3(1, 1, 1);
        newTooltip.GetComponent<TooltipController>().tooltipCanvas = tooltipParent;
        // CreateTooltip returns the delay before the tooltip is shown; Update counts it down
        // through timerTooltip.
        var timeTooltip = item != null ? newTooltip.GetComponent<TooltipController>().CreateTooltip(tooltipId, item, 10, 10, null) : newTooltip.GetComponent<TooltipController>().CreateTooltip(tooltipId);
        newTooltip.GetComponent<TooltipController>().Update();
        actualTooltip = newTooltip;
        // Only the newest tooltip is tracked; HideTooltip and ShowTooltip act on actualTooltip.
        timerTooltip = timeTooltip;
        timingShowTooltip = true;
    }

    //Imposta il valore del tooltip
    public void SetTooltip(string tooltipId, Character c)
    {
        var newTooltip = Instantiate(tooltipPrefab, tooltipParent.transform);
        newTooltip.transform.localScale = new Vector3(1, 1, 1);
        newTooltip.GetComponent<TooltipController>().tooltipCanvas = tooltipParent;
        var timeTooltip = c != null ? newTooltip.GetComponent<TooltipController>().CreateTooltip(tooltipId, c) : newTooltip.GetComponent<TooltipController>().CreateTooltip(tooltipId);
        newTooltip.GetComponent<TooltipController>().Update();
        actualTooltip = newTooltip;
        timerTooltip = timeTooltip;
        timingShowTooltip = true;
    }

    //Imposta il valore del tooltip
    public void SetTooltip(string tooltipId, Action action)
    {
        var newTooltip = Instantiate(tooltipPrefab, tooltipParent.transform);
        newTooltip.SetActive(true);
        newTooltip.transform.localScale = new Vector3(1, 1, 1);
        newTooltip.GetComponent<TooltipController>().tooltipCanvas = tooltipParent;
        var timeTooltip = action != null ? newTooltip.GetComponent<TooltipController>().CreateTooltip(tooltipId, action) : newTooltip.GetComponent<TooltipController>().CreateTooltip(tooltipId);
        newTooltip.GetComponent<TooltipController>().Update();
        actualTooltip = newTooltip;
        timerTooltip = timeTooltip;
        timingShowTooltip = true;
    }

    //Imposta il valore del tooltip
    public void SetTooltip(string tooltipId, PlayCardEffect effect)
    {
        var newTooltip = Instantiate(tooltipPrefab, tooltipParent.transform);
        newTooltip.SetActive(true);
        newTooltip.transform.localScale = new Vector3(1, 1, 1);
        newTooltip.GetComponent<TooltipController>().tooltipCanvas = tooltipParent;
        var timeTooltip = effect != null ? newTooltip.GetComponent<TooltipController>().CreateTooltip(tooltipId, effect) : newTooltip.GetComponent<TooltipController>().CreateTooltip(tooltipId);
        newTooltip.GetComponent<TooltipController>().Update();
        actualTooltip = newTooltip;
        timerTooltip = timeTooltip;
        timingShowTooltip = true;
    }

    //Mostra il tooltip
    public void ShowTooltip()
    {
        // Called by Update when the delay runs out. It refreshes the tooltip and makes it visible
        // by setting its CanvasGroup alpha to 1.
        if (actualTooltip != null)
        {
            actualTooltip.GetComponent<TooltipController>().Update();
            // The timer flag stays set, so Update calls this again on every frame until
            // HideTooltip clears it.
            actualTooltip.GetComponent<CanvasGroup>().alpha = 1;
        }
    }

    //Nasconde il tooltip
    public void HideTooltip()
    {
        if (actualTooltip != null)
        {
            // The timer is stopped together with the destroy, so Update does not call ShowTooltip
            // with a tooltip that is gone.
            timingShowTooltip = false;
            Destroy(actualTooltip);
            actualTooltip = null;
        }
    }

    //Esegue le funzionalità di vittoria e prosegui
    public void WinFight()
    {
        // Only shows the panel and starts its fade; Update calls WinFightEnd once the fade is
        // complete.
        winPanel.SetActive(true);
        winPanelActive = true;
    }

    //Termina il fight quando si vince
    public void WinFightEnd()
    {
        // The allied HP pool is passed to GameManager before the Inventory scene opens in FightEnd
        // mode, so that scene can read the fight's outcome.
        GameManager.actualInventoryMode = (int)InventoryModes.FightEnd;

        GameManager.totalAlliesHPValue = totalAlliesHPValue;
        GameManager.actualAlliesHPValue = actualAlliesHPValue;

        //Carica il livello selezionato
        GameManager.actualScene = "Inventory";
        // The scene is loaded additively and then made the active scene through GameManager.
        SceneManager.LoadScene("Inventory", LoadSceneMode.Additive);
        GameManager.SetActiveSceneOnLoad("Inventory");
    }

    //Esegue le funzionalità di sconfitta e prosegui
    public void LoseFight()
    {
        losePanel.SetActive(true);
        losePanelActive = true;
    }

    //Termina il fight quando si perde
    public void LoseFightEnd()
    {
        // If the enemy has a lose dialogue, that dialogue starts in place of the game-over scene.
        // In both cases the Fights scene is unloaded.
        if (!string.IsNullOrEmpty(enemy.endFightLoseDialogue))
        {
            GameManager.StartDialogue(enemy.endFightLoseDialogue, (int)DialoguePosition.Full);
        }
        else
        {
            GameManager.gameOver = true;

            //Carica il livello selezionato
            GameManager.actualScene = "GameOver";
            SceneManager.LoadScene("GameOver", LoadSceneMode.Additive);
            GameManager.SetActiveSceneOnLoad("GameOver");
        }
        SceneManager.UnloadSceneAsync("Fights");
    }

    /// <summary>
    /// Maps the card's visualEffect string to a ParticleCombatDamageEffect call. Damage effects get
    /// the damage, MoralDamage gets both morale values, buffs and debuffs get no argument, and an
    /// unknown string does nothing.
    /// </summary>
    public void ShowEffect(PlayCard card, double damage, double enemiesMorale, double alliesMorale)
    {
        switch (card.visualEffect)
        {
            //From Allies to Enemies
            case "Shoot":
                particleManager.GetComponent<ParticleCombatDamageEffect>().Shoot(damage);
                break;
            case "Burst":
                particleManager.GetComponent<ParticleCombatDamageEffect>().Burst(damage);
                break;
            case "Explosion":
                particleManager.GetComponent<ParticleCombatDamageEffect>().Explosion(damage);
                break;
            case "ArrowVolley":
                particleManager.GetComponent<ParticleCombatDamageEffect>().ArrowVolley(damage);
                break;
            case "ShotArrow":
                particleManager.GetComponent<ParticleCombatDamageEffect>().ShotArrow(damage);
                break;
            case "Melee":
                particleManager.GetComponent<ParticleCombatDamageEffect>().Melee(damage);
                break;
            case "MoralDamage":
                particleManager.GetComponent<ParticleCombatDamageEffect>().MoralDamage(enemiesMorale, alliesMorale);
                break;
            case "BuffMorale":
                particleManager.GetComponent<ParticleCombatDamageEffect>().BuffMorale();
                break;
            case "Defbuff":
                particleManager.GetComponent<ParticleCombatDamageEffect>().Defbuff();
                break;
            case "MultiMelee":
                particleManager.GetComponent<ParticleCombatDamageEffect>().MultiMelee(damage);
                break;


            //From Enemies to Allies
            case "Bite":
                particleManager.GetComponent<ParticleCombatDamageEffect>().Bite(damage);
                break;
            case "Scratch":
                // The string names differ from the methods here: Scratch calls ScratchWolf and
                // Maul calls MaulBear.
                particleManager.GetComponent<ParticleCombatDamageEffect>().ScratchWolf(damage);
                break;
            case "Maul":
                particleManager.GetComponent<ParticleCombatDamageEffect>().MaulBear(damage);
                break;
            case "Meleebuff":
                particleManager.GetComponent<ParticleCombatDamageEffect>().Meleebuff();
                break;
            case "Rangedbuff":
                particleManager.GetComponent<ParticleCombatDamageEffect>().Rangedbuff();
                break;
            case "TotalDamageBuff":
                particleManager.GetComponent<ParticleCombatDamageEffect>().TotalDamageBuff();
                break;
            case "MeleeDebuff":
                particleManager.GetComponent<ParticleCombatDamageEffect>().MeleeDebuff();
                break;
            case "RangedDebuff":
                particleManager.GetComponent<ParticleCombatDamageEffect>().RangedDebuff();
                break;
            case "TotalDamageDebuff":
                particleManager.GetComponent<ParticleCombatDamageEffect>().TotalDamageDebuff();
                break;
        }
    }
}
