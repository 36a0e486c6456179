/*
 * Labels a quest list entry from its Quest and passes clicks and selection highlighting on to the
 * diary.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class QuestController : MonoBehaviour
{
    public Quest quest;

    // Use this for initialization
    void Start()
    {
        // Searches inactive children too; a Text named exactly "QuestName" must exist, or
        // questName is null.
        var questName = gameObject.GetComponentsInChildren<Text>(true).Where(x => x.name == "QuestName").FirstOrDefault();
        questName.text = GameManager.GetLocalizedString(quest.name);

        var questPhase = gameObject.GetComponentsInChildren<Text>(true).Where(x => x.name == "QuestPhase").FirstOrDefault();
        questPhase.text = GameManager.GetLocalizedString(quest.currentPhase.phaseName);
    }

    public void ClickOnQuest()
    {
        GameManager.diaryManager.selectedQuest = quest.id;
    }

    public void ChangeState(bool select)
    {
        var backimage = gameObject.GetComponentsInChildren<RawImage>(true).Where(x => x.name == "SelectedTexture").FirstOrDefault();
        // Selected entries get a half-transparent white overlay; unselected ones become fully
        // transparent.
        backimage.color = new Color(1, 1, 1, select ? 0.5f : 0);
    }
}
