using UnityEngine;
using UnityEngine.SceneManagement;

public class CutSceneManager : MonoBehaviour {

    /// <summary>
    /// This is set before the cutscene scene starts and picks which element of the cutscene array
    /// is shown.
    /// </summary>
    public static int SceneNumber;

    [Header("Aree sensibili intro")]
    public GameObject button1;
    public GameObject button2;

    [Header("Gestione scene")]
    public GameObject eventSystem;
    public GameObject[] cutscene = new GameObject[] { };

    // Use this for initialization
    void Start() {
        cutscene[SceneNumber].SetActive(true);
    }


    public void NextScene(string next) {

        if (next == "nextScene_intro2ndRow") {
            button1.SetActive(false);
            button2.SetActive(true);
        } else if (next == "nextScene_mainGame") {
            // The event system is turned off so it is not active at the same time as the one in
            // MainGame.
            eventSystem.SetActive(false);

            // This lets the MainGame load, started earlier from character creation, activate on a
            // later frame. It needs asyncMainGame to be set already.
            GameManager.asyncMainGame.allowSceneActivation = true;
            GameManager.actualScene = "MainGame";

            GameManager.SetActiveSceneOnLoad("MainGame");
            SceneManager.UnloadSceneAsync("CutScene");
            if (!string.IsNullOrEmpty(GameManager.startTutorialDialogue))
                GameManager.StartDialogue(GameManager.startTutorialDialogue, (int)DialoguePosition.Full);
        }
    }
}
