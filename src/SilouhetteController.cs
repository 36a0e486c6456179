/*
 * Each frame tightens a horizontal layout's spacing as its child silhouettes increase, so crowded
 * rows overlap more. Melee and ranged rows each use their own scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class SilouhetteController : MonoBehaviour {

    public bool isMeleeArea;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        // Recomputed every frame, so added or removed children take effect on the next frame
        // without any call.
        if(!isMeleeArea)
        {
            ManageSilhouettesRanged();
        } else
        {
            ManageSilhouettesMelee();
        }
	}

    public void ManageSilhouettesRanged()
    {

        // Five or fewer children, including none, share the loosest spacing, and ten or more share
        // the tightest; every count falls into one branch. For example, 7 children give -75.
        int i = transform.childCount;
        if (i <= 5)
        {
            gameObject.GetComponent<HorizontalLayoutGroup>().spacing = -50;
        } else if(i == 6)
        {
            gameObject.GetComponent<HorizontalLayoutGroup>().spacing = -60;
        } else if(i == 7)
        {
            gameObject.GetComponent<HorizontalLayoutGroup>().spacing = -75;
        } else if(i == 8)
        {
            gameObject.GetComponent<HorizontalLayoutGroup>().spacing = -90;
        } else if(i == 9)
        {
            gameObject.GetComponent<HorizontalLayoutGroup>().spacing = -100;
        } else if(i >= 10)
        {
            gameObject.GetComponent<HorizontalLayoutGroup>().spacing = -110;
        }
    }

    public void ManageSilhouettesMelee()
    {
        int i = transform.childCount;
        // Melee rows overlap more at each count: 7 children give -100, against -75 for ranged.
        if (i <= 5)
        {
            gameObject.GetComponent<HorizontalLayoutGroup>().spacing = -70;
        }
        else if (i == 6)
        {
            gameObject.GetComponent<HorizontalLayoutGroup>().spacing = -85;
        }
        else if (i == 7)
        {
            gameObject.GetComponent<HorizontalLayoutGroup>().spacing = -100;
        }
        else if (i == 8)
        {
            gameObject.GetComponent<HorizontalLayoutGroup>().spacing = -110;
        }
        else if (i == 9)
        {
            gameObject.GetComponent<HorizontalLayoutGroup>().spacing = -120;
        }
        else if (i >= 10)
        {
            gameObject.GetComponent<HorizontalLayoutGroup>().spacing = -130;
        }
    }
}
