/*
 * Shows and hides the tutorial-skip confirmation by loading and unloading the "TutorialSkip" UI
 * scene directly. After loading, it fills the chat label with the localized "TUTORIAL_SKIP" text.
 * Neither method calls the base Show or Hide.
 */
using UnityEngine;

public class TutorialSkipConfirmPopupComponent : BasePopupManagerComponent
{
	/*===========================================================================
	* Constructor
	*===========================================================================*/
	public TutorialSkipConfirmPopupComponent()
	{
	}
	
	public void Show() {
		UIManager.Instance.LoadScene("TutorialSkip");
		UILabel label = UIManager.Instance.GetUILabel("TutorialSkipChatText");
		if(label != null)
		{
			label.content.text = StringLibrary.Instance.GetLocalizedString("TUTORIAL_SKIP");
		}
	}
	
	public void Hide() {
		UIManager.Instance.UnloadScene("TutorialSkip");
	}
}
