using UnityEngine;

/*===========================================================================
* MonoBehaviour component to manage the store's exit prompt
* Production of the component is managed by CCExitPromptPopupManager.cs.
*===========================================================================*/
public class CCExitPromptPopupManagerComponent : BasePopupManagerComponent
{
	void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("SlidingCCExitPromptAnchor");
		offScreenY = -1f;
		onScreenY = 0f;
	}
	
	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.Hidden) {
			UIManager.Instance.UnloadScene("CCExitPrompt");
		} else if (state == State.SlideIn) {
			UIManager.Instance.LoadScene("CCExitPrompt");
		}
	}
}
