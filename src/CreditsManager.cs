using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The scrolling credits: read once from Resources/XML/Credits.xml. scrollSpeed is pixels per
/// frame; lineSpacing is the distance between lines in UI units (fractions of the screen height).
/// </summary>
[XmlRoot("credits")]
public class CreditsManager
{
	public const string CREDITS_FILE = "XML/Credits";

	private static volatile CreditsManager m_Instance;
	private static object syncLock = new object();

	public static CreditsManager Instance
	{
		get
		{
			lock (syncLock)
			{
				if (m_Instance == null)
				{
					TextAsset xml = Resources.Load(CREDITS_FILE) as TextAsset;
					m_Instance = (CreditsManager)new XmlSerializer(typeof(CreditsManager)).Deserialize(new StringReader(xml.text));
				}
				return m_Instance;
			}
		}
	}

	[XmlAttribute("scrollSpeed")]
	public float scrollSpeed = 1f;
	[XmlAttribute("lineSpacing")]
	public float lineSpacing = 0.06f;
	[XmlElement("line")]
	public List<CreditsLine> lines = new List<CreditsLine>();

	private CreditsManager()
	{
	}
}
