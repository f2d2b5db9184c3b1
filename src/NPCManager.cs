/*
 * The first read of Instance builds the manager, and its LoadData reads NPCs.xml through
 * RestoreData. Any later RestoreData call replaces the whole list.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// The characters of Resources/XML/NPCs.xml, by name.
/// </summary>
public sealed class NPCManager : SerializableSingletonManager
{
	private static volatile NPCManager m_Instance;
	private static object syncLock = new object();

	public static NPCManager Instance
	{
		get
		{
			lock (syncLock)
			{
				if (m_Instance == null)
				{
					m_Instance = new NPCManager();
				}
				return m_Instance;
			}
		}
	}

	private List<NPC> npcs = new List<NPC>();

	private NPCManager()
	{
		LoadData();
	}

	public override string GetFileName()
	{
		return "NPCs";
	}

	public override void RestoreData(string data)
	{
		npcs = (List<NPC>)new XmlSerializer(typeof(List<NPC>), new XmlRootAttribute("npcs")).Deserialize(new StringReader(data));
	}

	/// <summary>
	/// Null when no NPC has the name.
	/// </summary>
	public NPC GetNPC(string name)
	{
		// Find returns the first match, so with duplicate names the later entries are never
		// returned.
		return npcs.Find(n => n.name == name);
	}
}
