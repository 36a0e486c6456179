/*
 * Lists the quests whose state is 1 as log entries in a diary scene, highlights one selected
 * quest, shows that quest's current phase text in a tooltip, and returns to the main game on
 * Escape or J. Awake registers the instance with GameManager; Start builds the log and links each
 * quest to its entry, which the selectedQuest setter needs.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DiaryManager : MonoBehaviour
{
    public GameObject localCamera;

    public GameObject questPrefab;

    public GameObject questPanel;

    public GameObject questTooltip;

    private string _selectedQuest;

    public string selectedQuest
    {
        get
        {
            return _selectedQuest;
        }

        set
        {
            // Re-selecting the current quest does nothing; otherwise the previous entry is
            // deselected before the new one is highlighted.
            if (value != _selectedQuest)
            {
                string lastQuest = _selectedQuest;
                _selectedQuest = value;

                if (!string.IsNullOrEmpty(lastQuest))
                {
                    Quest quest = GameManager.quests.Where(x => x.id == lastQuest).FirstOrDefault();

                    quest.questLogObj.GetComponent<QuestController>().ChangeState(false);
                }

                Quest newQuest = GameManager.quests.Where(x => x.id == _selectedQuest).FirstOrDefault();

                newQuest.questLogObj.GetComponent<QuestController>().ChangeState(true);

                questTooltip.GetComponent<Text>().text = GameManager.GetLocalizedString(newQuest.currentPhase.phaseDescription);
            }
        }
    }

    void Awake()
    {
        GameManager.diaryManager = this;
    }

    void Start()
    {
        // Starts the diary camera at the main camera's position.
        localCamera.transform.position = Camera.main.transform.position;
        CreateQuestLog();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.J))
        {
            // Keys close only while GameManager reports the diary as the active scene.
            if (GameManager.actualScene == "Diary")
            {
                CloseScene();
            }
        }
    }

    public void CreateQuestLog()
    {
        foreach (Quest quest in GameManager.quests.Where(x => x.state == 1))
        {
            GameObject logQuest = Instantiate<GameObject>(questPrefab, questPanel.transform);

            logQuest.transform.localScale = questPanel.transform.localScale;

            logQuest.GetComponent<QuestController>().quest = quest;

            // The selectedQuest setter reaches this entry through the quest.
            quest.questLogObj = logQuest;
        }
    }

    public void CloseScene()
    {
        // Set before switching so later key presses no longer match "Diary".
        GameManager.actualScene = "MainGame";
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainGame"));
        SceneManager.UnloadSceneAsync("Diary");
    }
}
