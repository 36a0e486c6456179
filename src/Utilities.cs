/*
 * Provides shared helpers for loading data. ReadXml turns XML text into objects by matching
 * element names to public properties, and ChangePropertyValue converts each value. ReadTextFile
 * reads a whole file or yields empty text, and ScrambledEquals compares two sequences ignoring
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Globalization;

public static class Utilities
{
    public static readonly System.Random rnd = new System.Random();
    
    /// <summary>
    /// Converts the text by the property's type, sets it, and reports whether the stored value
    /// differed beforehand.
    /// </summary>
    public static bool ChangePropertyValue(PropertyInfo pi, string value, object piObj)
    {
        bool valueChanged = false;

        if (pi.PropertyType == typeof(bool))
        {
            // Only the exact text "1" means true; "true" becomes false.
            bool v = value == "1" ? true : false;
            valueChanged = !object.Equals(pi.GetValue(piObj, null), v);
            pi.SetValue(piObj, v, null);
        }
        else if (pi.PropertyType == typeof(double))
        {
            double v = 0;
            // The invariant culture makes "2.5" parse the same in every locale; unparsable text
            // leaves v at 0, which is then stored.
            Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
            valueChanged = !object.Equals(pi.GetValue(piObj, null), v);
            pi.SetValue(piObj, v, null);
        }
        else if (pi.PropertyType == typeof(float))
        {
            float v = 0;
            Single.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
            valueChanged = !object.Equals(pi.GetValue(piObj, null), v);
            pi.SetValue(piObj, v, null);
        }
        else if (pi.PropertyType == typeof(int))
        {
            int v;
            Int32.TryParse(value, out v);
            valueChanged = !object.Equals(pi.GetValue(piObj, null), v);
            pi.SetValue(piObj, v, null);
        }
        else
        {
            // Any other property type receives the raw string, so it has to accept a string.
            valueChanged = !object.Equals(pi.GetValue(piObj, null), value);
            pi.SetValue(piObj, value, null);
        }

        return valueChanged;
    }

    /// <summary>
    /// Each child of the root becomes a new T through its public parameterless constructor. Each
    /// grandchild sets the public property with the same case-sensitive name, in document order,
    /// and names with no matching property are ignored.
    /// </summary>
    public static void ReadXml<T>(string content, List<T> collection)
    {
        StringReader sr = new StringReader(content);
        XElement top = XElement.Load(sr);
        top.Elements().ToList().ForEach(r => {
            Type classType = typeof(T);
            T item = (T)Activator.CreateInstance(classType);

            StringReader sRead = new StringReader(r.ToString());
            XElement elem = XElement.Load(sRead);
            elem.Elements().ToList().ForEach(e =>
            {
                // Nested elements are passed as full XML text so that setters such as Trader.items
                // or Skill.actions1 can parse them.
                string elementText = e.HasElements ? e.ToString() : e.Value;
                PropertyInfo property = classType.GetProperty(e.Name.ToString(), BindingFlags.Public | BindingFlags.Instance);
                if (property != null)
                {
                    ChangePropertyValue(property, elementText, item);
                }
            });

            collection.Add(item);

        });
    }

    /// <summary>
    /// A missing file and a logged read error both return empty text, so callers can't tell either
    /// case from an empty file.
    /// </summary>
    public static string ReadTextFile(string fileName)
    {
        string content = string.Empty;
        try
        {
            if (File.Exists(fileName))
            {
                using (StreamReader sr = new StreamReader(fileName))
                {
                    content = sr.ReadToEnd();
                }
            }
            return content;
        }
        catch (Exception e)
        {
            Debug.Log("Errore nella lettura del file " + fileName + ": " + e.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Counts list1's elements and subtracts list2's. [a,a,b] against [b,a,a] ends with every count
    /// at zero and returns true, while [a] against [a,a] drives a to -1 and returns false.
    /// </summary>
    public static Boolean ScrambledEquals<T>(IEnumerable<T> list1, IEnumerable<T> list2)
    {
        var cnt = new Dictionary<T, int>();
        foreach (T s in list1)
        {
            if (cnt.ContainsKey(s))
            {
                cnt[s]++;
            }
            else
            {
                cnt.Add(s, 1);
            }
        }
        foreach (T s in list2)
        {
            if (cnt.ContainsKey(s))
            {
                cnt[s]--;
            }
            else
            {
                return false;
            }
        }
        return cnt.Values.All(c => c == 0);
    }

}
