/*
 * Post-submission popup. It slides between -1 off screen and 0 on screen and loads the
 * "TwitterSubmitPostScene" UI scene on SlideIn and unloads it on Undisplayed. Show loads the scene
 * first so the text field exists, fills it, sets its length limit, and then starts the base show.
 */
using UnityEngine;

/*===========================================================================
* MonoBehaviour to manage the twitter submit post popup
* Production of the component is managed by TwitterPopupManager.cs.
*===========================================================================*/
public class TwitterPopupManagerComponent : BasePopupManagerComponent
{
	#region Constructor
	#endregion
	
	#region Called Methods
	void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("TwitterPopupAnchor");
		offScreenY = -1f;
		onScreenY = 0;
	}
	
	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.Undisplayed) {
			UIManager.Instance.UnloadScene("TwitterSubmitPostScene");
		} else if (state == State.SlideIn) {
			UIManager.Instance.LoadScene("TwitterSubmitPostScene");
		}
	}
	#endregion
	
	#region Public Methods
	public void Show(string txt) {
		// Loading before the lookup makes the text field available to be filled.
		UIManager.Instance.LoadScene("TwitterSubmitPostScene");
		UITextField myField = UIManager.Instance.GetUITextField("TwitterSubmitTextField");
		if(myField != null)
		{
			Debug.Log("Setting Twitter text field: " + txt);
			myField.text = txt;
			// The limit comes from BJTwitterManager and is applied after the text has been
			// assigned.
			myField.maxLength = BJTwitterManager.GetCharLimit();
		}
		
		Show();
	}
	#endregion
}
