/*
 * One ally's saved record, each field written as an XML attribute of the given name.
 */
using System.Xml.Serialization;

public class AllySaveData
{
	[XmlAttribute("name")]
	public string name;
	[XmlAttribute("health")]
	public float health;
	[XmlAttribute("armor")]
	public float armor;
	[XmlAttribute("owned")]
	public bool owned;
	[XmlAttribute("equipped")]
	public bool equipped;
	[XmlAttribute("unlocked")]
	public bool unlocked;
}
