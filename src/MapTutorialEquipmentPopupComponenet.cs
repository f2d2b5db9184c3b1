/*
 * Runs the three-step equipment tutorial dialog without sliding, loading and unloading the
 * "MapTutorialEquipment" scene directly. It reuses the "SlidingMapTutorial1Anchor" anchor and the
 * MapTutorial1 label and button names. Show always restarts at step 1 and sets the text from
 * "TUTORIAL_EQUIP_" plus the step. AdvanceDialog walks the steps up to 3 and refreshes visibility
 * on each one. Once step 3 is reached, CanEnterShop returns true and the lower map HUD is shown.
 */
using P31RestKit;
using UnityEngine;

public class MapTutorialEquipmentPopupComponenet : BasePopupManagerComponent
{
	private int dialogIdx = 1;

	private int maxDialogIdx = 3;

	private void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("SlidingMapTutorial1Anchor");
		offScreenY = 0f;
		onScreenY = 0f;
	}

	public override void Update()
	{
	}

	protected override void SetState(State newState, float timer)
	{
	}

	public void AdvanceDialog()
	{
		// Stops at 3, so extra taps after the last step change nothing.
		if (dialogIdx < maxDialogIdx)
		{
			dialogIdx++;
			ShowProperBubbles();
			UILabel chatText = UIManager.Instance.GetUILabel("MapTutorial1ChatText");
			if (chatText != null)
			{
				// For example, the second tap sets the index to 3 and loads "TUTORIAL_EQUIP_3".
				chatText.content.text = StringLibrary.Instance.GetLocalizedString("TUTORIAL_EQUIP_" + dialogIdx);
			}
		}
	}

	private void ShowProperBubbles()
	{
		UILabel leftBubble = UIManager.Instance.GetUILabel("LeftMapTutorial1ChatBubble");
		UILabel rightBubble = UIManager.Instance.GetUILabel("RightMapTutorial1ChatBubble");
		UILabel fairyBubble = UIManager.Instance.GetUILabel("FairyMapTutorial1ChatBubble");
		UILabel tapToContinueLabel = UIManager.Instance.GetUILabel("TapToContinueLabel");
		UIButton advanceButton = UIManager.Instance.GetUIButton("AdvanceMapTutorial1DialogButton");
		UILabel fairy2 = UIManager.Instance.GetUILabel("MapFairy2");
		UILabel fairy1 = UIManager.Instance.GetUILabel("MapFairy1");
		// At the last step the advance button and tap hint are hidden, so the player must act
		// through the shown HUD.
		if (dialogIdx == maxDialogIdx)
		{
			advanceButton.hidden = true;
			tapToContinueLabel.hidden = true;
		}
		if (dialogIdx <= maxDialogIdx)
		{
			leftBubble.hidden = true;
			rightBubble.hidden = true;
			fairyBubble.hidden = false;
			fairy1.hidden = true;
			fairy2.hidden = false;
		}
		else
		{
			leftBubble.hidden = true;
			rightBubble.hidden = true;
			fairyBubble.hidden = false;
			fairy1.hidden = false;
			fairy2.hidden = true;
		}
		// Only the lower HUD is shown at the final step; unlike the first map tutorial, magic is
		// not reset here.
		if (CanEnterShop())
		{
			MapLowerHUDManager.Instance.Show();
		}
	}

	public bool CanEnterShop()
	{
		return dialogIdx == maxDialogIdx;
	}

	public override void Show()
	{
		UIManager.Instance.LoadScene("MapTutorialEquipment");
		UILabel chatText = UIManager.Instance.GetUILabel("MapTutorial1ChatText");
		dialogIdx = 1;
		if (chatText != null)
		{
			chatText.content.text = StringLibrary.Instance.GetLocalizedString("TUTORIAL_EQUIP_" + dialogIdx);
		}
		ShowProperBubbles();
	}

	public void Hide()
	{
		UIManager.Instance.UnloadScene("MapTutorialEquipment");
	}
}
