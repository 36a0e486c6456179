/*
 * Runs a draining meter drawn as a row of slashes. StartHormones fills it to 100 and starts a
 * repeating tick, while ResetHormones refills it without starting another tick. When the meter is
 * empty, movement stops, an eye-closing animation plays and the death conversation starts. The
 * static hor gives other scripts the instance set in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using PixelCrushers.DialogueSystem;

public class Hormones : MonoBehaviour
{
	
	public static Hormones 			hor;

	public Text 										dashes;
	public int 											hormoneVal;
	public bool											warned;

	public ConversationTrigger			conTrigger;
	public ConversationTrigger			deathTrigger;
	public Animator									anim;
	GameObject											player;

	void Start()
	{
		hor = this;

		dashes.text = "  ///";
		player = GameObject.FindGameObjectWithTag("Player");
	}

	void LowerHormones()
	{
		// The zero check runs before the decrement, so from 100 the meter hits 0 on the 100th tick
		// (320 s) and the eyes close on the next tick.
		if(hormoneVal == 0 && _GameManager.gm.ending == false)
		{
			dashes.text = string.Empty;
			StartCoroutine(CloseEyes());
			CancelInvoke();

		}
		else
		{
			hormoneVal--;

			// Integer division runs before the float conversion, so each band holds ten values: 99
			// to 90 gives 9 (ten slashes), and 29 to 20 gives 2.
			float band = hormoneVal/10;

			int hormones = Mathf.RoundToInt(band);

			print(hormones);

			switch(hormones)
			{
				case 0:
					dashes.text = "  /";
					break;
				case 1:
					dashes.text = "  //";
					break;
				case 2:
					dashes.text = "  ///";
					// Warns once per fill; StartHormones and ResetHormones clear warned so the
					// warning can fire again.
					if(warned == false && DialogueManager.IsConversationActive == false && _GameManager.gm.ending == false)
					{
						conTrigger.TryStartConversation(null);
						warned = true;
					}
					break;
				case 3:
					dashes.text = "  ////";
					break;
				case 4:
					dashes.text = "  /////";
					break;
				case 5:
					dashes.text = "  //////";
					break;
				case 6:
					dashes.text = "  ///////";
					break;
				case 7:
					dashes.text = "  ////////";
					break;
				case 8:
					dashes.text = "  /////////";
					break;
				case 9:
					dashes.text = "  //////////";
					break;
			}
		}
	}
	public void StartHormones ()
	{
		hormoneVal = 100;
		dashes.text = "  //////////";
		// The first tick comes after 3.2 s, then every 3.2 s, until CancelInvoke stops it.
		InvokeRepeating("LowerHormones", 3.2f, 3.2f);
		warned = false;
	}
	public void ResetHormones()
	{
		hormoneVal = 100;
		dashes.text = "  //////////";
		warned = false;
	}

	IEnumerator CloseEyes()
	{
		player.GetComponent<Movement>().enabled = false;
		anim.SetTrigger("closeEyes");
		DialogueManager.StopConversation();
		yield return new WaitForSeconds(0.2f);
		deathTrigger.TryStartConversation(null);
	}
}
