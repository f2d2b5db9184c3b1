/*
 * Slides the options credits popup between y -1 and 0, loading "OptionCreditsScene" on SlideIn and
 * unloading it on OffScreen. Show fills the version text with the localized "VERSION" word plus
 * the TuneMenu version, or a notice if that version is null. It also sets the two link buttons'
 * texts from TuneMenu and then calls the base Show.
 */
using UnityEngine;

public class OptionsCreditsPopupManagerComponent : BasePopupManagerComponent
{
	private UIButton tutorialStoreButton;

	private float tutorialFlashTimer;

	private void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("OptionCreditsAnchor");
		offScreenY = -1f;
		onScreenY = 0f;
	}

	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.OffScreen)
		{
			UIManager.Instance.UnloadScene("OptionCreditsScene");
		}
		else if (state == State.SlideIn)
		{
			UIManager.Instance.LoadScene("OptionCreditsScene");
		}
	}

	public override void Update()
	{
		base.Update();
	}

	public override void Show()
	{
		string buildDateTime = TuneMenu.Instance.version;
		UILabel versionLabel = UIManager.Instance.GetUILabel("CreditsVersionText");
		if (versionLabel != null)
		{
			// The placeholder is only used when a version label exists to display it.
			if (buildDateTime == null)
			{
				buildDateTime = "enable asset bundles to see proper version";
			}
			versionLabel.content.text = StringLibrary.Instance.GetLocalizedString("VERSION") + " " + buildDateTime;
		}
		UIButton linkButton = UIManager.Instance.GetUIButton("SonyGamesLink");
		if (linkButton != null)
		{
			linkButton.content.text = TuneMenu.Instance.SonyGamesURL;
		}
		linkButton = UIManager.Instance.GetUIButton("CustomerSupportLink");
		if (linkButton != null)
		{
			linkButton.content.text = TuneMenu.Instance.SonyCustSupportURLText;
		}
		// Called after the texts are set.
		base.Show();
	}
}
