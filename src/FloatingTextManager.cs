/*
 * Spawns floating popups on the fight canvas from a static prefab and canvas reference, so
 * Initialize must run before either create method. The two creators differ only in the morale flag
 * they pass to SetText.
 */
using UnityEngine;

public class FloatingTextManager : MonoBehaviour
{

    // Private
    private static FloatingText popupText;
    private static GameObject canvas;

    public static void Initialize()
    {

        canvas = GameObject.Find("FightCanvas");
        popupText = Resources.Load<FloatingText>("PopUps/Prefab/PopUpTextParent");

    }

    public static void CreateFloatingText(string text, Transform location)
    {

        FloatingText instance = Instantiate(popupText);
        // Parenting first and then assigning the world position puts the popup on the target's
        // position inside the canvas.
        instance.transform.SetParent(canvas.transform, false);
        instance.transform.position = location.position;
        instance.SetText(text, false);

    }

    public static void CreateFloatingTextMorale(string text, Transform location)
    {

        FloatingText instance = Instantiate(popupText);
        instance.transform.SetParent(canvas.transform, false);
        instance.transform.position = location.position;
        instance.SetText(text, true);

    }

}
