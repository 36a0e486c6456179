/*
 * Removes its alert after GameManager.timeHidingAlert seconds, counting down by frame time, or at
 * once when the game is over.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationController : MonoBehaviour {

    public GameObject firstTxtRow;
    public GameObject secondTxtRowStarting;
    public GameObject secondTxtRowEnding;

    public GameObject iconsContainer;

    public float timerHiding;

    // Use this for initialization
    void Start () {
        timerHiding = GameManager.timeHidingAlert;
	}
	
	// Update is called once per frame
	void Update () {
		// Game over removes the alert on its next frame, whatever time is left.
		if (timerHiding <= 0 || GameManager.gameOver)
        {
            RemoveAlert();
        } else
        {
            timerHiding -= Time.deltaTime;
        }
	}

    public void RemoveAlert()
    {
        Destroy(gameObject);
    }
}
