using System.Xml.Serialization;

/// <summary>
/// One chat bubble: text is a string key unless useStringLibrary is false.
/// </summary>
public class Dialog
{
	public enum BUBBLE_TYPE
	{
		Left,
		Right,
		Middle
	}

	[XmlAttribute("text")]
	public string text;

	[XmlAttribute("bubble")]
	public BUBBLE_TYPE bubbleType;

	[XmlAttribute("useStringLibrary")]
	public bool useStringLibrary = true;
}
