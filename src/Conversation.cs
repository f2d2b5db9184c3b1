/*
 * XML shape of one conversation: its id attribute and ordered dialog elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlType("conversation")]
public class Conversation
{
	[XmlAttribute("id")]
	public string id;

	[XmlElement("dialog")]
	public List<Dialog> dialogs = new List<Dialog>();
}
