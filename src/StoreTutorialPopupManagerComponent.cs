/*
 * Store instructions popup on the "SlidingStoreTutorialAnchor". It loads the "StoreTutorial" UI
 * scene on SlideIn. On Undisplayed it strips the scene's temporary elements and then unloads it.
 * SetText writes localized text into the tutorial label.
 */
using UnityEngine;

/*===========================================================================
* MonoBehaviour component to manage the popup for showing instructions in store
* Production of the component is managed by StoreTutorialPopupManager.cs.
*===========================================================================*/
public class StoreTutorialPopupManagerComponent : BasePopupManagerComponent
{
	#region Constructor
	#endregion
	
	#region Called Methods
	void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("SlidingStoreTutorialAnchor");
		
		offScreenY = 1f;
		onScreenY = 0f;
	}
	
	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.Undisplayed) {
			UIScene tutorialScene = UIManager.Instance.GetUIScene("StoreTutorial");
			// Temporary elements are removed before the unload.
			tutorialScene.RemoveTemporaryElements();
			UIManager.Instance.UnloadScene("StoreTutorial");
		} else if (state == State.SlideIn) {
			UIManager.Instance.LoadScene("StoreTutorial");
		}
	}
	#endregion
	
	#region Public Methods
	public void SetText(string s) {
		// s is a localization key; if the label is not found, nothing is changed.
		UILabel myText = UIManager.Instance.GetUILabel("StoreTutorialText");
		if (myText != null) {
			myText.content.text = StringLibrary.Instance.GetLocalizedString(s);
		}
	}
	#endregion
}
