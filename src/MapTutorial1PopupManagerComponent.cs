/*
 * Runs a short map tutorial dialog with no sliding animation: Update and SetState are emptied, and
 * Show and Hide load and unload the "MapTutorial1" scene directly. Show chooses a starting dialog
 * index from the save data, sets the chat text from the key "TUTORIALB_" plus that index, and sets
 * bubble and fairy visibility. AdvanceDialog moves the index up one step at a time until it
 * reaches maxDialogIdx. Reaching that last step is what opens the shop, resets magic for the store
 * tutorial and shows the lower map HUD.
 */
using P31RestKit;
using UnityEngine;

public class MapTutorial1PopupManagerComponent : BasePopupManagerComponent
{
	/// <summary>
	/// Current dialog step, also used as the numeric suffix of the localized text key.
	/// </summary>
	private int dialogIdx = 1;

	private int maxDialogIdx = 2;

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
		// Starting at 22, which is above the limit of 2, makes this a no-op, so that dialog cannot
		// be advanced.
		if (dialogIdx < maxDialogIdx)
		{
			dialogIdx++;
			ShowProperBubbles();
			UILabel chatText = UIManager.Instance.GetUILabel("MapTutorial1ChatText");
			if (chatText != null)
			{
				chatText.content.text = StringLibrary.Instance.GetLocalizedString("TUTORIALB_" + dialogIdx);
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
		// Step 2 is the last one, and 22 is a single-line dialog, so in both cases the advance
		// button and its hint are hidden.
		if (dialogIdx == maxDialogIdx || dialogIdx == 22)
		{
			advanceButton.hidden = true;
			tapToContinueLabel.hidden = true;
		}
		// Steps 1 through 7 show the second fairy; any other index, such as 22, shows the first
		// fairy instead.
		switch (dialogIdx)
		{
		case 1:
		case 2:
		case 3:
		case 4:
		case 5:
		case 6:
		case 7:
			leftBubble.hidden = true;
			rightBubble.hidden = true;
			fairyBubble.hidden = false;
			fairy1.hidden = true;
			fairy2.hidden = false;
			break;
		default:
			leftBubble.hidden = true;
			rightBubble.hidden = true;
			fairyBubble.hidden = false;
			fairy1.hidden = false;
			fairy2.hidden = true;
			break;
		}
		// With maxDialogIdx at 2, this runs when AdvanceDialog moves the index from 1 to 2.
		if (CanEnterShop())
		{
			TutorialManager.Instance.ResetMagicForStoreTutorial();
			MapLowerHUDManager.Instance.Show();
		}
	}

	public bool CanEnterShop()
	{
		return dialogIdx == maxDialogIdx;
	}

	public override void Show()
	{
		UIManager.Instance.LoadScene("MapTutorial1");
		UILabel chatText = UIManager.Instance.GetUILabel("MapTutorial1ChatText");
		if (SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.GoToNode1)
		{
			// A save that is already at the go-to-node-1 stage skips straight to text key
			// "TUTORIALB_22".
			dialogIdx = 22;
		}
		else
		{
			dialogIdx = 1;
		}
		if (chatText != null)
		{
			chatText.content.text = StringLibrary.Instance.GetLocalizedString("TUTORIALB_" + dialogIdx);
		}
		ShowProperBubbles();
	}

	public void Hide()
	{
		// No slide-out happens; the scene is removed immediately.
		UIManager.Instance.UnloadScene("MapTutorial1");
	}
}
