using System.Xml.Serialization;

/// <summary>
/// An achievement from Resources/XML/Achievements.xml: done when its counter reaches max. name and
/// desc are string keys.
/// </summary>
[XmlType("achievement")]
public class Achievement
{
	[XmlAttribute("id")]
	public string id;
	[XmlAttribute("max")]
	public int max = 1;
	[XmlAttribute("name")]
	public string name;
	[XmlAttribute("desc")]
	public string desc;
}
