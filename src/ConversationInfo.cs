using System.Xml.Serialization;

/// <summary>
/// A conversation an NPC starts when its health first falls to val percent (0-100). A struct, so
/// each fighter's copy of the array keeps its own spoken flags.
/// </summary>
public struct ConversationInfo
{
	[XmlAttribute("ID")]
	public string ID;

	[XmlAttribute("val")]
	public float val;

	[XmlIgnore]
	public bool spoken;
}
