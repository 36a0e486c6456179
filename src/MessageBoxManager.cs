/*
 * Fills a message box with the localized text for the current message id and passes the pressed
 * button's value to GameManager to resolve it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageBoxManager : MonoBehaviour {

    // Public
    public GameObject localCamera;
    public GameObject txtObj;

    // Use this for initialization
    void Start () {

        localCamera.transform.position = Camera.main.transform.position;

        txtObj.GetComponent<Text>().text = GameManager.GetLocalizedString(GameManager.actualMessageBoxString);

    }
	
	public void ButtonPressed(int value)
    {
        GameManager.ResolveMessageBox(value);
    }
}
