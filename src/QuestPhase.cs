/// <summary>
/// One quest step, selected by phaseID. phaseTarget is matched against map node ids, and
/// phaseTargetPlace against place ids in that node.
/// </summary>
public class QuestPhase
{
	public QuestPhase()
	{
	}
	
	public string phaseID { get; set; }
	
	public string phaseName { get; set; }
	
	public string phaseDescription { get; set; }

	public int phaseTarget { get; set; }
	
	public string phaseTargetPlace { get; set; }

	public string phaseTargetDialogue { get; set; }

}
