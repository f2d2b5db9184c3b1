using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// One textured piece of an item: the texture "tex" goes on the bone named "trans".
/// </summary>
public class Part
{
	[XmlAttribute("trans")]
	public string trans;

	[XmlAttribute("tex")]
	public string tex;

	public void Print()
	{
		Debug.Log("part trans: " + trans + " tex: " + tex);
	}
}
