/*
 * Shows the coin-shortage popup sliding from y -1 to y 0, and records a metric each time Show
 * runs. Entering SlideIn loads the scene and swaps the message and button texts for remote string
 * resources. Reaching OffScreen clears temporary elements and then unloads the scene.
 */
using P31RestKit;
using UnityEngine;

public class NotEnoughMoneyPopupManagerComponent : BasePopupManagerComponent
{
	private void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("SlidingNotEnoughMoneyAnchor");
		offScreenY = -1f;
		onScreenY = 0f;
	}

	public override void Show()
	{
		base.Show();
		// Recorded after base.Show, once per Show call.
		MetricsManager.Instance.NotEnoughCoins();
	}

	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.OffScreen)
		{
			UIScene scene = UIManager.Instance.GetUIScene("NotEnoughMoney");
			scene.RemoveTemporaryElements();
			UIManager.Instance.UnloadScene("NotEnoughMoney");
		}
		else if (state == State.SlideIn)
		{
			UIManager.Instance.LoadScene("NotEnoughMoney");
			UILabel label = UIManager.Instance.GetUILabel("NotEnoughMoneyText");
			// Runs after LoadScene so the label exists; the scene's own text is passed as the last
			// argument to GetStringResource.
			label.content.text = SwrveComponent.Instance.GetStringResource("RefillCoinText", "Text", label.content.text);
			UIButton button = UIManager.Instance.GetUIButton("NotEnoughMoneyButton2");
			button.content.text = SwrveComponent.Instance.GetStringResource("not_enough_coins_msg_box", "button_text", button.content.text);
		}
	}
}
