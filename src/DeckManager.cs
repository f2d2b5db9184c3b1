using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// On the battle scene's object tagged "DeckManager": loads the decks of Resources/XML/Deck.xml
/// (one per DeckType, in the enum's order) and deals from the active one.
/// </summary>
public class DeckManager : MonoBehaviour
{
	public enum DeckType
	{
		DT_Standard52,
		DT_DualDeck,
		DT_TripleDeck,
		DT_QuadrupleDeck,
		DT_QuadrupleDeckNoJokers,
		DT_TutorialDeck,
		DT_MagicTutorialDeck,
		DT_TestDeck
	}

	private DeckContainer deckContainer;
	private int activeDeck;

	void Awake()
	{
		DeckContainer.Load(DeckContainerLoaded);
	}

	public void DeckContainerLoaded(DeckContainer container)
	{
		deckContainer = container;
	}

	public bool Loaded()
	{
		return deckContainer != null && deckContainer.Loaded();
	}

	public void SetActiveDeck(DeckType type)
	{
		activeDeck = (int)type;
	}

	public void Shuffle()
	{
		deckContainer.Shuffle(activeDeck);
	}

	public Card GetCardFromDeck(bool draw)
	{
		return deckContainer.GetCardFromDeck(activeDeck, draw);
	}

	public void ReturnCardsToDeck(List<Card> cards)
	{
		deckContainer.ReturnCardsToDeck(activeDeck, cards);
	}

	public void ReplaceCardAtTop(Card c)
	{
		deckContainer.ReplaceCardAtTop(activeDeck, c);
	}
}
