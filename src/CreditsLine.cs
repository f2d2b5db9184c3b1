using System.Xml.Serialization;

/// <summary>
/// One line of the credits: fontSize "Header", "Large" or anything else for normal text; value is
/// a string key when localize is set.
/// </summary>
public class CreditsLine
{
	[XmlAttribute("fontSize")]
	public string fontSize = "Normal";
	[XmlAttribute("localize")]
	public bool localize = false;
	[XmlText]
	public string value = string.Empty;
}
