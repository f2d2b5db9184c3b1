using System.Xml.Serialization;

/// <summary>
/// The saved counter of one achievement.
/// </summary>
public class AchievementProgress
{
	[XmlAttribute("id")]
	public string id;

	[XmlAttribute("cur")]
	public int cur;
}
