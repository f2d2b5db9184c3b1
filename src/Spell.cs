using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// A spell of Resources/XML/Spells.xml. In battle it shows as a card to swipe; cast, it acts on
/// the caster's or the opponent's hand or health, plays its effects, and the battle then follows
/// its reaction. A cast spell cools down for its castTime (the battle waits on it).
/// </summary>
[XmlType("spell")]
public class Spell : Item
{
	public enum SpellReaction
	{
		Hit,
		Stand,
		Double,
		Split,
		Defend,
		Idle
	}

	public enum SpellEffect
	{
		AddCard,	// the spell's card, of value "value", joins the target's hand
		UndoHit,	// the target's last hit goes back on top of the deck
		Damage		// the target loses "value" hearts
	}

	public enum SpellTarget
	{
		Self,
		Opponent
	}

	[XmlAttribute("ID")]
	public string ID;
	[XmlAttribute("points")]
	public int points;
	[XmlAttribute("buttonAsset")]
	public string buttonAsset;
	[XmlAttribute("buttonPressedAsset")]
	public string buttonPressedAsset;
	[XmlAttribute("cardTex")]
	public string cardTex;
	[XmlAttribute("reaction")]
	public SpellReaction reaction = SpellReaction.Idle;
	[XmlAttribute("effect")]
	public SpellEffect effect;
	[XmlAttribute("target")]
	public SpellTarget target;
	[XmlAttribute("value")]
	public int value;
	/// <summary>
	/// Casts left in this battle when the spell does not come out of the inventory.
	/// </summary>
	[XmlAttribute("charges")]
	public int charges = 1;
	[XmlAttribute("castTime")]
	public float castTime = 1.0f;
	[XmlArray("effects"), XmlArrayItem("effect")]
	public List<GameEffect> effects = new List<GameEffect>();

	[XmlIgnore]
	public bool used;
	[XmlIgnore]
	public int quantity;

	private float cooldownTimer;
	private Card card;
	private BattleUIButton spellButton;

	public Spell()
	{
		slot = CharacterInventory.SLOTS.Spell;
	}

	public Spell Copy()
	{
		return (Spell)MemberwiseClone();
	}

	public void Init(BlackJackPlayer caster)
	{
		used = false;
		cooldownTimer = 0;
		card = null;
	}

	public bool CanCast(BlackJackPlayer caster, bool useInventory)
	{
		if (useInventory ? SaveSystem.Instance.GetSpellAmount(name) <= 0 : charges <= 0)
		{
			return false;
		}
		return effect != SpellEffect.UndoHit || caster.CanUndoLastHit();
	}

	public static bool Cast(ref Spell spell, ref BlackJackPlayer caster, ref BlackJackPlayer target, ref List<BlackJackPlayer> casterTeam,
	                        ref List<BlackJackPlayer> targetTeam, ref int bustValue, BlackJackFSM fsm, bool useInventory, bool playCastAnim)
	{
		if (!spell.CanCast(caster, useInventory))
		{
			return false;
		}

		BlackJackPlayer who = spell.target == SpellTarget.Self ? caster : target;
		switch (spell.effect)
		{
		case SpellEffect.AddCard:
			if (spell.card == null)
			{
				spell.CreateCard();
			}
			who.AddCardToActiveHand(spell.card);
			break;
		case SpellEffect.UndoHit:
			fsm.UndoLastHit(who);
			break;
		case SpellEffect.Damage:
			who.TakeDamage(spell.value);
			who.GetHitNoFx();
			break;
		}
		if (spell.effect != SpellEffect.AddCard)
		{
			spell.DestroyCardMesh();
		}

		foreach (GameEffect e in spell.effects)
		{
			e.Play(fsm, caster);
		}

		if (!useInventory)
		{
			spell.charges--;
		}
		spell.used = true;
		spell.cooldownTimer = spell.castTime;
		if (playCastAnim)
		{
			caster.CastSpell();
		}
		return true;
	}

	public bool IsSpellCooledDown()
	{
		return cooldownTimer <= 0;
	}

	public void Update()
	{
		cooldownTimer = Mathf.Max(0, cooldownTimer - Time.deltaTime);
	}

	/// <summary>
	/// After the player's cast: the spell may be cast again while it has charges or stock.
	/// </summary>
	public void ResetSpell()
	{
		used = false;
	}

	/// <summary>
	/// At the next hand: a card the spell put in a hand went back with that hand's cards.
	/// </summary>
	public void Cleanup()
	{
		card = null;
	}

	public void SetSpellButton(BattleUIButton button)
	{
		spellButton = button;
	}

	public BattleUIButton GetSpellButton()
	{
		return spellButton;
	}

	/// <summary>
	/// The spell's card ("M" suit, not a dealt card), face up at the deck.
	/// </summary>
	public Card CreateCard()
	{
		card = new Card();
		card.suit = "M";
		card.val = value;
		card.tex = cardTex;
		card.addable = false;
		card.CreateMesh();
		card.Reveal(true);
		return card;
	}

	public void DestroyCardMesh()
	{
		if (card != null)
		{
			card.ReleaseMesh();
			card = null;
		}
	}

	public void CardUpdate()
	{
		if (card != null)
		{
			card.Update();
		}
	}

	public MultiplayerTurn.SpellSnapshot GetSnapshot()
	{
		MultiplayerTurn.SpellSnapshot s = new MultiplayerTurn.SpellSnapshot();
		s.spellId = ID;
		s.charges = charges;
		s.used = used;
		return s;
	}

	public void UpdateFromSnapshot(MultiplayerTurn.SpellSnapshot s)
	{
		charges = s.charges;
		used = s.used;
	}
}
