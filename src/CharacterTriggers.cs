using UnityEngine;

/// <summary>
/// On a character model, beside its Animation: finds the model's named nodes for effects, and
/// receives the animation events that BlackJackPlayer adds to the attack and jump-out clips at
/// their trigger delays, passing them to the battle.
/// </summary>
public class CharacterTriggers : MonoBehaviour
{
	public Transform GetTransform(string nodeName)
	{
		return transform.Search(nodeName);
	}

	/// <summary>
	/// Feet are the model's own position, the chest its "midsectionNode", the head its "topNode".
	/// </summary>
	public Vector3 GetPosition(GameEffect.Location location)
	{
		Transform t = null;
		if (location == GameEffect.Location.Self_Chest || location == GameEffect.Location.Opponent_Chest)
		{
			t = GetTransform("midsectionNode");
		}
		else if (location == GameEffect.Location.Self_Head || location == GameEffect.Location.Opponent_Head)
		{
			t = GetTransform("topNode");
		}
		return (t != null ? t : transform).position;
	}

	private BlackJackFSM FSM
	{
		get
		{
			GameObject go = GameObject.Find("BlackJackFSM");
			return go != null ? go.GetComponent<BlackJackFSM>() : null;
		}
	}

	public void ProcessAttack()
	{
		if (FSM != null) FSM.ProcessAttack(gameObject);
	}

	public void JumpOut()
	{
		if (FSM != null) FSM.JumpOut(gameObject);
	}

	public void FireProjectile()
	{
		if (FSM != null) FSM.FireProjectile(gameObject);
	}
}
