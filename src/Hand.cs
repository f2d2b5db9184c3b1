using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One blackjack hand: its cards laid out in a row from the hand's position, the gem beside it
/// that shows the total, and the indicator that marks the hand in play. Each dealt card that
/// reaches its place tells the battle (BlackJackFSM.CardIsInPosition), which moves the deal on.
/// </summary>
public class Hand
{
	private const string GemPrefab = "UI/Hand/gemPrefab";
	private const float CardSpacing = 0.45f;
	private const float CardDepth = 0.01f;
	private const float GemOffset = 0.9f;

	public List<Card> cards = new List<Card>();
	public bool doubleDown;
	public bool defending;
	public GameObject gem;

	private Vector3 position;
	private bool locked;
	private bool showUI = true;
	private bool gemVisible;
	private bool indicatorVisible;
	private string gemText = string.Empty;
	private List<Card> arriving = new List<Card>();
	private BlackJackFSM fsm;

	public Hand(Vector3 pos, bool ally)
	{
		position = pos;
		AssetManager.Instance.LoadAsset(GemPrefab, GemLoadedCb, "gem");
	}

	public void GemLoadedCb(Object o, string identifier)
	{
		gem = Object.Instantiate(o) as GameObject;
		gem.transform.position = new Vector3(position.x - GemOffset, position.y, position.z);
		ApplyGem();
	}

	public bool IsLoaded()
	{
		return gem != null;
	}

	public void Cleanup()
	{
		if (gem != null)
		{
			Object.Destroy(gem);
		}
	}

	public void Reset()
	{
		cards.Clear();
		arriving.Clear();
		doubleDown = false;
		defending = false;
		locked = false;
	}

	public void ShowUI(bool val)
	{
		showUI = val;
		ApplyGem();
	}

	public void SetGemVisible(bool val)
	{
		gemVisible = val;
		ApplyGem();
	}

	public void SetActiveIndicatorVisible(bool val)
	{
		indicatorVisible = val;
		ApplyGem();
	}

	public void HideGemTotal()
	{
		gemText = string.Empty;
		ApplyGem();
	}

	public void SetGemValue(int val)
	{
		gemText = val.ToString();
		ApplyGem();
	}

	// The gem shows its total on a TextMesh; its child "activeIndicator" marks the hand in play.
	private void ApplyGem()
	{
		if (gem == null) return;
		gem.renderer.enabled = showUI && gemVisible;
		TextMesh total = gem.GetComponentInChildren<TextMesh>();
		if (total != null)
		{
			total.text = gemText;
			total.renderer.enabled = showUI && gemVisible;
		}
		Transform indicator = gem.transform.Search("activeIndicator");
		if (indicator != null)
		{
			indicator.renderer.enabled = showUI && gemVisible && indicatorVisible;
		}
	}

	public int GetNumCards()
	{
		return cards.Count;
	}

	/// <summary>
	/// Spell cards (not addable) and jokers are not counted as dealt cards.
	/// </summary>
	public int GetNumAddableCards()
	{
		int n = 0;
		foreach (Card c in cards)
		{
			if (c.addable && !c.IsJoker()) n++;
		}
		return n;
	}

	public bool IsReady()
	{
		return arriving.Count == 0;
	}

	public void LockHand()
	{
		locked = true;
	}

	/// <summary>
	/// Aces count 11, or 1 while the total would go over 21. Spell cards add their value unless
	/// only addable cards are asked for.
	/// </summary>
	public int GetTotal(bool onlyAddablesCount)
	{
		int total = 0;
		int aces = 0;
		foreach (Card c in cards)
		{
			if (c.addable)
			{
				total += c.val;
				if (c.val == 11) aces++;
			}
			else if (!onlyAddablesCount)
			{
				total += c.val;
			}
		}
		while (total > BlackJackFSM.DEFAULT_BUST_VALUE && aces-- > 0)
		{
			total -= 10;
		}
		return total;
	}

	public void AddCard(Card c)
	{
		cards.Add(c);
		arriving.Add(c);
		LayOutCards();
	}

	private void LayOutCards()
	{
		for (int i = 0; i < cards.Count; ++i)
		{
			cards[i].MoveTo(position.x + i * CardSpacing, position.y, position.z - i * CardDepth);
		}
	}

	/// <summary>
	/// Takes the second of two cards for the split hand.
	/// </summary>
	public Card RemoveCardForSplitting()
	{
		if (!CanSplit()) return null;
		Card c = cards[1];
		cards.RemoveAt(1);
		arriving.Remove(c);
		return c;
	}

	public bool CanDoubleDown()
	{
		return !locked && !doubleDown && GetNumAddableCards() == 2;
	}

	public bool CanSplit()
	{
		return !locked && cards.Count == 2 && GetNumAddableCards() == 2 && cards[0].split == cards[1].split;
	}

	/// <summary>
	/// Only a hit can be undone: a dealt card after the first two, the last one in the hand.
	/// </summary>
	public bool CanUndoLastHit()
	{
		return !locked && GetNumAddableCards() > 2 && cards[cards.Count - 1].addable;
	}

	public Card UndoLastHit()
	{
		if (!CanUndoLastHit()) return null;
		Card c = cards[cards.Count - 1];
		cards.RemoveAt(cards.Count - 1);
		arriving.Remove(c);
		return c;
	}

	public void RevealHand()
	{
		foreach (Card c in cards)
		{
			c.Reveal(true);
		}
	}

	public bool IsBlackJack()
	{
		return GetTotal(false) == 21 && cards.Count == 2;
	}

	public void Update()
	{
		foreach (Card c in cards)
		{
			c.Update();
		}

		for (int i = arriving.Count - 1; i >= 0; --i)
		{
			if (arriving[i].IsInPosition())
			{
				arriving.RemoveAt(i);
				if (fsm == null)
				{
					GameObject go = GameObject.Find("BlackJackFSM");
					fsm = go != null ? go.GetComponent<BlackJackFSM>() : null;
				}
				if (fsm != null)
				{
					fsm.CardIsInPosition();
				}
			}
		}
	}
}
