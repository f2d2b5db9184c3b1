using UnityEngine;

/// <summary>
/// The spyglass view on the map: its camera shows while onScreen. A reveal unlocks every realm
/// piece that is pending, shows the spyglass for RevealTime seconds and reports whether the four
/// suit pieces have just been completed.
/// </summary>
public class SpyglassCamera : MonoBehaviour
{
	public delegate void RevealOverDelegate(bool gotoCutscene);

	public const float RevealTime = 3.0f;

	public bool onScreen = false;

	private RevealOverDelegate revealCb;
	private float revealTimer;
	private bool gotoCutscene;

	void Start()
	{
		SetOnScreen(onScreen);
	}

	private void SetOnScreen(bool val)
	{
		onScreen = val;
		if (gameObject.camera != null)
			gameObject.camera.enabled = val;
	}

	public bool IsOnScreen()
	{
		return onScreen;
	}

	public void ToggleDisplay()
	{
		SetOnScreen(!onScreen);
	}

	/// <summary>
	/// With nothing pending, showPopup stays false and cb(false) runs at once.
	/// </summary>
	public void SetupReveal(ref bool showPopup, RevealOverDelegate cb)
	{
		bool suitRevealed = false, suitsDone = true;
		foreach (MapManager.MAPS m in System.Enum.GetValues(typeof(MapManager.MAPS)))
		{
			if (SaveSystem.Instance.GetRealmSpyglassStatus(m) == SaveSystem.SpyglassLockStatus.PendingUnlock)
			{
				SaveSystem.Instance.SetRealmSpyglassStatus(m, SaveSystem.SpyglassLockStatus.Unlocked);
				showPopup = true;
				suitRevealed |= m != MapManager.MAPS.Joker;
			}
			suitsDone &= m == MapManager.MAPS.Joker || SaveSystem.Instance.GetRealmSpyglassStatus(m) == SaveSystem.SpyglassLockStatus.Unlocked;
		}
		if (!showPopup)
		{
			cb(false);
			return;
		}
		gotoCutscene = suitRevealed && suitsDone;
		revealCb = cb;
		revealTimer = RevealTime;
		SetOnScreen(true);
		MapUIManager.Instance.RefreshSpyglassUI();
	}

	void Update()
	{
		if (revealCb != null && (revealTimer -= Time.deltaTime) <= 0f)
		{
			RevealOverDelegate cb = revealCb;
			revealCb = null;
			SetOnScreen(false);
			cb(gotoCutscene);
		}
	}
}
