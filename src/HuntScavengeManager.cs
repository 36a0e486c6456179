/*
 * Runs the hunting/scavenging panel for the map place held in GameManager.mapManager.actualPlace.
 * Start fills the sliders, image and localized texts from that place and may play a one-time
 * tutorial. StartProgressBar hides the buttons and starts a bar that Update advances each frame.
 * When elapsedTime reaches workTime, StartPlace rolls the outcome: a chance dialogue, a danger
 * dialogue, or the Inventory scene loaded additively. CloseScene, also reached with Escape,
 * returns to MainGame and unloads this scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class HuntScavengeManager : MonoBehaviour
{
    public GameObject localCamera;

    public GameObject lootSlider;
    public GameObject dangerSlider;

    public GameObject panelImage;
    public GameObject titleText;
    public GameObject descriptionText;

    public GameObject initialPanel;

    public bool doScavenge = false;
    public float workTime;
    public float elapsedTime;
    public GameObject bar;
    public GameObject buttons;

    void Awake()
    {
        GameManager.huntScavengeManager = this;
    }

    void Start()
    {
        // Puts the local camera at the main camera's position.
        localCamera.transform.position = Camera.main.transform.position;
        MapPlace mapPlace = GameManager.mapManager.actualPlace;

        lootSlider.GetComponent<Slider>().value = mapPlace.loot;
        dangerSlider.GetComponent<Slider>().value = mapPlace.danger;
        panelImage.GetComponent<RawImage>().texture = mapPlace.panelImage;
        titleText.GetComponent<Text>().text = GameManager.GetLocalizedString(mapPlace.panelName);
        descriptionText.GetComponent<Text>().text = GameManager.GetLocalizedString(mapPlace.panelDescription);

        // Each tutorial flag is cleared before its dialogue starts, so it plays once. Hunting is
        // checked first, and at most one tutorial starts per Start.
        if (GameManager.tutorialHunting && mapPlace.areaType == "Hunting")
        {
            GameManager.tutorialHunting = false;
            GameManager.StartDialogue("Tutorial/Hunting", (int)DialoguePosition.Tutorial);
        }
        else if (GameManager.tutorialScavenging && mapPlace.areaType == "Scavenging")
        {
            GameManager.tutorialScavenging = false;
            GameManager.StartDialogue("Tutorial/Scavenging", (int)DialoguePosition.Tutorial);
        }
    }

    void Update()
    {
        if (doScavenge)
        {
            ProgressBarGo();
        }

        #region KEY CODE INPUT
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape closes the panel only while actualScene is HuntingScavenging, so it does
            // nothing here while another scene is current.
            if (GameManager.actualScene == "HuntingScavenging")
            {
                CloseScene();
            }
        }
        #endregion
    }

    public void CloseScene()
    {
        GameManager.actualScene = "MainGame";
        // MainGame becomes the active scene again before this scene is unloaded asynchronously.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainGame"));
        SceneManager.UnloadSceneAsync("HuntingScavenging");
    }

    public void StartPlace()
    {
        MapPlace mapPlace = GameManager.mapManager.actualPlace;
        int chanceEventsNumber = mapPlace.ChanceEvents.Count;
        int dangerEventNumber = mapPlace.DangerEvents.Count;

        mapPlace.timeRespawn = mapPlace.areaType == "Scavenging" ? GameManager.timeRespawnScavenging : GameManager.timeRespawnHunt;

        Character playerCharacter = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();
        // The skill is "skill_scavenging" for Scavenging areas and "skill_hunt" for any other
        // area; a missing player or skill counts as level 0.
        Skill playerSkill = playerCharacter == null ? null : playerCharacter.Skills.Where(x => x.id == (mapPlace.areaType == "Scavenging" ? "skill_scavenging" : "skill_hunt")).FirstOrDefault();

        int actualSkillValue = playerSkill == null ? 0 : playerSkill.skillLevel;
        // For example, skill level 3 gives thresholdChance 30. With danger 50 and dangerMode 1,
        // thresholdDanger is 50 - 15 = 35; any other mode keeps it at 50.
        mapPlace.thresholdChance = actualSkillValue * 10;
        mapPlace.thresholdDanger = mapPlace.danger - (mapPlace.dangerMode == 1 ? actualSkillValue * 5 : 0);

        // Next(1, 100) returns 1 to 99, so a threshold of 0 never passes and a threshold of 99 or
        // more always does.
        mapPlace.probChance = Utilities.rnd.Next(1, 100);
        mapPlace.probDanger = Utilities.rnd.Next(1, 100);

        Debug.Log("Soglia opportunità: " + mapPlace.thresholdChance + "; tiro opportunità: " + mapPlace.probChance + "; soglia pericolo: " + mapPlace.thresholdDanger + "; tiro pericolo: " + mapPlace.probDanger);

        // The chance roll is checked first, and a passing chance roll skips the danger check
        // entirely.
        if (chanceEventsNumber > 0 && mapPlace.probChance <= mapPlace.thresholdChance)
        {
            int randomChanceEvent = Utilities.rnd.Next(0, chanceEventsNumber);
            GameManager.StartDialogue(GameManager.mapManager.actualPlace.ChanceEvents[randomChanceEvent], 4);
        }
        else
        {
            // dangerMode 3 forces a danger event whenever any exist. Modes 1 and 2 need probDanger
            // <= thresholdDanger, so a roll of 40 against 35 fails. Other modes never trigger
            // danger.
            if (dangerEventNumber > 0 && ((mapPlace.dangerMode == 3) || ((mapPlace.dangerMode == 1 || mapPlace.dangerMode == 2) && mapPlace.probDanger <= mapPlace.thresholdDanger))) 
            {
                int randomDangerEvent = Utilities.rnd.Next(0, dangerEventNumber);
                GameManager.StartDialogue(GameManager.mapManager.actualPlace.DangerEvents[randomDangerEvent], 1);
            }
            else //success without chance or danger
            {
                // Places for this node are destroyed before the inventory opens and created again
                // after it is requested.
                GameManager.mapManager.DestroyPlaces(mapPlace.refNodeId);

                // Any area type other than scavenging falls back to hunting.
                GameManager.actualInventoryMode = mapPlace.areaType == "Scavenging" ? (int)InventoryModes.Scavenging : (int)InventoryModes.Hunting;
                GameManager.actualScene = "Inventory";
                SceneManager.LoadScene("Inventory", LoadSceneMode.Additive);
                GameManager.SetActiveSceneOnLoad("Inventory");

                GameManager.mapManager.CreatePlaces(mapPlace.refNodeId);
            }
        }

    }

    public void StartProgressBar()
    {
        bar.SetActive(true);
        buttons.SetActive(false);
        doScavenge = true;
    }

    public void ProgressBarGo()
    {
        // doScavenge is cleared before StartPlace so the outcome is rolled once; elapsedTime is
        // not reset here.
        if (elapsedTime >= workTime)
        {
            doScavenge = false;
            StartPlace();
        }
        else
        {
            elapsedTime += Time.deltaTime;
            // The fill is the elapsed fraction, e.g. 0.5 seconds of a 2-second workTime gives
            // 0.25; the search includes inactive children.
            bar.GetComponentInChildren<Image>(true).fillAmount = elapsedTime / workTime;
        }
    }
}
