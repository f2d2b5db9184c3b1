/*
 * Lazily built singleton: the first Instance read, under the lock, runs the private constructor
 * and its LoadData call, and every later read returns that same object, while GetFileName names
 * the Conversations data.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// The conversations of Resources/XML/Conversations.xml, by id.
/// </summary>
public sealed class ConversationManager : SerializableSingletonManager
{
	private static volatile ConversationManager m_Instance;
	private static object syncLock = new object();

	public static ConversationManager Instance
	{
		get
		{
			lock (syncLock)
			{
				if (m_Instance == null)
				{
					m_Instance = new ConversationManager();
				}
				return m_Instance;
			}
		}
	}

	private List<Conversation> conversations = new List<Conversation>();

	private ConversationManager()
	{
		LoadData();
	}

	public override string GetFileName()
	{
		return "Conversations";
	}

	public override void RestoreData(string data)
	{
		// Replaces the whole list with the conversation elements found under a root element named
		// conversations.
		conversations = (List<Conversation>)new XmlSerializer(typeof(List<Conversation>), new XmlRootAttribute("conversations")).Deserialize(new StringReader(data));
	}

	/// <summary>
	/// Null when no conversation has the id.
	/// </summary>
	public Conversation GetConversation(string id)
	{
		// With duplicate ids the first conversation in file order wins.
		return conversations.Find(c => c.id == id);
	}
}
