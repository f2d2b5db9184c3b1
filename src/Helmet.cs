/*
 * Item in the helmet slot that adds a head bust texture and a map prefab path to the XML-read
 * fields.
 */
using UnityEngine;
using System.Xml.Serialization;

public class Helmet : Item
{
	[XmlAttribute("headBustTexture")]
	public string headBustTexture;
	
	[XmlAttribute("mapHeadPrefab")]
	public string mapHeadBustPrefab = "UI/Map Icon Jack/mapJackIconPrefab";
	
	public Helmet()
	{
		slot = CharacterInventory.SLOTS.Helmet;
	}
}
