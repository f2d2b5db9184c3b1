/*
 * Holds one deck as a draw pile (Cards, with the top at index 0) and a discard pile
 * (ReturnedCards), both serialised to XML. Drawing takes from the top, and returned cards go to
 * the discard pile, which is shuffled back in only once the draw pile is empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class Deck
{
	[XmlArrayAttribute("cards")]
	[XmlArrayItemAttribute("card")]
	public List<Card> Cards = new List<Card>();

	[XmlArrayAttribute("rCards")]
	[XmlArrayItemAttribute("card")]
	public List<Card> ReturnedCards = new List<Card>();	

	public Deck()
	{
	}

	public void Print()
	{

		foreach(Card c in Cards)
		{
			if( c != null )
			{
				c.Print();
			}
		}
	}

	public void PrepareJokers()
	{
	}

	/// <summary>
	/// Each of the Count passes moves a random card to the top.
	/// </summary>
	public void Shuffle()
	{
		SoundManager.Instance.PlaySound( "BJ_DeckShuffle" );
		int size = Cards.Count;
		System.Random rnd = new System.Random();
		for( int i = 0; i < size; ++i )
		{
			int spot = rnd.Next(size);
			Card c = Cards[spot];
			Cards.RemoveAt(spot);
			Cards.Insert(0,c);
		}
	}

	public Card GetCard(bool draw = true)
	{
		if( Cards.Count > 0 )
		{
			Card c = Cards[0];
			if( c != null )
			{
				c.CreateMesh();
			}
			if( draw )
			{
				Cards.RemoveAt(0);
			}
			SoundManager.Instance.PlaySound( "BJ_DealCard_01" );
			return c;
		}

		// No cards left, shuffle the discard pile back in
		foreach(Card c in ReturnedCards)
		{
			Cards.Add(c);
		}
		ReturnedCards.Clear();
		// if still no cards, just return null
		if( Cards.Count == 0 )
		{
			return null;
		}
		Shuffle();
		// The recursion ends after one step because the refill left Cards nonempty. For example,
		// an empty pile with 3 returned cards ends with 2 in Cards and none returned.
		return GetCard(draw);
	}

	public void ReturnCardsToDeck( List<Card> c, bool delMesh = true )
	{
		foreach(Card card in c)
		{
			if( card != null )
			{
				if( delMesh )
				{
					card.ReleaseMesh();
				}
				// Cards not marked addable are dropped rather than discarded, so they leave the
				// deck.
				if( card.addable )
				{
					ReturnedCards.Add(card);
				}
			}
		}
	}

	public void ReturnCardToDeck( Card c, bool delMesh = true)
	{
		if( c != null )
		{
			if( delMesh )
			{
				c.ReleaseMesh();
			}
			if( c.addable )
			{
				ReturnedCards.Add(c);
			}
		}
	}

	/// <summary>
	/// The next GetCard returns this card.
	/// </summary>
	public void ReplaceCardAtTop( Card c )
	{
		if( c != null && c.addable )
			Cards.Insert(0,c);
	}

	public int Size()
	{
		return Cards.Count;
	}
	
	public int ReturnSize()
	{
		return ReturnedCards.Count;
	}
}
