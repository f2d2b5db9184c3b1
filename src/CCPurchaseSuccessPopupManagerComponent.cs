using UnityEngine;

/*===========================================================================
* MonoBehaviour component to manage the store's purchase success / error popup
* Production of the component is managed by CCPurchaseSuccessPopupManager.cs.
*===========================================================================*/
public class CCPurchaseSuccessPopupManagerComponent : BasePopupManagerComponent
{
	private bool success;
	private string error;
	
	void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("SlidingCCPurchaseSuccessAnchor");
		offScreenY = -1f;
		onScreenY = 0f;
	}
	
	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.Hidden) {
			UIManager.Instance.UnloadScene("CCPurchaseSuccess");
		} else if (state == State.SlideIn) {
			UIManager.Instance.LoadScene("CCPurchaseSuccess");
			// One label tells of a purchase made, the other shows the store's error.
			UILabel label = UIManager.Instance.GetUILabel("CCPurchaseSuccessText");
			if (label != null) {
				label.hidden = !success;
			}
			label = UIManager.Instance.GetUILabel("CCPurchaseErrorText");
			if (label != null) {
				label.hidden = success;
				if (error != null) {
					label.content.text = error;
				}
			}
		}
	}
	
	public void Show(bool success, string error) {
		this.success = success;
		this.error = error;
		Show();
	}
}
