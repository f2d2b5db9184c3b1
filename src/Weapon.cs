/*
 * Describes a weapon item through XML attributes: its model prefab, sheath, bone, sound and
 * effects, the animation for each attack kind and the trigger delay of each; constructing one puts
 * it in the weapon slot.
 */
using System.Xml.Serialization;

public class Weapon : Item
{
	[XmlAttribute("prefab")]
	public string prefab;
	/// <summary>
	/// Name of a Sheath in the item catalogue; null for none.
	/// </summary>
	[XmlAttribute("sheath")]
	public string sheath;
	[XmlAttribute("attachBone")]
	public string attachBone;
	[XmlAttribute("attackSound")]
	public string attackSound;
	[XmlAttribute("attackFX")]
	public string attackFX;
	/// <summary>
	/// Empty rather than null when the attribute is absent, unlike the other strings here.
	/// </summary>
	[XmlAttribute("projectileFX")]
	public string projectileFX = string.Empty;

	[XmlAttribute("attackAnim")]
	public string attackAnim;
	[XmlAttribute("doubleDownAttackAnim")]
	public string doubleDownAttackAnim;
	[XmlAttribute("splitAttackAnim")]
	public string splitAttackAnim;
	[XmlAttribute("splitAttackAnim2")]
	public string splitAttackAnim2;

	[XmlAttribute("attackTriggerDelay")]
	public float attackTriggerDelay;
	[XmlAttribute("splitAttackTriggerDelay")]
	public float splitAttackTriggerDelay;
	[XmlAttribute("split2AttackTriggerDelay")]
	public float split2AttackTriggerDelay;
	[XmlAttribute("doubleDownAttackTriggerDelay")]
	public float doubleDownAttackTriggerDelay;
	[XmlAttribute("projectileTriggerDelay")]
	public float projectileTriggerDelay;

	public Weapon()
	{
		// XmlSerializer runs this constructor too, so every Weapon, loaded or built in code,
		// starts in the weapon slot.
		slot = CharacterInventory.SLOTS.Weapon;
	}
}
