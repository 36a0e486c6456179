/*
 * Tracks one quest: its phases parsed from an XML string, its state, and which phase is current.
 * Setting currentPhaseId moves the quest marker on the map. It unmarks the old phase's target node
 * and place, marks the new ones, and rebuilds the places of the current node. Only id, state and
 * currentPhaseId go into saved XML, so phases are empty during loading and that setter then leaves
 * the map alone.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class Quest
{
	public Quest()
	{
		QuestPhases = new List<QuestPhase>();
		state = 0;
	}
	
	public string id { get; set; }
	
	[XmlIgnore]
	public string name {get;set;}
	
	[XmlIgnore]
	public List<QuestPhase> QuestPhases { get; private set; }
	
	[XmlIgnore]
	public string questPhases {
		get{return _questPhases;}
		set{ 
			_questPhases = value;
			// A null or empty string leaves the earlier phases in place instead of clearing them.
			if(!string.IsNullOrEmpty(_questPhases)){
				QuestPhases.Clear();
				Utilities.ReadXml(_questPhases, QuestPhases);
			}
		}
	}
	
	public int state { get; set; } //0 = not start 1 = going on 2 = finished
	
	[XmlIgnore]
	public GameObject questLogObj {get;set;}
	
	private string _questPhases = string.Empty;
		
	private string _currentPhaseId = string.Empty;
	
	public string currentPhaseId {
		get{ return _currentPhaseId; }
		set{
			if(_currentPhaseId == value) return; //no change required!!! 
			
			// The old phase is resolved before _currentPhaseId changes, because currentPhase looks
			// it up by that field. questTargetNode counts markers, so moving from a phase on node
			// 4 to one on node 7 takes node 4 down by one and node 7 up by one.
			if(!string.IsNullOrEmpty(_currentPhaseId) && currentPhase != null)
			{
				MapNode node = GameManager.mapNodes.Where(x=>x.id == currentPhase.phaseTarget).FirstOrDefault();
				if(node != null)
				{
					node.questTargetNode--;
					MapPlace place = node.MapPlaces.Where(x=>x.id == currentPhase.phaseTargetPlace).FirstOrDefault();
					if(place != null) 
					{
						place.questTarget = false;
						if(node != null && node.nodeObj != null && node.nodeObj.GetComponent<NodeController>().currentNode)
						{
							GameManager.mapManager.DestroyPlaces(node.id);
							GameManager.mapManager.CreatePlaces(node.id);
						}
					}
				}
			}
			
			_currentPhaseId = value;
			if(!string.IsNullOrEmpty(_currentPhaseId)&& currentPhase != null)
			{
				MapNode node = GameManager.mapNodes.Where(x=>x.id == currentPhase.phaseTarget).FirstOrDefault();
				if(node != null)
				{
					node.questTargetNode++;
					// Targeting a node also unhides it.
					node.hiddenNode = 0;
					MapPlace place = node.MapPlaces.Where(x=>x.id == currentPhase.phaseTargetPlace).FirstOrDefault();
					if(place != null){
						place.questTarget = true;
						if(node != null && node.nodeObj != null && node.nodeObj.GetComponent<NodeController>().currentNode)
						{
							GameManager.mapManager.DestroyPlaces(node.id);
							GameManager.mapManager.CreatePlaces(node.id);
						}
					} 
				}
			}
		}
	}
	
	public QuestPhase currentPhase {
		get{ return QuestPhases.Where(q=>q.phaseID == _currentPhaseId).FirstOrDefault();
		}
	}
}
