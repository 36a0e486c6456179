/*
 * Shows a short-lived coloured popup label that removes itself once its animation has played.
 * SetText colours ordinary text red and morale text blue.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatingText : MonoBehaviour
{

    // Public
    public Animator anim;

    // Private
    private Text damageText;

    // Use this for initialization
    private void Start()
    {

        // A clip must already be playing on layer 0, and the object is destroyed after that clip's
        // length in seconds.
        AnimatorClipInfo[] clipInfo = anim.GetCurrentAnimatorClipInfo(0);
        Destroy(gameObject, clipInfo[0].clip.length);

        // Get Text Controller
        damageText = anim.GetComponent<Text>();
    }

    public void SetText(string text, bool morale)
    {
        if (!morale)
        {
            anim.GetComponent<Text>().color = Color.red;
            anim.GetComponent<Text>().text = text;
        } else
        {
            anim.GetComponent<Text>().color = Color.blue;
            anim.GetComponent<Text>().text = text;
        }
    }
}
