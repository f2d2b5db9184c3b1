/*
 * Shows one reward on the results screen and animates its amount. finalCount is set directly or
 * raised with IncrementFinalCount. CreateUI builds the box, icon, localized name and amount labels
 * under the sliding results anchor. Each Update call then steps curCount toward finalCount,
 * starting the count sound on the first step and stopping it at the final value.
 */
using UnityEngine;

/* helper class used to show a reward item on the results screen
 * and count its amount up to the final value */

using Debug = UnityEngine.Debug;

public class RewardDisplayItem {

	public string name;				//item name
	public int curCount;			//currently displayed count
	public int finalCount;			//count at the end of the animation
	public string texture;			//texture to display
	public int idx;					//index to center the panel
	public string dispName;			//name to show next to the icon

	public string countSound;

	private AudioSource CoinSource = null;
	private int frameCt = 0;

	private UILabel countLabel;

	public bool isSpell;

	public RewardDisplayItem() {
		curCount = 0;
	}

	public void Print() {
		Debug.Log("DisplayItem: name " + name + " cc " + curCount + " fc " + finalCount + " tex " +texture);
	}

	public void IncrementFinalCount() {
		++finalCount;
	}	

	public void CreateUI(int count) {
		float width = 0.1875f;
		// Centers the whole row: with 4 items, start is -(0.1875*4)/2 = -0.375, half the row
		// width; each element also receives idx*width as its column.
		float start = -(width*count)/2;

		UIManager.Instance.CreateTemporaryLabel("Results","box"+idx.ToString(),idx*width,0,
			width,width,start,-0.16f, "UI/Textures/results_Square",
			string.Empty, TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma,
			FontManager.FONT_SIZES.Large, null,UIElement.ScreenAlignment.None, 0.0f, "SlidingResultsAnchor");

		if (!isSpell) {
			UIManager.Instance.CreateTemporaryLabel("Results","icon"+idx.ToString(),idx*width,0,
				width,width,start,-0.16f, texture,
				string.Empty, TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma,
				FontManager.FONT_SIZES.Large, null,UIElement.ScreenAlignment.None, 0.0f, "SlidingResultsAnchor");
		} else {		
			// Spell icons are 0.13633 wide, so shifting start by (0.1875-0.13633)/2 ≈ 0.0256
			// centers them inside the square box.
			UIManager.Instance.CreateTemporaryLabel("Results","icon"+idx.ToString(),idx*width,0,
				0.13633f, 0.1875f,start+(width-0.13633f)/2,-0.16f, texture,
				string.Empty, TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma,
				FontManager.FONT_SIZES.Large, null,UIElement.ScreenAlignment.None, 0.0f, "SlidingResultsAnchor");
		}
		
		UIManager.Instance.CreateTemporaryLabel("Results","name"+idx.ToString(), idx*width,0,
			width,0.07f,start,-0.235f,string.Empty,
			StringLibrary.Instance.GetLocalizedString(dispName), TextAnchor.MiddleCenter, FontManager.FONT_NAMES.Tahoma,
			FontManager.FONT_SIZES.Normal, null, UIElement.ScreenAlignment.None, 0.0f, "SlidingResultsAnchor");		
		
		UIScene.SceneElementInformation label =
		UIManager.Instance.CreateTemporaryLabel("Results", "amt" + idx.ToString(),idx*width,0,
			width,width,start,0.025f, string.Empty, curCount.ToString(), TextAnchor.UpperCenter, FontManager.FONT_NAMES.Tahoma,
			FontManager.FONT_SIZES.Normal, null,UIElement.ScreenAlignment.None, 0.0f, "SlidingResultsAnchor");
		// Keeps the amount label so Update can rewrite its text as the count rises.
		countLabel = label.element as UILabel;
		countLabel.dynamicText = true;
	}

	public void CoinSoundLoaded(AudioSource source) {
		CoinSource = source;
	}

	/// <summary>
	/// Clearing the reference makes a repeated call do nothing.
	/// </summary>
	public void StopSound() {
		if (CoinSource != null) {
			CoinSource.Stop();
			CoinSource = null;
		}
	}

	public void Update() {
		if (curCount < finalCount) {
			++frameCt;

			if (frameCt >= 0) {
				frameCt = 0;

				// The sound is requested only on the first step up from zero; CoinSoundLoaded
				// stores the source so StopSound can stop it later.
				if (curCount == 0 && countSound != null) {
					SoundManager.Instance.PlaySound(countSound,true,CoinSoundLoaded,false);
				}

				// Clamps to finalCount: with an increment of 5, curCount 8 and finalCount 10, the
				// result is 10 rather than 13.
				curCount = Mathf.Min(curCount+TuneMenu.Instance.ResultsCoinIncrementAmount,finalCount);

				//last frame of count up, stop the coins
				if (curCount == finalCount) {
					StopSound();
				}
			}
		}

		if (countLabel != null) {
			countLabel.content.text = curCount.ToString();
		}
	}
};
