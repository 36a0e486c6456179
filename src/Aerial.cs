/*
 * Lets the player take the aerial with a left-click, handing the story from SearchForAntenna to
 * UseAerial. The trigger callbacks set isUsable when a Detector-tagged collider enters or leaves,
 * and Update reads isUsable both for the click check and to show the outline.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using cakeslice;

public class Aerial : MonoBehaviour
{
	public bool isUsable;
	public ConversationTrigger conTrigger;
	public Outline outline;
	AudioSource sfx;

	void Awake()
	{
		sfx = GetComponent<AudioSource>();
	}

	void Update()
	{
		if(Input.GetKeyUp(KeyCode.Mouse0) && isUsable == true && QuestLog.IsQuestActive("SearchForAntenna") == true)
		{
			// Keeps the effect 0.1 above the music volume so it follows the music level.
			sfx.volume = _GameManager.gm.ost.bgm.volume + 0.1f;
			sfx.Play();
			Debug.Log("Player stole aerial");
			QuestLog.CompleteQuest("SearchForAntenna");
			conTrigger.TryStartConversation(null);
			QuestLog.StartQuest("UseAerial");
			// The object is hidden rather than destroyed; with SearchForAntenna completed, later
			// clicks fail the quest check.
			gameObject.GetComponent<MeshRenderer>().enabled = false;
			gameObject.GetComponent<Collider>().enabled = false;
			gameObject.GetComponent<Outline>().enabled = false;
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
