/*
 * Shows the skip button as a popup that does not slide. Its off- and on-screen positions are
 * equal, isAnimating is false, and every state change uses a fixed 0.1 timer. The callback from
 * Show is stored and invoked on each change into Displaying. Hide unloads the button's UI scene
 * before the base hide runs.
 */
using UnityEngine;

/*===========================================================================
* MonoBehaviour component to manage the skip button popup
* Production of the component is managed by SkipButtonPopupManager.cs.
*===========================================================================*/
public class SkipButtonPopupManagerComponent : BasePopupManagerComponent
{
	#region Private Fields
	/// <summary>
	/// Kept until the next Show replaces it, so every later change into Displaying invokes it
	/// again.
	/// </summary>
	private BasePopupManagerComponent.HideCompleteCallback showCb;
	#endregion
	
	#region Constructor
	#endregion
	
	#region Called Methods
	void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("SkipButtonAnchor");
		
		offScreenY = 0f;
		onScreenY = 0f;
		
		isAnimating = false;
	}
	
	protected override void SetState(State newState, float timer)
	{
		// The caller's timer is ignored; each state change uses 0.1.
		base.SetState(newState, 0.1f);
		
		if (state == State.Undisplayed) {
			UIManager.Instance.UnloadScene("SkipButtonScene");
		} else if (state == State.SlideIn) {
			UIManager.Instance.LoadScene("SkipButtonScene");
		} else if (state == State.Displaying && showCb != null) {
			showCb();
		}
	}
	#endregion
	
	#region Public Methods
	public void Show(BasePopupManagerComponent.HideCompleteCallback cb) {
		showCb = cb;
		Show();
	}
	
	public override void Hide(BasePopupManagerComponent.HideCompleteCallback cb) {
		// Unloading here removes the button immediately, without waiting for the base state change
		// to reach Undisplayed.
		UIManager.Instance.UnloadScene("SkipButtonScene");
		base.Hide(cb);
	}
	#endregion
}
