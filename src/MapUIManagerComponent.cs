/*
 * The map screen's popup component sits on the "MapAnchor" anchor, which slides between y -1 (off
 * screen) and y 0. Entering SlideIn loads the "Map" scene and reaching OffScreen unloads it. Show
 * also loads the scene first, fills in the coin count and the localized name of the current realm,
 * and only then hands off to the base Show. RefreshSpyglassUI hides or shows one marker label per
 * realm.
 */
using P31RestKit;
using UnityEngine;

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
		// The state is checked after base.SetState has stored the new value.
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
		UIManager.Instance.LoadScene("Map");
		UILabel label = UIManager.Instance.GetUILabel("MapCoinLabel");
		if (label != null)
		{
			label.content.text = SaveSystem.Instance.Money.ToString();
		}
		label = UIManager.Instance.GetUILabel("RealmBox");
		if (label != null)
		{
			// A curMap value not listed here leaves the realm label text as it is.
			switch (SaveSystem.Instance.curMap)
			{
			case MapManager.MAPS.Heart:
				label.content.text = StringLibrary.Instance.GetLocalizedString("HeartRealm");
				break;
			case MapManager.MAPS.Spade:
				label.content.text = StringLibrary.Instance.GetLocalizedString("SpadeRealm");
				break;
			case MapManager.MAPS.Club:
				label.content.text = StringLibrary.Instance.GetLocalizedString("ClubRealm");
				break;
			case MapManager.MAPS.Diamond:
				label.content.text = StringLibrary.Instance.GetLocalizedString("DiamondRealm");
				break;
			case MapManager.MAPS.Joker:
				label.content.text = StringLibrary.Instance.GetLocalizedString("JokerRealm");
				break;
			}
		}
		// Called last, so the labels are filled before the base popup logic runs.
		base.Show();
	}

	public void RefreshSpyglassUI(bool heart, bool club, bool diamond, bool spade)
	{
		UILabel label = UIManager.Instance.GetUILabel("SG_Heart");
		if (label != null)
		{
			// A false flag hides the marker; for example, heart=false sets SG_Heart hidden.
			label.hidden = !heart;
		}
		label = UIManager.Instance.GetUILabel("SG_Club");
		if (label != null)
		{
			label.hidden = !club;
		}
		label = UIManager.Instance.GetUILabel("SG_Diamond");
		if (label != null)
		{
			label.hidden = !diamond;
		}
		label = UIManager.Instance.GetUILabel("SG_Spade");
		if (label != null)
		{
			label.hidden = !spade;
		}
	}
}
