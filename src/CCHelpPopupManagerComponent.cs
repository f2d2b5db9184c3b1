using UnityEngine;

/*===========================================================================
* MonoBehaviour component to manage the store's help popup
* Production of the component is managed by CCHelpPopupManager.cs.
*===========================================================================*/
public class CCHelpPopupManagerComponent : BasePopupManagerComponent
{
	void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("SlidingCCHelpAnchor");
		offScreenY = -1f;
		onScreenY = 0f;
	}
	
	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.Hidden) {
			UIManager.Instance.UnloadScene("CCHelp");
		} else if (state == State.SlideIn) {
			UIManager.Instance.LoadScene("CCHelp");
		}
	}
}
