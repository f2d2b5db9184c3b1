using UnityEngine;

/// <summary>
/// Takes the current screen as a PNG image, for sharing.
/// </summary>
public class ScreenShotManager
{
	#region Singleton Simple
	private static volatile ScreenShotManager m_Instance;

	private static object syncLock = new object();

	public static ScreenShotManager Instance
	{
		get
		{
			lock (syncLock)
			{
				if (m_Instance == null)
				{
					m_Instance = new ScreenShotManager();
				}

				return m_Instance;
			}
		}
	}

	private ScreenShotManager()
	{
	}
	#endregion

	/// <summary>The screen's pixels as PNG bytes.</summary>
	public byte[] GetBytes()
	{
		Texture2D shot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		shot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		shot.Apply();
		byte[] bytes = shot.EncodeToPNG();
		Object.Destroy(shot);
		return bytes;
	}
}
