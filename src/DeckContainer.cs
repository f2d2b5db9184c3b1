/*
 * Loads the set of decks from an XML asset and gives index-based access to each one. Load stores a
 * single callback in a static field and requests the asset, and AssetLoadedCb deserialises the
 * text and passes the result to that callback. A second Load made before the first finishes
 * therefore replaces the callback that gets called.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

[XmlRoot("deckContainer")]
public class DeckContainer
{
	[XmlArrayItemAttribute("deck")]
	[XmlArrayAttribute("decks")]
	public Deck[]	Decks;
	
	private static readonly string DECK_FILE =  "XML/Deck";

	/// <summary>
	/// Parses the deck XML and hands the result to the callback stored by Load. A missing asset is
	/// logged and nothing is handed on.
	/// </summary>
	public static void AssetLoadedCb(UnityEngine.Object o, string identifier)
	{
		UnityEngine.TextAsset xml = (UnityEngine.TextAsset)o;
		
		if (xml == null)
		{
			UnityEngine.Debug.LogError("Could not load text asset " + DECK_FILE);
			return;
		}
		
		XmlSerializer serializer = new XmlSerializer(typeof(DeckContainer));
		StringReader textReader = new StringReader(xml.ToString());
		XmlTextReader reader = new XmlTextReader(textReader);
		// With no resolver set, the reader does not fetch external resources referenced by the
		// XML.
		reader.XmlResolver = null;
		DeckContainer deckContainer = (DeckContainer)serializer.Deserialize(reader);
		reader.Close();
		textReader.Close();
			
		loadedCb(deckContainer);
	}

	public delegate void DeckContainerLoadedCallback( DeckContainer deckContainer );
	static DeckContainerLoadedCallback loadedCb = null;
	public static void Load( DeckContainerLoadedCallback cb )
	{
		loadedCb = cb;
		AssetManager.Instance.LoadAsset(DECK_FILE, AssetLoadedCb, "deckContainer");
	}

	public void Print()
	{
		foreach(Deck d in Decks)
		{
			d.Print();
		}
	}

	public void PrepareJokers()
	{
		int c = Decks.GetLength(0);
		for( int i = 0; i < c; ++i )
		{
			Decks[i].PrepareJokers();
		}
	}

	/// <summary>
	/// This and the other index methods forward to Decks[idx], so an index outside Decks throws.
	/// </summary>
	public void Shuffle( int idx )
	{
		Decks[idx].Shuffle();
	}
	
	public Card GetCardFromDeck( int idx, bool draw = true)
	{
		return Decks[idx].GetCard(draw);
	}

	public int GetDeckSize( int idx )
	{
		return Decks[idx].Size();
	}

	public int GetReturnDeckSize( int idx )
	{
		return Decks[idx].ReturnSize();
	}

	public Deck GetDeck( int idx )
	{
		return Decks[idx];
	}

	/// <summary>
	/// Relies on Deck's default, so the returned cards always have their meshes released.
	/// </summary>
	public void ReturnCardsToDeck( int idx, List<Card> cards )
	{
		Decks[idx].ReturnCardsToDeck(cards);
	}

	public void ReturnCardToDeck( int idx, Card c)
	{
		Decks[idx].ReturnCardToDeck(c);
	}

	public void ReplaceCardAtTop( int idx, Card c )
	{
		Decks[idx].ReplaceCardAtTop(c);
	}	

	/// <summary>
	/// Decks stays null until deserialisation fills it, so this is true only once at least one deck
	/// has been read.
	/// </summary>
	public bool Loaded()
	{
		return ( Decks != null && Decks.Length > 0 );
	}

}
