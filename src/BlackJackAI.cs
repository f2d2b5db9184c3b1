/// <summary>
/// An opponent's turn decisions: a spell when one helps (one per hand), a split of aces or eights,
/// a double down on 10 or 11, then hit below 17, or, when the other side has already stood, hit
/// until its total is beaten or matched (and stand when it went first and busted).
/// </summary>
public class BlackJackAI
{
	private const int StandValue = 17;

	public MultiplayerAction TakeAction(BlackJackPlayer self, BlackJackPlayer opponent, int turnNumber, ref Spell spellToUse, int bustValue,
	                                    bool myTeamGoesFirst, bool aiSpellCastThisHand, bool aiUsedUndoThisHand)
	{
		int total = self.GetActiveHandTotal();
		int theirs = opponent.GetActiveHandTotal();
		// The other side went first, so its total is final.
		bool theyStood = myTeamGoesFirst && !opponent.IsActiveHandBusted(bustValue);

		if (!aiSpellCastThisHand)
		{
			for (int i = 0; i < self.equippedSpells.Count; ++i)
			{
				Spell s = self.equippedSpells[i].Key;
				if (!s.used && s.CanCast(self, false) && SpellHelps(s, total, theirs, bustValue, theyStood))
				{
					spellToUse = s;
					return new MultiplayerAction(MultiplayerAction.Buttons.Magic, i);
				}
			}
		}

		// After an undo the next card is the one just given back; a side that went first and
		// busted is beaten already.
		if (total > bustValue || aiUsedUndoThisHand || (myTeamGoesFirst && opponent.IsActiveHandBusted(bustValue)))
		{
			return new MultiplayerAction(MultiplayerAction.Buttons.Stay, 0);
		}

		if (self.CanSplit() && (self.GetActiveHandCards()[0].val == 8 || self.GetActiveHandCards()[0].val == 11))
		{
			return new MultiplayerAction(MultiplayerAction.Buttons.Split, 0);
		}

		if (self.CanActiveHandDoubleDown() && (total == 10 || total == 11) && (!theyStood || theirs > total))
		{
			return new MultiplayerAction(MultiplayerAction.Buttons.DoubleDown, 0);
		}

		bool hit = theyStood ? theirs > total : total < StandValue;
		return new MultiplayerAction(hit ? MultiplayerAction.Buttons.Hit : MultiplayerAction.Buttons.Stay, 0);
	}

	private static bool SpellHelps(Spell s, int total, int theirs, int bustValue, bool theyStood)
	{
		switch (s.effect)
		{
		case Spell.SpellEffect.AddCard:
			if (s.target == Spell.SpellTarget.Self)
			{
				int after = total + s.value;
				return (total > bustValue && after <= bustValue) || (s.value > 0 && after == bustValue);
			}
			return theyStood && theirs >= total && total <= bustValue && theirs + s.value < total;
		case Spell.SpellEffect.UndoHit:
			return total > bustValue;
		default:
			return true;
		}
	}
}
