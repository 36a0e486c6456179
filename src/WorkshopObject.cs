/*
 * A clickable workshop prop that plays its conversation and sound on each click made in range with
 * no conversation running. Only an object flagged isRocketPlans also moves the quest from
 * SearchWorkshop to FindTrapDoor.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using cakeslice;

public class WorkshopObject : MonoBehaviour
{
	public bool				isUsable;
	public ConversationTrigger		conTrigger;
	public bool				isRocketPlans;
	public Outline			outline;

	AudioSource 			sfx;
	public AudioClip		sfxClip;

	void Awake()
	{
		sfx = GetComponent<AudioSource>();
		// Set once here, so every click plays sfxClip.
		sfx.clip = sfxClip;
	}

	void Update ()
	{
		if(Input.GetKeyUp(KeyCode.Mouse0) && isUsable == true && DialogueManager.IsConversationActive == false)
		{
			conTrigger.TryStartConversation(null);
			sfx.volume = _GameManager.gm.ost.bgm.volume + 0.1f;
			sfx.Play();
			// Other props, and clicks after the quest has moved on, still talk and play sound but
			// change no quest state.
			if(isRocketPlans == true && QuestLog.IsQuestActive("SearchWorkshop") == true)
			{
				QuestLog.CompleteQuest("SearchWorkshop");
				QuestLog.StartQuest("FindTrapDoor");
			}
		}

		if(isUsable == true)
		{
			outline.eraseRenderer = false;
		}
		else if(isUsable == false)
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
