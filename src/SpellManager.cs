using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// The spell catalogue, read from Resources/XML/Spells.xml. Battles and saves work on copies.
/// </summary>
public sealed class SpellManager : SerializableSingletonManager
{
	private static volatile SpellManager m_Instance;
	private static object syncLock = new object();

	public static SpellManager Instance
	{
		get
		{
			lock (syncLock)
			{
				if (m_Instance == null)
				{
					m_Instance = new SpellManager();
				}
				return m_Instance;
			}
		}
	}

	public List<Spell> spellList = new List<Spell>();

	private SpellManager()
	{
		LoadData();
	}

	public override string GetFileName()
	{
		return "Spells";
	}

	public override void RestoreData(string data)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(List<Spell>), new XmlRootAttribute("spells"));
		spellList = (List<Spell>)serializer.Deserialize(new StringReader(data));
	}

	/// <summary>
	/// A fresh copy of the spell with this ID (or name), or null when there is none.
	/// </summary>
	public Spell GetSpellCopy(string id)
	{
		Spell s = spellList.Find(sp => sp.ID == id || sp.name == id);
		return s != null ? s.Copy() : null;
	}
}
