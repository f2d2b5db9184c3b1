using P31RestKit;
using UnityEngine;

/// <summary>
/// Map screen that slides up from one screen-height below and loads or unloads the "Map" scene with
/// its state.
/// </summary>
public class MapUIManagerComponent : BasePopupManagerComponent
{
	private void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("MapAnchor");
		offScreenY = -1f;
		onScreenY = 0f;
	}

	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.OffScreen)
		{
			UIManager.Instance.UnloadScene("Map");
		}
		else if (state == State.SlideIn)
		{
			UIManager.Instance.LoadScene("Map");
		}
	}

	public override void Show()
	{
		// The scene is loaded before the labels are looked up, since they live in that scene.
		UIManager.Instance.LoadScene("Map");
		UILabel uILabel = UIManager.Instance.GetUILabel("MapCoinLabel");
		if (uILabel != null)
		{
			uILabel.content.text = SaveSystem.Instance.Money.ToString();
		}
		uILabel = UIManager.Instance.GetUILabel("RealmBox");
		if (uILabel != null)
		{
			// Any map value outside these five cases leaves the realm label text unchanged.
			switch (SaveSystem.Instance.curMap)
			{
			case MapManager.MAPS.Heart:
				uILabel.content.text = StringLibrary.Instance.GetLocalizedString("HeartRealm");
				break;
			case MapManager.MAPS.Spade:
				uILabel.content.text = StringLibrary.Instance.GetLocalizedString("SpadeRealm");
				break;
			case MapManager.MAPS.Club:
				uILabel.content.text = StringLibrary.Instance.GetLocalizedString("ClubRealm");
				break;
			case MapManager.MAPS.Diamond:
				uILabel.content.text = StringLibrary.Instance.GetLocalizedString("DiamondRealm");
				break;
			case MapManager.MAPS.Joker:
				uILabel.content.text = StringLibrary.Instance.GetLocalizedString("JokerRealm");
				break;
			}
		}
		base.Show();
	}

	/// <summary>
	/// Each flag sets its marker visible when true. Missing labels are skipped.
	/// </summary>
	public void RefreshSpyglassUI(bool heart, bool club, bool diamond, bool spade)
	{
		UILabel uILabel = UIManager.Instance.GetUILabel("SG_Heart");
		if (uILabel != null)
		{
			uILabel.hidden = !heart;
		}
		uILabel = UIManager.Instance.GetUILabel("SG_Club");
		if (uILabel != null)
		{
			uILabel.hidden = !club;
		}
		uILabel = UIManager.Instance.GetUILabel("SG_Diamond");
		if (uILabel != null)
		{
			uILabel.hidden = !diamond;
		}
		uILabel = UIManager.Instance.GetUILabel("SG_Spade");
		if (uILabel != null)
		{
			uILabel.hidden = !spade;
		}
	}
}
