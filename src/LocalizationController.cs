using UnityEngine;
using UnityEngine.UI;

public class LocalizationController : MonoBehaviour {

    public string locId;

	// Use this for initialization
	void Start () {
        Text text = GetComponent<Text>();
        if (text != null)
        {
            text.text = GameManager.GetLocalizedString(locId);
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Start is rerun every frame while the language flag is set, so the label follows a
        // language change only for as long as that flag stays true.
        if (GameManager.changedLanguage)
        {
            Start();
        }
	}
}
