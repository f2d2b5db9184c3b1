using UnityEngine;

/// <summary>
/// Lives while the achievements screen is shown: fills the "AchievementList" scene with one line
/// per achievement and its progress. When the object goes (the screen closes, or the back key
/// reloads the map) the screen is hidden.
/// </summary>
public class AchievementSceneLoader : MonoBehaviour
{
	private void OnEnable()
	{
		UIScene scene = UIManager.Instance.GetUIScene("AchievementList");
		if (scene == null)
			return;
		scene.ClearTemporaryElements();
		int i = 0;
		foreach (Achievement ach in AchievementManager.Instance.achievements)
		{
			AchievementProgress prog = SaveSystem.Instance.GetAchievementProgress(ach);
			string text = StringLibrary.Instance.GetLocalizedString(ach.name) + "   " + (prog != null ? prog.cur : 0) + " / " + ach.max;
			UIManager.Instance.CreateTemporaryLabel("AchievementList", "AchievementLine" + i, -0.35f, -0.25f + i * 0.08f, 0.7f, 0.07f, 0, 0, string.Empty, text,
				TextAnchor.MiddleLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal, null, UIElement.ScreenAlignment.None, 0f, "SlidingAchievementListAnchor");
			i++;
		}
	}
	
	private void OnDisable()
	{
		AchievementListPopupManager.Instance.Hide(null);
	}
}
