using UnityEngine;

/*===========================================================================
* MonoBehaviour component to manage the cloud backup / restore confirmation
* Production of the component is managed by AzureConfirmPopupManager.cs.
*===========================================================================*/
public class AzureConfirmPopupManagerComponent : BasePopupManagerComponent
{
	private bool isBackup;
	
	void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("SlidingAzureConfirmAnchor");
		offScreenY = -1f;
		onScreenY = 0f;
	}
	
	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.Hidden) {
			UIManager.Instance.UnloadScene("AzureConfirm");
		} else if (state == State.SlideIn) {
			UIManager.Instance.LoadScene("AzureConfirm");
		}
	}
	
	public void Show(bool isBackup) {
		this.isBackup = isBackup;
		Show();
	}
	
	/// <summary>
	/// Only the OK button and text of the chosen action (backup or restore) are shown.
	/// </summary>
	public void SceneLoaded() {
		UIButton button = UIManager.Instance.GetUIButton("AzureConfirmBackupOKButton");
		if (button != null) {
			button.hidden = !isBackup;
		}
		button = UIManager.Instance.GetUIButton("AzureConfirmRestoreOKButton");
		if (button != null) {
			button.hidden = isBackup;
		}
		UILabel label = UIManager.Instance.GetUILabel("AzureConfirmBackupText");
		if (label != null) {
			label.hidden = !isBackup;
		}
		label = UIManager.Instance.GetUILabel("AzureConfirmRestoreText");
		if (label != null) {
			label.hidden = isBackup;
		}
	}
}
