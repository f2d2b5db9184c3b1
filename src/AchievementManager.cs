using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// The achievements of Resources/XML/Achievements.xml. Progress lives in the save.
/// </summary>
public sealed class AchievementManager : SerializableSingletonManager
{
	private static volatile AchievementManager m_Instance;
	private static object syncLock = new object();

	public static AchievementManager Instance
	{
		get
		{
			lock (syncLock)
			{
				if (m_Instance == null)
				{
					m_Instance = new AchievementManager();
				}
				return m_Instance;
			}
		}
	}

	public List<Achievement> achievements = new List<Achievement>();

	private AchievementManager()
	{
		LoadData();
	}

	public override string GetFileName()
	{
		return "Achievements";
	}

	public override void RestoreData(string data)
	{
		achievements = (List<Achievement>)new XmlSerializer(typeof(List<Achievement>), new XmlRootAttribute("achievements")).Deserialize(new StringReader(data));
	}

	/// <summary>
	/// Adds to the saved counter; the achievement popup shows when the counter first reaches max.
	/// An unknown id does nothing.
	/// </summary>
	public void IncrementAchievement(string id, int amt)
	{
		Achievement ach = achievements.Find(a => a.id == id);
		if (ach != null && SaveSystem.Instance.UpdateAchievementProgress(ach, amt))
		{
			AchievementPopupManager.Instance.Show(ach);
		}
	}
}
