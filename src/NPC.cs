/*
 * Each public field maps to an XML attribute of an npc element, or to the nested conversations and
 * spells lists. XmlSerializer fills them when NPCManager reads NPCs.xml. [XmlType("npc")] names
 * each item inside that file's npcs root.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// A character the battle loads from its prefab: enemies, allies, summons and the ambush joker.
/// Animation names are clips of the prefab; the FX paths are prefabs.
/// </summary>
[XmlType("npc")]
public class NPC
{
	[XmlAttribute("name")]
	public string name;
	[XmlAttribute("prefab")]
	public string prefab;
	[XmlAttribute("headBustTexture")]
	public string headBustTexture;

	[XmlAttribute("hearts")]
	public float hearts;
	[XmlAttribute("armor")]
	public float armor;
	[XmlAttribute("damage")]
	public float damage;

	[XmlAttribute("attackAnim")]
	public string attackAnim;
	[XmlAttribute("spellAnim")]
	public string spellAnim;
	[XmlAttribute("idleAnim")]
	public string idleAnim;
	[XmlAttribute("defendAnim")]
	public string defendAnim;
	[XmlAttribute("damageAnim")]
	public string damageAnim;
	[XmlAttribute("winAnim")]
	public string winAnim;
	[XmlAttribute("lossAnim")]
	public string lossAnim;
	[XmlAttribute("dualBustAnim")]
	public string dualBustAnim;
	[XmlAttribute("pushAnim")]
	public string pushAnim;
	[XmlAttribute("jumpInAnim")]
	public string jumpInAnim;
	[XmlAttribute("jumpOutAnim")]
	public string jumpOutAnim;

	[XmlAttribute("attackFX")]
	public string attackFX;
	/// <summary>
	/// XmlSerializer leaves a field at its initial value when its attribute is absent. These two
	/// paths therefore read as empty strings, while the other strings here stay null.
	/// </summary>
	[XmlAttribute("projectileFX")]
	public string projectileFX = string.Empty;
	[XmlAttribute("possessionFX")]
	public string possessionFX = string.Empty;

	[XmlAttribute("attackSound")]
	public string attackSound;
	[XmlAttribute("pushSound")]
	public string pushSound;
	[XmlAttribute("dualBustSound")]
	public string dualBustSound;

	[XmlAttribute("attackTriggerDelay")]
	public float attackTriggerDelay;
	[XmlAttribute("splitAttackTriggerDelay")]
	public float splitAttackTriggerDelay;
	[XmlAttribute("doubleDownAttackTriggerDelay")]
	public float doubleDownAttackTriggerDelay;
	[XmlAttribute("jumpOutTriggerDelay")]
	public float jumpOutTriggerDelay;
	[XmlAttribute("projectileTriggerDelay")]
	public float projectileTriggerDelay;

	/// <summary>
	/// If the conversations element is missing, this array stays null.
	/// </summary>
	[XmlArray("conversations"), XmlArrayItem("conversation")]
	public ConversationInfo[] conversations;

	/// <summary>
	/// The list starts out empty, so an NPC without a spells element has zero spells rather than
	/// null.
	/// </summary>
	[XmlArray("spells"), XmlArrayItem("spell")]
	public List<AISpellData> equippedSpells = new List<AISpellData>();
}
