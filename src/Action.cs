/*
 * Holds one action definition whose icon is loaded from Resources when iconResource is set to a
 * non-empty string. Clone copies id, description, name, tier and the same icon reference without
 * going through the iconResource setter, so no new load happens.
 */
using UnityEngine;
using System.Xml.Serialization;

public class Action
{
    private string _iconResource = string.Empty;
    public Texture2D icon;

    public Action()
    {

    }

    public string id { get; set; }

    public string description { get; set; }

    public string actionName { get; set; }

    public string actionTier { get; set; }

    public string iconResource
    {
        get { return this._iconResource; }
        set
        {
            this._iconResource = value;
            // Empty strings skip the load, so icon keeps its earlier texture.
            if (value != string.Empty)
                icon = Resources.Load(value) as Texture2D;
        }
    }


    public Action Clone()
    {
        return new Action()
        {
            id = this.id,
            description = this.description,
            icon = this.icon,
            actionName = this.actionName,
            actionTier = this.actionTier
        };
    }
}
