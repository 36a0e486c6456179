/*
 * Represents one map node: its serialized progress flags, its neighbours and the places it
 * contains. The adjacentNodes setter parses an XML fragment into integer node ids. The mapPlaces
 * setter parses one into MapPlace clones taken from GameManager.mapPlaces and tagged with this
 * node's id, so id must be set before mapPlaces. questTargetNode keeps the scene object's
 * NodeController in step when nodeObj is present.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;

public class MapNode {
    
    public int id
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public string description
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public float x
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public float y
    {
        get;
        set;
    }

    [XmlIgnoreAttribute]
    public int initialState
    {
        get;
        set;
    }

    public string enteringDialog
    {
        get;
        set;
    }

    public int hiddenNode
    {
        get;
        set;
    }
    
    public bool activeNode
    {
        get;
        set;
    }

    public bool visitedNode
    {
        get;
        set;
    }
    [XmlIgnoreAttribute]
    public GameObject nodeObj;

    private int _questTargetNode;
    [XmlIgnoreAttribute]
    public int questTargetNode
    {
        get
        {
            return _questTargetNode;
        }
        // A positive value sets hiddenNode to 0, while 0 or less leaves hiddenNode as is. The flag
        // is pushed to NodeController only if nodeObj is already assigned; a nodeObj set later
        // gets it on the next assignment.
        set
        {
            _questTargetNode = value;
            if ( _questTargetNode > 0)
            {
                hiddenNode = 0;
            }
            if (nodeObj != null)
                nodeObj.GetComponent<NodeController>().questTarget = _questTargetNode > 0;
        }
    }

    [XmlIgnoreAttribute]
    public List<int> AdjacentNodesList
    {
        get;
        private set;
    }
    private string _adjacentNodes = string.Empty;
    [XmlIgnoreAttribute]
    public string adjacentNodes 
    { 
        get { return _adjacentNodes; } 
        // Child values that fail int.TryParse are skipped. For example, <n><a>3</a><a>x</a></n>
        // yields [3].
        set 
        { 
            AdjacentNodesList.Clear();
            _adjacentNodes = value;
            if (!string.IsNullOrEmpty(_adjacentNodes))
            {
                var input = new StringReader(_adjacentNodes);
                var elements = XElement.Load(input);
                elements.Elements().ToList().ForEach(r =>
                {
                    int number = 0;
                    if (int.TryParse(r.Value, out number))
                    {
                        AdjacentNodesList.Add(number);
                    }
                });
            }
        }
    }
    public List<MapPlace> MapPlaces
    {
        get;
        private set;
    }
    private string _mapPlaces = string.Empty;
    [XmlIgnoreAttribute]
    public string mapPlaces 
    { 
        get { return _mapPlaces; } 
        // Each place is cloned with this.id as its refNodeId, so if id is still 0 when this runs,
        // the places point at node 0. Unknown place ids are dropped.
        set 
        { 
            MapPlaces.Clear();
            _mapPlaces = value;
            if (!string.IsNullOrEmpty(_mapPlaces))
            {
                var input = new StringReader(_mapPlaces);
                var elements = XElement.Load(input);
                elements.Elements().ToList().ForEach(r =>
                {
                    var mp = GameManager.mapPlaces.Where(o => o.id == r.Value).FirstOrDefault();
                    if (mp != null)
                    {
                        MapPlaces.Add(mp.Clone(this.id));
                    }
                });
            }
        }
    }
    public MapNode()
    {
        AdjacentNodesList = new List<int>();
        MapPlaces = new List<MapPlace>();
    }
}
