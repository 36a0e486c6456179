/*
 * Keeps a list of flavor strings read from an XML fragment. Assigning strings clears
 * flavorStrings, then adds the text of each direct child of the root in order, so null or empty
 * leaves the list empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Linq;
using UnityEngine;

public class Flavor
{
    public string id
    {
        get;
        set;
    }

    public List<string> flavorStrings
    {
        get;
        private set;
    }
    private string _strings = string.Empty;
    public string strings
    {
        get { return _strings; }
        set
        {
            flavorStrings.Clear();
            _strings = value;
            if (!string.IsNullOrEmpty(_strings))
            {
                var input = new StringReader(_strings);
                var elements = XElement.Load(input);
                elements.Elements().ToList().ForEach(r =>
                {
                    flavorStrings.Add(r.Value);
                });
            }
        }
    }


    /// <summary>
    /// flavorStrings must exist before the strings setter runs, because the setter calls Clear on
    /// it.
    /// </summary>
    public Flavor()
    {
        flavorStrings = new List<string>();
    }
}
