/*
 * Moves the earned-achievement popup between its off-screen and on-screen positions on its anchor.
 * Its UI scene is loaded when the slide-in starts and unloaded once the popup is hidden.
 */
using UnityEngine;

/*===========================================================================
* MonoBehaviour component to manage the earned-achievement popup
* Production of the component is managed by AchievementPopupManager.cs.
*===========================================================================*/
public class AchievementPopupManagerComponent : BasePopupManagerComponent
{
	private Achievement achievement;
	
	void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("SlidingAchievementAnchor");
		offScreenY = 1f;
		onScreenY = 0f;
	}
	
	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.Hidden) {
			UIManager.Instance.UnloadScene("AchievementPopup");
		} else if (state == State.SlideIn) {
			UIManager.Instance.LoadScene("AchievementPopup");
			// achievement is null unless Show(ach) stored it before the slide-in. The label gets
			// the localized string for the achievement's name key.
			UILabel label = UIManager.Instance.GetUILabel("AchievementPopupText");
			if (label != null) {
				label.content.text = StringLibrary.Instance.GetLocalizedString(achievement.name);
			}
		}
	}
	
	public void Show(Achievement ach) {
		achievement = ach;
		Show();
	}
}
