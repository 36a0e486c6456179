/*
 * Handles clicks on the pills while a Detector-tagged collider is in the trigger and no
 * conversation runs. During the Hormones quest the first click starts the hormone meter, opens the
 * stairs by deactivating stairsWall and starts FindWorkshop. Later clicks refill the meter and
 * play one of a series of conversations.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using cakeslice;

public class Pills : MonoBehaviour
{
	public bool						isUsable;

	public ConversationTrigger		conTrigger;
	public ConversationTrigger[]		altTriggers;

	public Outline					outline;

	public GameObject				stairsWall;
	int								pillCounter;
	AudioSource 					sfx;

	void Awake()
	{
		sfx = GetComponent<AudioSource>();
	}

	void Update ()
	{
		if(Input.GetKeyUp(KeyCode.Mouse0) && isUsable == true && DialogueManager.IsConversationActive == false)
		{
			if(QuestLog.IsQuestActive("Hormones") == true)
			{
				Debug.Log("Player takes pills");
				QuestLog.CompleteQuest("Hormones");
				conTrigger.TryStartConversation(null);
				Hormones.hor.StartHormones();
				QuestLog.StartQuest("FindWorkshop");
				stairsWall.SetActive(false);
				sfx.volume = _GameManager.gm.ost.bgm.volume + 0.1f;
				sfx.Play();
			}
			else
			{
				// pillCounter never resets here: clicks 1 to 4 use altTriggers[0] to [3], and the
				// fifth and later fall back to conTrigger.
				pillCounter++;
				if(pillCounter == 1)
				{
					altTriggers[0].TryStartConversation(null);
				}
				else if(pillCounter == 2)
				{
					altTriggers[1].TryStartConversation(null);
				}
				else if(pillCounter == 3)
				{
					altTriggers[2].TryStartConversation(null);
				}
				else if(pillCounter == 4)
				{
					altTriggers[3].TryStartConversation(null);
				}
				else
				{
					conTrigger.TryStartConversation(null);
				}
				sfx.volume = _GameManager.gm.ost.bgm.volume + 0.1f;
				sfx.Play();
				Hormones.hor.ResetHormones();
			}
		}

		// The outline also hides while a conversation runs, matching the click check above.
		if(isUsable == true && DialogueManager.IsConversationActive == false)
		{
			outline.eraseRenderer = false;
		}
		else if(isUsable == false || DialogueManager.IsConversationActive == true)
		{
			outline.eraseRenderer = true;
		}
	}

	void OnTriggerEnter(Collider coll)
	{
		if(coll.tag == "Detector")
		{
			isUsable = true;
		}
	}
	void OnTriggerExit(Collider coll)
	{
		if(coll.tag == "Detector")
		{
			isUsable = false;
		}
	}
}
