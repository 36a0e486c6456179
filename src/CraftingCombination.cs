/*
 * Describes a crafting combination whose items XML is parsed into the Items list of child element
 * texts. result and isActivable are kept only in memory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.IO;

public class CraftingCombination
{
    public CraftingCombination()
    {
        this.Items = new List<string>();
    }

    public string id { get; set; }

    [XmlIgnore]
    public string result { get; set; }

    [XmlIgnore]
    public List<string> Items { get; private set; }

    private string _items = string.Empty;
    [XmlIgnore]
    public string items
    {
        get { return this._items; }
        set
        {
            // Clearing before parsing makes each assignment replace the list. Children with empty
            // text are skipped, so three children with one empty give two items.
            this.Items.Clear();
            this._items = value;
            if (!string.IsNullOrEmpty(this._items))
            {
                StringReader sr = new StringReader(this._items);
                XElement element = XElement.Load(sr);

                element.Elements().ToList().ForEach(r =>
                {
                    if (!string.IsNullOrEmpty(r.Value)) this.Items.Add(r.Value);
                });
            }
        }
    }


    public bool isPresent { get; set; }

    [XmlIgnore]
    public bool isActivable { get; set; }
}
