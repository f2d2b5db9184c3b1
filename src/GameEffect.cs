using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// A visual effect a spell plays when cast: the prefab fx placed at a spot on the caster, its
/// opponent or the deck, as BlackJackFSM.GetPosition finds it.
/// </summary>
public class GameEffect
{
	public enum Location
	{
		Self_Feet,
		Self_Chest,
		Self_Head,
		Self_Bust,
		Self_Gem,
		Opponent_Feet,
		Opponent_Chest,
		Opponent_Head,
		Opponent_Bust,
		Opponent_Gem,
		Deck
	}

	[XmlAttribute("fx")]
	public string fx;
	[XmlAttribute("location")]
	public Location location;

	private const float FxLifeTime = 2.0f;
	private Vector3 position;

	public void Play(BlackJackFSM fsm, BlackJackPlayer owner)
	{
		position = fsm.GetPosition(location, owner);
		AssetManager.Instance.LoadAsset(fx, FxLoadedCb, "fx");
	}

	public void FxLoadedCb(Object o, string identifier)
	{
		GameObject go = Object.Instantiate(o) as GameObject;
		go.transform.position = position;
		Object.Destroy(go, FxLifeTime);
	}
}
