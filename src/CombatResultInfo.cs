using UnityEngine;

/// <summary>
/// The outcome of one pair of hands (one per split slot). ProcessAttack plays it out: a push, a
/// bust that costs nothing, or the winner's attack, whose damage lands when the attack animation
/// reaches its trigger (BlackJackFSM.ProcessAttack(GameObject)). A defending side never attacks.
/// </summary>
public class CombatResultInfo
{
	private int idx;
	private BlackJackPlayer winner;
	private BlackJackPlayer loser;
	private BlackJackPlayer.PlayerHand winnerHand;
	private bool winnerBusted;
	private bool winnerDefending;
	private bool loserBusted;
	private bool loserDefending;
	private bool push;

	public bool valid { get; set; }

	public CombatResultInfo()
	{
	}

	public CombatResultInfo(int _idx, BlackJackPlayer _winner, BlackJackPlayer.PlayerHand _winnerHand, bool _winnerBusted, bool _winnerDefending,
	                        BlackJackPlayer _loser, BlackJackPlayer.PlayerHand _loserHand, bool _loserBusted, bool _loserDefending, bool _push, bool isMultiplayer)
	{
		idx = _idx;
		winner = _winner;
		winnerHand = _winnerHand;
		winnerBusted = _winnerBusted;
		winnerDefending = _winnerDefending;
		loser = _loser;
		loserBusted = _loserBusted;
		loserDefending = _loserDefending;
		push = _push;
		valid = true;
	}

	/// <summary>
	/// Returns true when our side takes the damage.
	/// </summary>
	public bool ProcessAttack()
	{
		if (push)
		{
			winner.Push();
			loser.Push();
			return false;
		}

		if (winnerBusted || winnerDefending)
		{
			if (winnerBusted) winner.DoubleBust();
			if (loserBusted) loser.DoubleBust();
			if (loserDefending) loser.Defend(false, false);
			return false;
		}

		winner.rawDamage = winner.GetWeaponDmg(winnerHand);
		float damage = winner.rawDamage * (float)loser.defenseMultiplierMod * (1f - loser.ArmorPercent / 100f);
		if (loserDefending)
		{
			damage *= 1f - loser.GetShieldReductionAmount();
			loser.defended = true;
			loser.Defend(false, true);
		}
		winner.damageToGive = Mathf.Max(0f, damage);

		if (winner.split)
		{
			if (idx == 0) winner.SplitAttack(); else winner.SplitAttack2();
		}
		else if (winner.IsDoubledDown(winnerHand))
		{
			winner.DoubleDownAttack();
		}
		else
		{
			winner.Attack();
		}

		return loser.reflectDamageActive ? winner.IsAlly() : loser.IsAlly();
	}
}
