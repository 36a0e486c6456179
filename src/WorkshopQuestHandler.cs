/*
 * Declares only a static field of its own type, with no behaviour.
 */
using UnityEngine;

public class WorkshopQuestHandler : MonoBehaviour
{
	public static WorkshopQuestHandler workshopQuest;
}
