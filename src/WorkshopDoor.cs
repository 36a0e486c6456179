/*
 * Handles the workshop door across two quest steps. During TryDoor a click plays the default
 * sound, starts tryTrigger's conversation and begins SearchForAntenna. During UseAerial a click
 * plays the unlock sound, hides and disables the door and begins SearchWorkshop. Clicks need a
 * Detector-tagged collider in the trigger and no running conversation.
 */
using UnityEngine;
using System.Collections;
using PixelCrushers.DialogueSystem;
using cakeslice;

public class WorkshopDoor : MonoBehaviour
{
	public bool						isUsable;
	public ConversationTrigger		tryTrigger;
	public ConversationTrigger		unlockTrigger;
	public Outline					outline;

	AudioSource 					sfx;
	public AudioClip				unlockFx;

	void Awake()
	{
		sfx = GetComponent<AudioSource>();
	}

	void Update ()
	{
		if(Input.GetKeyUp(KeyCode.Mouse0) && isUsable == true && DialogueManager.IsConversationActive == false)
		{
			if(QuestLog.IsQuestActive("TryDoor") == true)
			{
				Debug.Log("Player tried door");
				QuestLog.CompleteQuest("TryDoor");
				tryTrigger.TryStartConversation(null);
				QuestLog.StartQuest("SearchForAntenna");
				sfx.volume = _GameManager.gm.ost.bgm.volume + 0.1f;
				sfx.Play();
				StartCoroutine(FirstSFX());
			}
			else if(QuestLog.IsQuestActive("UseAerial") == true)
			{
				sfx.volume = _GameManager.gm.ost.bgm.volume + 0.1f;
				sfx.Play();
				QuestLog.CompleteQuest("UseAerial");
				unlockTrigger.TryStartConversation(null);
				QuestLog.StartQuest("SearchWorkshop");
				// With the collider off and UseAerial completed, neither branch can run again.
				gameObject.GetComponent<MeshRenderer>().enabled = false;
				gameObject.GetComponent<Collider>().enabled = false;
				gameObject.GetComponent<Outline>().enabled = false;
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

	/// <summary>
	/// Three seconds after the first sound starts, the clip switches to unlockFx, so the UseAerial
	/// branch plays the unlock sound instead.
	/// </summary>
	IEnumerator FirstSFX()
	{
		yield return new WaitForSeconds(3f);
		sfx.clip = unlockFx;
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
