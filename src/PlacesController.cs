/*
 * Fills a map place's UI from inspector values and forwards clicks to the map manager by placeId.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlacesController : MonoBehaviour {

    public string placeId;
    public string placeName;
    public string placeDescription;
    public int placeLoot;
    public int placeDanger;
    public GameObject lootSlider;
    public GameObject dangerSlider;
    public GameObject placeNameObject;
    public GameObject placeDescriptionObject;
    public bool questTarget;
    public GameObject placeTargetObject;

    void Start () {
        // The sliders and the description are optional and skipped when unassigned;
        // placeNameObject and placeTargetObject must be set.
        if (lootSlider != null)
            lootSlider.GetComponent<Slider>().value = placeLoot;
        if (dangerSlider != null)
            dangerSlider.GetComponent<Slider>().value = placeDanger;
        // placeName is used as a localization key, not as display text.
        placeNameObject.GetComponent<Text>().text = GameManager.GetLocalizedString(placeName);
        if (placeDescriptionObject != null)
            placeDescriptionObject.GetComponent<Text>().text = GameManager.GetLocalizedString(placeDescription);
        // Shows the marker only for quest targets.
        placeTargetObject.SetActive(questTarget);
	}
	
	void Update () {
		
	}
    
    public void SelectPlace()
    {
        // Only the id is passed; the map manager resolves the rest.
        GameManager.mapManager.SelectPlace(placeId);
    }
}
