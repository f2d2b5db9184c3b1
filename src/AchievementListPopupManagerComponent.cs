using UnityEngine;

/*===========================================================================
* MonoBehaviour component to manage the achievements screen
* Production of the component is managed by AchievementListPopupManager.cs.
*===========================================================================*/
public class AchievementListPopupManagerComponent : BasePopupManagerComponent
{
	// Holds the AchievementSceneLoader that fills the list while it is shown.
	private GameObject loader;
	
	void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("SlidingAchievementListAnchor");
		offScreenY = -1f;
		onScreenY = 0f;
	}
	
	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.Hidden) {
			if (loader != null) {
				Destroy(loader);
			}
			UIManager.Instance.UnloadScene("AchievementList");
		} else if (state == State.SlideIn) {
			UIManager.Instance.LoadScene("AchievementList");
			loader = new GameObject("AchievementSceneLoader");
			loader.AddComponent<AchievementSceneLoader>();
		}
	}
}
