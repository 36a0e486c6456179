/*
 * Shows the seven save slots for either loading or saving, picking the mode from
 * GameManager.saving when the scene starts. Awake registers the instance on GameManager, and Start
 * then aligns the local camera when a game is running, sets the localized title and fills the
 * slots. CloseScene, reached through Escape or from the UI, returns to whichever scene opened this
 * one and unloads LoadSave.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Gestisce tutti gli slot di salvataggio della scena
/// </summary>
public class LoadSaveManager : MonoBehaviour
{
    public GameObject localCamera;
    public GameObject iceBackground;

    [Header("Oggetti")]
    public GameObject panelTitle;
    public GameObject slot1, slot2, slot3, slot4, slot5, slot6, slot7;

    void Awake()
    {
        GameManager.loadSaveManager = this;
    }

    // Use this for initialization
    void Start()
    {
        //Copio la camera
        if(GameManager.inGame)
        {
            // When opened from a running game, the local camera takes the main camera's position
            // and the ice background is shown behind the panel.
            localCamera.transform.position = Camera.main.transform.position;
            iceBackground.SetActive(true);
        }

        panelTitle.GetComponent<Text>().text = GameManager.GetLocalizedString(GameManager.saving ? "string_saveGameTitle" : "string_loadGameTitle");

        //Carico gli slot
        if(GameManager.saving)
        {
            ShowSave();
        }
        else
        {
            ShowLoad();
        }        
    }

    void Update()
    {
        // Escape closes the panel only while LoadSave is the current scene, so a scene marked
        // current over it is not closed by the same key.
        if(Input.GetKeyDown(KeyCode.Escape) && GameManager.actualScene == "LoadSave")
        {
            CloseScene();
        }
    }

    /// <summary>
    /// Game over takes precedence over inGame and reloads the main menu outright. Otherwise the
    /// scene underneath, which stayed loaded while LoadSave was added on top, is made active again.
    /// </summary>
    public void CloseScene()
    {
        if(GameManager.gameOver)
        {
            GameManager.actualScene = "MainMenu";
            SceneManager.LoadScene("MainMenu");
        }
        else if(GameManager.inGame)
        {
            GameManager.actualScene = "MainGame";
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainGame"));
        }
        else
        {
            // The main menu buttons were hidden when the load panel opened, so they are restored
            // here.
            GameManager.mainMenuManager.mainButtons.SetActive(true);
            GameManager.actualScene = "MainMenu";
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainMenu"));
        }
        SceneManager.UnloadSceneAsync("LoadSave");
    }

    public void ShowLoad()
    {
        // In load mode a slot is visible only when its flag is true. Index 0 maps to slot1 and
        // index 6 to slot7, so GameManager.slots needs at least seven entries.
        slot1.SetActive(GameManager.slots[0]);
        slot2.SetActive(GameManager.slots[1]);
        slot3.SetActive(GameManager.slots[2]);
        slot4.SetActive(GameManager.slots[3]);
        slot5.SetActive(GameManager.slots[4]);
        slot6.SetActive(GameManager.slots[5]);
        slot7.SetActive(GameManager.slots[6]);
        ShowNameDate();
    }

    /// <summary>
    /// Save mode leaves each slot's active state as it is in the scene and only refreshes the
    /// labels.
    /// </summary>
    public void ShowSave()
    {
        ShowNameDate();
    }

    public void ShowNameDate()
    {
        // Each slot must carry a SaveSlotController. Names and dates come from the parallel arrays
        // slotsName and slotsDate, indexed the same way as slots.
        slot1.GetComponent<SaveSlotController>().labelName.GetComponent<Text>().text = GameManager.slotsName[0];
        slot2.GetComponent<SaveSlotController>().labelName.GetComponent<Text>().text = GameManager.slotsName[1];
        slot3.GetComponent<SaveSlotController>().labelName.GetComponent<Text>().text = GameManager.slotsName[2];
        slot4.GetComponent<SaveSlotController>().labelName.GetComponent<Text>().text = GameManager.slotsName[3];
        slot5.GetComponent<SaveSlotController>().labelName.GetComponent<Text>().text = GameManager.slotsName[4];
        slot6.GetComponent<SaveSlotController>().labelName.GetComponent<Text>().text = GameManager.slotsName[5];
        slot7.GetComponent<SaveSlotController>().labelName.GetComponent<Text>().text = GameManager.slotsName[6];

        slot1.GetComponent<SaveSlotController>().labelDate.GetComponent<Text>().text = GameManager.slotsDate[0];
        slot2.GetComponent<SaveSlotController>().labelDate.GetComponent<Text>().text = GameManager.slotsDate[1];
        slot3.GetComponent<SaveSlotController>().labelDate.GetComponent<Text>().text = GameManager.slotsDate[2];
        slot4.GetComponent<SaveSlotController>().labelDate.GetComponent<Text>().text = GameManager.slotsDate[3];
        slot5.GetComponent<SaveSlotController>().labelDate.GetComponent<Text>().text = GameManager.slotsDate[4];
        slot6.GetComponent<SaveSlotController>().labelDate.GetComponent<Text>().text = GameManager.slotsDate[5];
        slot7.GetComponent<SaveSlotController>().labelDate.GetComponent<Text>().text = GameManager.slotsDate[6];
    }
}
