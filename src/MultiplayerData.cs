using UnityEngine;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;
using System.IO;

[System.Serializable]
[XmlInclude(typeof(MultiplayerPlayerInfo))]
[XmlInclude(typeof(MultiplayerTurn))]
[XmlInclude(typeof(MultiplayerDeckInfo))]
[XmlRoot("MPData")]
public sealed class MultiplayerData
{
	// store player names and wipe info and stuff here
	[XmlArray("Players"), XmlArrayItem("Player")]
	public List<MultiplayerPlayerInfo> players = new List<MultiplayerPlayerInfo>();
	/// <summary>
	/// Written as attributes on the MPData root element.
	/// </summary>
	[XmlAttribute("curTurn")]
	public int currentGameTurn = 0;
	
	
	// turns is a list of all the turns for all players. We loop through them and execute them based on their index value and the arbiter turn
	[XmlArray("Turns"), XmlArrayItem("Turn")]
	public List<MultiplayerTurn> turns = new List<MultiplayerTurn>();
	
	// our shared deck
	public MultiplayerDeckInfo deck = new MultiplayerDeckInfo();
	
	[XmlAttribute("curMsg")]
	public string currentMessage = string.Empty;

	[XmlAttribute("msgSender")]
	public string currentMessageSender = string.Empty;
	
	public static MultiplayerData Load(string data)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(MultiplayerData));
		
		XmlReaderSettings settings = new XmlReaderSettings();
		// DTDs are rejected and no external resolver is set, so loaded text cannot pull in outside
		// entities or files.
		settings.ProhibitDtd = true;
		settings.XmlResolver = null;
		
		MultiplayerData loaded;
		using (TextReader reader = new StringReader(data))
		using (XmlReader xmlReader = XmlReader.Create(reader, settings))
		{
			// Throws InvalidOperationException on malformed XML or a root element other than
			// MPData.
			loaded = (MultiplayerData)serializer.Deserialize(xmlReader);
		}
		return loaded;
	}

	public string Save()
	{
		XmlSerializer serializer = new XmlSerializer(typeof(MultiplayerData));
		StringWriter tWriter = new StringWriter();
		// Output is the same XML shape that Load reads back.
		serializer.Serialize(tWriter, this);
		string temp = tWriter.ToString();
		tWriter.Close();
				
		return temp;
	}

}
