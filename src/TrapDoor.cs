/*
 * Drives two story steps on one clickable object. During FindTrapDoor a click swings the hatch
 * open, and during ButtonPress a click plays buttonFx and opens the rocket bay through the game
 * manager. Clicks count only while a Detector-tagged collider is in the trigger and no
 * conversation runs.
 */
using UnityEngine;
using System.Collections;
using PixelCrushers.DialogueSystem;
using cakeslice;
using DG.Tweening;

public class TrapDoor : MonoBehaviour
{
	public bool				isUsable;
	public ConversationTrigger		conTrigger;
	public Outline			outline;

	AudioSource	sfx;
	public AudioClip		buttonFx;

	void Start()
	{
		sfx = GetComponent<AudioSource>();
	}

	void Update ()
	{
		if(Input.GetKeyUp(KeyCode.Mouse0) && isUsable == true && DialogueManager.IsConversationActive == false)
		{
			if(QuestLog.IsQuestActive("FindTrapDoor") == true)
			{
				QuestLog.CompleteQuest("FindTrapDoor");
				StartCoroutine(FlipHatch());
				sfx.volume = _GameManager.gm.ost.bgm.volume + 0.1f;
				sfx.Play();
			}
			else if(QuestLog.IsQuestActive("ButtonPress") == true)
			{
				// The clip stays swapped for any later play, and the volume is whatever was last
				// set.
				sfx.clip = buttonFx;
				sfx.Play();
				QuestLog.CompleteQuest("ButtonPress");
				_GameManager.gm.RocketBayOpen();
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

	IEnumerator FlipHatch()
	{
		transform.DORotate(new Vector3(90, 0, 0), 2.5f);
		// The wait matches the 2.5 s tween, so ButtonPress starts, and another click can do
		// anything, only once the hatch has finished turning.
		yield return new WaitForSeconds(2.5f);
		QuestLog.StartQuest("ButtonPress");
		conTrigger.TryStartConversation(null);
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
