/*
 * Holds one localized text entry: an id paired with its string value.
 */
using UnityEngine;

public class LocString
{
	public LocString() {}

	public string id { get; set; }
	public string value { get; set; }
}
