/*
 * Slides the ally not-enough-money popup up from y -1 to y 0, loading its scene on SlideIn and, on
 * OffScreen, clearing temporary elements before unloading it.
 */
using P31RestKit;
using UnityEngine;

public class NotEnoughMoneyAllyPopupManagerComponent : BasePopupManagerComponent
{
	private void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("SlidingNotEnoughMoneyAllyAnchor");
		offScreenY = -1f;
		onScreenY = 0f;
	}

	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.OffScreen)
		{
			UIScene scene = UIManager.Instance.GetUIScene("NotEnoughMoneyAlly");
			// Clears temporary elements while the scene can still be looked up, before it is
			// unloaded.
			scene.RemoveTemporaryElements();
			UIManager.Instance.UnloadScene("NotEnoughMoneyAlly");
		}
		else if (state == State.SlideIn)
		{
			UIManager.Instance.LoadScene("NotEnoughMoneyAlly");
		}
	}
}
