/*
 * Holds a deck as two XML-serializable card lists, cards in play and returned cards; AddDeck
 * appends a Deck's lists, GetDeck builds a new Deck from them, and AddCard and AddPlayerHand
 * insert at the front.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class MultiplayerDeckInfo
{
	[XmlAttribute("id")]
	public string deckID = string.Empty;
	
	[XmlArray("Cards"), XmlArrayItem("Card")]
	public List<Card> cardsInDeck = new List<Card>();
	
	[XmlArray("RCards"), XmlArrayItem("Card")]
	public List<Card> cardsToReturn = new List<Card>();
	
	public MultiplayerDeckInfo()
	{
	}
	
	public void	AddDeck( Deck deck )
	{
		cardsInDeck.AddRange(deck.Cards);
		cardsToReturn.AddRange(deck.ReturnedCards);
	}
	
	public void AddPlayerHand( List<Card> cards )
	{
		// Walking backwards while inserting at index 0 keeps hand order: hand [A,B,C] becomes
		// [A,B,C,...] at the deck's front.
		for ( int i=cards.Count-1; i >=0; --i )
		{
			if (cards[i].suit != "M" && cards[i].addable) cardsInDeck.Insert(0,cards[i]);
		}
	}
	
	public void AddCard( Card card )
	{
		cardsInDeck.Insert(0,card);
	}
	
	public void ResetDeck()
	{
		cardsInDeck.Clear();
		cardsToReturn.Clear();
	}
	
	public Deck GetDeck()
	{
		Deck ret = new Deck();
		
		ret.Cards.AddRange(cardsInDeck);
		ret.ReturnedCards.AddRange(cardsToReturn);
		
		return ret;
	}
}
