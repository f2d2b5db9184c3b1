/*
 * Runs a screen with three views, Store, Inventory and Character, where the player buys and equips
 * helmets, chests, legs, weapons, spells, consumables and coin packs, alongside a scripted
 * tutorial and a multiplayer hand-off. UI events arrive by name in ProcessEvent, which changes
 * filter or mode, or starts an equip or buy flow; most view changes only set the refresh flag, and
 * Update rebuilds the scrolling panel on the next frame through Refresh and the Create helpers. A
 * purchase runs in two steps: BuyButtonClickedPreConfirm records purchaseMode and purchaseIdx and
 * opens a confirmation popup, and BuyButtonClickedPostConfirm reads them back to charge coins and
 * add items. The tutorial step advances inside Refresh and SetTutorialState, while LockSubButtons
 * gates nearly every button whenever a popup or a tutorial step is active. OnEnable subscribes the
 * store events and loads the UI scenes; OnDisable removes the same subscriptions and unloads the
 * scenes.
 */
using UnityEngine;
using System;
using JsonFx.Json;
using System.Collections.Generic;

/**********************************************************/
/*
 * CharacterCreateUI
 * 
 *********************************************************/
public class CharacterCreateUI : MonoBehaviour
{
	/// <summary>
	/// Owned helmets, resolved from saved inventory names when the jack asset arrives; a name with
	/// no catalogue entry is left out. The chest, leg and weapon lists below are built the same way
	/// in AssetLoadedCb.
	/// </summary>
	protected List<Helmet> helmets;
	protected List<Chest> chests;
	protected List<Leg> legs;
	protected List<Weapon> weapons;
	/// <summary>
	/// Base health of the equipped helmet; AssetLoadedCb and VisuallyUpdateSlot set it, and the
	/// health bar adds the customization modifiers on top of it.
	/// </summary>
	protected float heartAmt;
	/// <summary>
	/// Base armor of the equipped chest, set and used the same way as heartAmt.
	/// </summary>
	protected float armorAmt;
	/// <summary>
	/// Set by event handlers so that Update calls Refresh once on the next frame, letting several
	/// events in one frame cause a single panel rebuild.
	/// </summary>
	protected bool refresh;
	/// <summary>
	/// Quantity for the pending purchase; reset to 1 on enable and on each new buy press, kept at 1
	/// or more by the decrement handler, and multiplied into the cost both in the confirmation
	/// popup and in attemptPurchase.
	/// </summary>
	protected int purchaseAmt;
	protected GameObject headBust;
	/// <summary>
	/// Texture name under "Character Textures/" applied to the head bust; taken from the equipped
	/// helmet.
	/// </summary>
	protected string headBustTexture;
	protected CharacterCustomizationComponent ccc;
	protected GameObject healthBar;
	
	/// <summary>
	/// Countdown and phase for blinking the tutorial overlay buttons; Update flips the phase
	/// whenever the timer reaches zero and reloads the timer from TuneMenu.
	/// </summary>
	protected float tutorialFlashTimer = 0.0f;
	protected bool tutorialFlashOn = false;

	//for simulating a delay for jack to show up
	protected float loadedTimer;

	/// <summary>
	/// Mirrors the last LockSubButtons value so that spell slot buy buttons recreated by
	/// RefreshSpellElements come up in the same enabled state as every other locked button.
	/// </summary>
	protected bool subButtonsLocked;

	/// <summary>
	/// SpellSlot is only ever stored in purchaseMode and never shown as a tab; None is passed to
	/// SetMode to hide all tab highlights without changing the stored mode.
	/// </summary>
	public enum StoreMode
	{
		Spell,
		Helmet,
		Chest,
		Leg,
		Weapon,
		Consumable,
		Money,
		Extra,
		SpellSlot,
		None
	}
	
	/// <summary>
	/// Store lists items that can be bought, Inventory lists owned or equipped items, and Character
	/// leaves the item panel empty and shows the jack model with stat labels.
	/// </summary>
	public enum SceneFilter
	{
		Store,
		Inventory,
		Character
	}

	/// <summary>
	/// Motion state of the multiplayer popup anchor, advanced each frame in Update.
	/// </summary>
	public enum PopupAnchorState
	{
		SlidingIn,
		SlidingOut,
		Idle
	}
	
	/// <summary>
	/// Two scripted sequences share this enum: the store flow runs Spell, Buy, BuyConfirm,
	/// Inventory, Equip, Exit, and the equipment flow runs Helms, HelmEquip, Armour, ArmourEquip,
	/// Greaves, GreaveEquip, ExitArmour. None means no step is active.
	/// </summary>
	public enum TutorialState
	{
		None = 0,
		Spell,
		Buy,
		BuyConfirm,
		Inventory,
		Equip,
		Exit,
		Helms,
		HelmEquip,
		Greaves,
		GreaveEquip,
		Armour,
		ArmourEquip,
		ExitArmour
	}
	/// <summary>
	/// Changed only by SetTutorialState, ResetTutorialState and OnEnable; Refresh reads it to
	/// decide whether a rebuild completes the current step.
	/// </summary>
	protected TutorialState tutorialState = TutorialState.None;

	public TutorialState CurrentTutorialState
	{
		get { return tutorialState; }
	}

	/// <summary>
	/// popupMoveTime is the slide length in seconds; the anchor travels linearly between the
	/// off-screen and on-screen y values below over that time.
	/// </summary>
	protected float popupMoveTimer = 0.0f;
	protected float popupMoveTime = 0.125f;
	/// <summary>
	/// Invoked once when the current slide finishes, then cleared.
	/// </summary>
	protected System.Action popupCallback = null;
	/// <summary>
	/// Fetched only when a multiplayer match load is in progress at enable time; the slide code in
	/// Update uses it without a null check.
	/// </summary>
	protected UIAnchor popupAnchor = null;
	protected const float popupAnchorOffScreenY = -1.0f;
	protected const float popupAnchorOnScreenY = 0.0f;
	protected PopupAnchorState popupMoveState = PopupAnchorState.Idle;

	/// <summary>
	/// Handler for the product list loaded event. It rebuilds the panel only while the coin pack
	/// tab of the Store view is on screen, so a product list that arrives late still fills that
	/// page, then unsubscribes both load events so it runs once per enable. Finally it starts the
	/// store tutorial when the map sent the player here.
	/// </summary>
	public void storeDataReceived() {
		if(filter == SceneFilter.Store && mode == StoreMode.Money) {
			SetMode(StoreMode.Money);
			Refresh();
			ResetPanelPosition();
		}
		Debug.Log("Successfully retrieved data!");
		InAppPurchaseManager.productsLoadFinishedEvent -= storeDataReceived;
		InAppPurchaseManager.productsLoadFailedEvent -= storeDataFailed;
		// The None check keeps this from restarting a tutorial that OnEnable already began.
		if(SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.GoToStore &&
		   !TutorialManager.Instance.IsStoreHidden && tutorialState == TutorialState.None) {
			SetTutorialState(TutorialState.Spell);
		}
	}
	
	/// <summary>
	/// Load failure handler: drops both load subscriptions and shows the error text through the
	/// purchase result popup.
	/// </summary>
	public void storeDataFailed(string error) {
		Debug.Log( "product load failed: " + error);
		InAppPurchaseManager.productsLoadFinishedEvent -= storeDataReceived;
		InAppPurchaseManager.productsLoadFailedEvent -= storeDataFailed;
		
		PopupStoreError(error);
	}

	/// <summary>
	/// With hide true every tutorial overlay is hidden; with hide false only the overlay that
	/// matches the current step is shown, so alternating calls from Update make that one button
	/// blink over its real counterpart. The money overlay is hidden in both cases.
	/// </summary>
	public void SetTutorialButtonVisibility(bool hide) {
		
		UIButton spellTutButton = UIManager.Instance.GetUIButton("CCSpellButtonTutorial");
		if(spellTutButton != null) spellTutButton.hidden = (hide == true) ? true : !(tutorialState == TutorialState.Spell);
		UIButton moneyTutButton = UIManager.Instance.GetUIButton("CCMoneyButtonTutorial");
		if(moneyTutButton != null) moneyTutButton.hidden = true;
		UIButton exitTutButton = UIManager.Instance.GetUIButton("CCExitButtonTutorial");
		if(exitTutButton != null) exitTutButton.hidden = (hide == true) ? true : !(tutorialState == TutorialState.Exit);
		UIButton inventoryTutButton = UIManager.Instance.GetUIButton("CCOwnedFilterButtonTutorial");
		if(inventoryTutButton != null) inventoryTutButton.hidden = (hide == true) ? true : !(tutorialState == TutorialState.Inventory);
		UIButton buyTutButton = UIManager.Instance.GetUIButton("BuyBtn0Tutorial");
		if(buyTutButton != null) buyTutButton.hidden = (hide == true) ? true : !(tutorialState == TutorialState.Buy);
		UIButton equipTutButton = UIManager.Instance.GetUIButton("EquipBtn0Tutorial");
		if(equipTutButton != null) equipTutButton.hidden = (hide == true) ? true : !(tutorialState == TutorialState.Equip);
		UIButton helmTutButton = UIManager.Instance.GetUIButton("CCHelmetButtonTutorial");
		if(helmTutButton != null) helmTutButton.hidden = (hide == true) ? true : !(tutorialState == TutorialState.Helms);
		UIButton chestTutButton = UIManager.Instance.GetUIButton("CCChestButtonTutorial");
		if(chestTutButton != null) chestTutButton.hidden = (hide == true) ? true : !(tutorialState == TutorialState.Armour);
		UIButton legTutButton = UIManager.Instance.GetUIButton("CCLegButtonTutorial");
		if(legTutButton != null) legTutButton.hidden = (hide == true) ? true : !(tutorialState == TutorialState.Greaves);
	}

	/// <summary>
	/// Shows or hides the model by moving it between a fixed on-screen point and a point far
	/// outside the view rather than deactivating it, and toggles the renderer of the
	/// "CharacterPaper" object, which is looked up by name on first use.
	/// </summary>
	protected void SetJackVisible(bool vis)
	{
		if(characterPaper==null) characterPaper = GameObject.Find("CharacterPaper");
		if (characterPaper != null) characterPaper.renderer.enabled = vis;
		
		// Before the jack asset has loaded there is nothing to move, and only the paper is
		// toggled.
		if(jack != null) {
			if(vis) 
				jack.transform.position = new Vector3(-3.95f, -1.92f, 95.0f);
			else
				jack.transform.position = new Vector3(-400.57f, -400.93f, -500f);
		}
	}

	/// <summary>
	/// Single callback for every asset requested through AssetManager, branching on the identifier.
	/// "jack" instantiates the model and builds the owned item lists; "headBust" replaces the bust
	/// and chains the bust texture and health bar loads back into this same method; "healthBar" is
	/// ignored while no bust exists.
	/// </summary>
	public void AssetLoadedCb(UnityEngine.Object o, string identifier)
	{
		if (identifier == "jack") {
			//for simulating a delay for jack to show up
			loadedTimer = 0.5f;
			
			// Placed off screen at first; SetJackVisible moves it into view only when the
			// Character view is active.
			jack = UnityEngine.Object.Instantiate(o as GameObject) as GameObject;
			jack.transform.position = new Vector3(-400.57f, -400.93f, -500f);
			jack.transform.localScale = new Vector3(TuneMenu.Instance.characterStoreScale, TuneMenu.Instance.characterStoreScale, 1f);
			// ccc is first assigned here, so WeaponLoadedCb, VisuallyUpdateSlot,
			// UpdateCharacterAppearance and the health bar branch all depend on this load having
			// finished.
			ccc = jack.GetComponentInChildren<CharacterCustomizationComponent>();

			Animation anim = jack.GetComponentInChildren<Animation>();
			if(anim!=null) {
				// The store idle animation loops for as long as the model is shown.
				anim["jackStoreIdle"].wrapMode = WrapMode.Loop;
				anim.Play("jackStoreIdle");
			}

			// Each list is rebuilt from scratch, so a second jack load replaces rather than
			// extends them.
			helmets = new List<Helmet>();
			List<string> ownedHelmets = SaveSystem.Instance.GetItemsInInventory(CharacterInventory.SLOTS.Helmet);
			int idx = 0;
			foreach (string helmetName in ownedHelmets)
			{
				Helmet helmet = ItemManager.Instance.GetHelmetByName(helmetName);
				if (helmet != null)
				{
					helmets.Add(helmet);
				}
				
				if(helmet != null && SaveSystem.Instance.GetEquippedItemNames(CharacterInventory.SLOTS.Helmet).Contains(helmetName)) {
					// Only an equipped helmet sets the base heart amount and bust texture; a name
					// with no catalogue entry is not added to the list and sets neither.
					heartAmt = helmet.health;
					headBustTexture = helmet.headBustTexture;
				}
				idx++;
			}

			chests = new List<Chest>();
			List<string> ownedChests = SaveSystem.Instance.GetItemsInInventory(CharacterInventory.SLOTS.Chest);
			idx = 0;
			foreach (string chestName in ownedChests)
			{
				Chest chest = ItemManager.Instance.GetChestByName(chestName);
				if (chest != null)
				{
					chests.Add(chest);
				}
				
				// Only an equipped chest sets the base armor; like helmets, an unknown name sets
				// nothing.
				if(chest != null && SaveSystem.Instance.GetEquippedItemNames(CharacterInventory.SLOTS.Chest).Contains(chestName)) {
					armorAmt = chest.armor;
				}
				
				idx++;
			}

			// Legs and weapons are listed but set no base stat here.
			legs = new List<Leg>();
			List<string> ownedLegs = SaveSystem.Instance.GetItemsInInventory(CharacterInventory.SLOTS.Leg);

			idx = 0;
			foreach (string legName in ownedLegs)
			{
				Leg leg = ItemManager.Instance.GetLegByName(legName);
				if (leg != null)
				{
					legs.Add(leg);
				}

				idx++;
			}

			weapons = new List<Weapon>();
			List<string> ownedWeapons = SaveSystem.Instance.GetItemsInInventory(CharacterInventory.SLOTS.Weapon);
			idx = 0;
			foreach (string weaponName in ownedWeapons)
			{
				Weapon weapon = ItemManager.Instance.GetWeaponByName(weaponName);
				if (weapon != null)
				{
					weapons.Add(weapon);
				}
				
				idx++;
			}

			//if on the character tab - make sure jack's visible
			SetJackVisible(filter == SceneFilter.Character);

			// Applies every equipped item to the model and refreshes the stat labels.
			UpdateCharacterAppearance();
		} else if(identifier=="headBust") {
			// An earlier bust is destroyed first so repeated loads never leave two copies.
			if(headBust!=null) {
				UnityEngine.Object.Destroy(headBust);
			}
			headBust= UnityEngine.Object.Instantiate(o as GameObject) as GameObject;
			headBust.transform.position = new Vector3(-2.3f, -1.5f, -5.0f); 
			
			// Both follow-up loads report back through this callback; the texture path uses
			// headBustTexture as it stands at this moment, so the equipped helmet must already be
			// known.
			AssetManager.Instance.LoadAsset("Character Textures/"+headBustTexture, AssetLoadedCb, "headBustTexture");
			AssetManager.Instance.LoadAsset("UI/Health Bar/healthBarPrefab", AssetLoadedCb, "healthBar");
		} else if (identifier == "headBustTexture")
		{
			// If the bust was destroyed before the texture arrived, the texture is dropped.
			if(headBust!=null) { headBust.transform.renderer.material.mainTexture = o as Texture; }
		} else if(identifier=="healthBar" && headBust!=null) {
			// As with the bust, an older bar is destroyed before a new one is made.
			if(healthBar!=null) {
				UnityEngine.Object.Destroy(healthBar);
			}	

			// Base stats plus modifiers from all equipped items: with heartAmt 4 and a modifier
			// sum of 2 the bar is set up with 6.
			float totalHealth = heartAmt + ccc.GetHealthModifiers(SaveSystem.Instance.GetEquippedItems());
			float totalArmor = armorAmt + ccc.GetArmorModifiers(SaveSystem.Instance.GetEquippedItems());

			healthBar = UnityEngine.Object.Instantiate(o) as GameObject;
			HealthBarCustomizationComponent hbcc = healthBar.GetComponent<HealthBarCustomizationComponent>();
			hbcc.Setup(totalHealth,totalArmor, headBust, true);
			hbcc.Collapse(false);
		}
	}

	/// <summary>
	/// Clears the step without touching arrows or buttons; the exit handler calls it when a
	/// tutorial ends.
	/// </summary>
	public void ResetTutorialState() {
		tutorialState = TutorialState.None;
	}

	/// <summary>
	/// Entry point for every tutorial step. While the store tutorial is hidden it returns at once,
	/// leaving tutorialState as it was. Otherwise it locks all sub buttons, reports the step being
	/// left, stores the new step and, per step, shows one arrow, sets the helper popup text and
	/// re-enables only the button that step expects.
	/// </summary>
	public void SetTutorialState(TutorialState newState) {
		if (TutorialManager.Instance.IsStoreHidden) {
			return;	
		}
		// Everything is locked first so that the single Enable in the chosen case leaves exactly
		// one active control.
		LockSubButtons(true);

		if (tutorialState != newState) {
			// The event carries the previous step name because tutorialState is overwritten only
			// afterwards; setting the same step twice sends nothing.
			SwrveComponent.Instance.SDK.NamedEvent("Tutorial", new Dictionary<string, string> { { "Step", tutorialState.ToString() }}) ;
		}
		
		tutorialState = newState;
		switch(newState) {
		// Spell and Helms open their sequences, so only they call Show on the helper popup; later
		// steps only change its text.
		case TutorialState.Spell:
			ShowTutorialArrow("SpellArrow");
			StoreTutorialPopupManager.Instance.Show();
			StoreTutorialPopupManager.Instance.SetText("TUTORIALB_16");
			UIButton spellButton = UIManager.Instance.GetUIButton("CCSpellButton");
			if(spellButton != null) spellButton.Enable(true);
			break;
		case TutorialState.Buy:
			ShowTutorialArrow("BuyArrow");
			StoreTutorialPopupManager.Instance.SetText("TUTORIALB_17");
			UIButton buyButton = UIManager.Instance.GetUIButton("BuyBtn0");
			if(buyButton != null) buyButton.Enable(true);
			break;
		case TutorialState.Inventory:
			ShowTutorialArrow("InventoryArrow");
			StoreTutorialPopupManager.Instance.SetText("TUTORIALB_18");
			UIButton ownedButton = UIManager.Instance.GetUIButton("CCOwnedFilterButton");
			if(ownedButton != null) ownedButton.Enable(true);
			break;
		case TutorialState.Equip:
			ShowTutorialArrow("EquipArrow");
			StoreTutorialPopupManager.Instance.SetText("TUTORIALB_19");
			UIButton equipButton = UIManager.Instance.GetUIButton("EquipBtn0");
			if(equipButton != null) equipButton.Enable(true);
			break;
		// BuyConfirm shows only its arrow; the confirmation popup that opens at the same time is
		// driven from BuyButtonClickedPreConfirm.
		case TutorialState.BuyConfirm:
			ShowTutorialArrow("BuyConfirmArrow");
			break;
		// No name in ShowTutorialArrow's list equals "None", so every arrow is hidden; the buttons
		// stay locked from the call above.
		case TutorialState.None:
			ShowTutorialArrow("None");
			break;
		case TutorialState.Exit:
			ShowTutorialArrow("ExitArrow");
			StoreTutorialPopupManager.Instance.SetText("TUTORIALB_21");
			UIButton exitButton = UIManager.Instance.GetUIButton("CCExitButton");
			if(exitButton != null) exitButton.Enable(true);
			break;
		case TutorialState.Helms:
			ShowTutorialArrow("HelmArrow");
			StoreTutorialPopupManager.Instance.Show();
			StoreTutorialPopupManager.Instance.SetText("TUTORIAL_EQUIP_10");
			UIButton helmButton = UIManager.Instance.GetUIButton("CCHelmetButton");
			if(helmButton != null) helmButton.Enable(true);
			break;
		// HelmEquip, ArmourEquip and GreaveEquip all target the second card, EquipBtn1, because
		// the preceding step's list had catalogue entries 1 and 2 swapped.
		case TutorialState.HelmEquip:
			ShowTutorialArrow("Equip1Arrow");
			StoreTutorialPopupManager.Instance.SetText("TUTORIAL_EQUIP_11");
			UIButton equipButton2 = UIManager.Instance.GetUIButton("EquipBtn1");
			if(equipButton2 != null) equipButton2.Enable(true);
			break;
		case TutorialState.Armour:
			ShowTutorialArrow("ArmourArrow");
			StoreTutorialPopupManager.Instance.SetText("TUTORIAL_EQUIP_12");
			UIButton armourButton = UIManager.Instance.GetUIButton("CCChestButton");
			if(armourButton != null) armourButton.Enable(true);
			break;
		case TutorialState.ArmourEquip:
			ShowTutorialArrow("Equip1Arrow");
			StoreTutorialPopupManager.Instance.SetText("TUTORIAL_EQUIP_13");
			UIButton equipButton3 = UIManager.Instance.GetUIButton("EquipBtn1");
			if(equipButton3 != null) equipButton3.Enable(true);
			break;
		case TutorialState.Greaves:
			ShowTutorialArrow("GreavesArrow");
			StoreTutorialPopupManager.Instance.SetText("TUTORIAL_EQUIP_14");
			UIButton greaveButton = UIManager.Instance.GetUIButton("CCLegButton");
			if(greaveButton != null) greaveButton.Enable(true);
			break;
		case TutorialState.GreaveEquip:
			ShowTutorialArrow("Equip1Arrow");
			StoreTutorialPopupManager.Instance.SetText("TUTORIAL_EQUIP_15");
			UIButton equipButton4 = UIManager.Instance.GetUIButton("EquipBtn1");
			if(equipButton4 != null) equipButton4.Enable(true);
			break;
		case TutorialState.ExitArmour:
			ShowTutorialArrow("ExitArrow");
			StoreTutorialPopupManager.Instance.SetText("TUTORIAL_EQUIP_16");
			UIButton exitButton2 = UIManager.Instance.GetUIButton("CCExitButton");
			if(exitButton2 != null) exitButton2.Enable(true);
			break;
		}
	}
	
	/// <summary>
	/// Runs each time the screen is enabled. It resets per-visit state, subscribes five store
	/// events, which OnDisable removes again, and starts the product list load. It then loads the
	/// UI scenes, picks a tutorial from the map tutorial status, requests the jack asset, and swaps
	/// in the multiplayer exit button when a match load is in progress.
	/// </summary>
	void OnEnable()
	{
		exitingWithoutInventory = false;
		
		purchaseAmt = 1;
		tutorialState = TutorialState.None;
		// The two load events are one-shot: storeDataReceived and storeDataFailed each unsubscribe
		// both.
		InAppPurchaseManager.productsLoadFinishedEvent += storeDataReceived;
		InAppPurchaseManager.productsLoadFailedEvent += storeDataFailed;
		InAppPurchaseManager.productPurchaseSucceededEvent += UpdateYourCoinsWithRefresh;
		InAppPurchaseManager.productPurchaseFailedEvent += PopupStoreError;
		InAppPurchaseManager.billingIsNotSupportedEvent += PopupStoreError;
		InAppPurchaseManager.LoadStoreProducts();
		
		// setup the necessary UI scenes for navigating or customizing your character
		UIManager.Instance.LoadScene("CharacterCreateSpells");
		UIManager.Instance.LoadScene("CharacterCreateConsumables");
		UIManager.Instance.LoadScene("CharacterCreate");
		UIScrollViewScene scene = UIManager.Instance.LoadScene("CharacterCreatePanel") as UIScrollViewScene;
		// Touch scrolling covers only the right half of the screen; LockSubButtons reuses this
		// rectangle and changes only the last argument.
		scene.SetupTouch(new Rect(Screen.width / 2, 0, Screen.width / 2, Screen.height), 0, 1);
		UIManager.Instance.LoadScene("TutorialArrows");

		// Going to the store starts the store flow, going to the inventory starts the equipment
		// flow; either call locks the sub buttons.
		if(SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.GoToStore)
		{
			SetTutorialState(TutorialState.Spell);
		} else if(SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.GoToInventory)
		{
			SetTutorialState(TutorialState.Helms);
		}
		
		UpdateYourCoins();
		
		SoundManager.Instance.PlayMusic("StoryUnfolding", true);
		
		// Model loading is asynchronous; AssetLoadedCb receives it under the "jack" identifier.
		AssetManager.Instance.LoadAsset("Character/Jack/JackPrefab", AssetLoadedCb, "jack");
		// In a multiplayer match the normal exit is hidden in favour of the multiplayer exit,
		// whose popup slides on the anchor fetched here.
		if (MultiplayerIntegration.MatchLoadingStatus != MultiplayerIntegration.MatchLoadStatus.None) {
			UIButton ccexitButton = UIManager.Instance.GetUIButton ("CCExitButton");
			UIButton ccmpexitButton = UIManager.Instance.GetUIButton ("CCMPExitButton");
			ccexitButton.hidden = true;
			ccmpexitButton.hidden = false;
			popupAnchor = UIManager.Instance.GetUIAnchor ("CCMPPopupAnchor");
		}
		
		SaveSystem.Instance.Save();
		// When a tutorial step started above, the buttons stay locked except the one that step
		// enabled.
		if(tutorialState == TutorialState.None) LockSubButtons(false);
		UpdateNewLabels();
	}

	/// <summary>
	/// Updates the six "new item" counters on the category tabs. Each shows the count from
	/// ShouldShowNewLabel for the current filter and is hidden when that count is 0, in the
	/// Character view, while the map tutorial is incomplete, or while one of two trigger tutorials
	/// runs.
	/// </summary>
	private void UpdateNewLabels() {
		UILabel consumableLabel = UIManager.Instance.GetUILabel("newItem");
		// The Dismount and Disinherit trigger tutorials hide the "new" counters as well.
		bool noDraft = TutorialManager.Instance.TriggerTutorial == (uint)TutorialManager.TutorialID.Dismount || TutorialManager.Instance.TriggerTutorial == (uint)TutorialManager.TutorialID.Disinherit;
		// Any status other than Complete counts as being inside the tutorial.
		bool inTutorial = !(SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.Complete);
		bool hideLabel = inTutorial || noDraft;
		
		// The same variable is reused for all six labels; a label missing from the loaded scenes
		// is skipped.
		if(consumableLabel!=null) { 
			consumableLabel.hidden = (SaveSystem.Instance.ShouldShowNewLabel(CharacterInventory.SLOTS.Consumable, filter) == 0) || 
				filter == SceneFilter.Character || hideLabel; 
			consumableLabel.content.text = SaveSystem.Instance.ShouldShowNewLabel(CharacterInventory.SLOTS.Consumable, filter).ToString();
		}

		consumableLabel = UIManager.Instance.GetUILabel("newSpell");
		if(consumableLabel!=null) { 
			consumableLabel.hidden = (SaveSystem.Instance.ShouldShowNewLabel(CharacterInventory.SLOTS.Spell, filter) == 0) || 
				filter == SceneFilter.Character || hideLabel; 
			consumableLabel.content.text = SaveSystem.Instance.ShouldShowNewLabel(CharacterInventory.SLOTS.Spell, filter).ToString();
		}
		
		consumableLabel = UIManager.Instance.GetUILabel("newWeapon");
		if(consumableLabel!=null) { 
			consumableLabel.hidden = (SaveSystem.Instance.ShouldShowNewLabel(CharacterInventory.SLOTS.Weapon, filter) == 0) || 
				filter == SceneFilter.Character || hideLabel; 
			consumableLabel.content.text = SaveSystem.Instance.ShouldShowNewLabel(CharacterInventory.SLOTS.Weapon, filter).ToString();
		}
		
		consumableLabel = UIManager.Instance.GetUILabel("newHelmet");
		if(consumableLabel!=null) { 
			consumableLabel.hidden = (SaveSystem.Instance.ShouldShowNewLabel(CharacterInventory.SLOTS.Helmet, filter) == 0) || 
				filter == SceneFilter.Character || hideLabel; 
			consumableLabel.content.text = SaveSystem.Instance.ShouldShowNewLabel(CharacterInventory.SLOTS.Helmet, filter).ToString();
		}
		
		consumableLabel = UIManager.Instance.GetUILabel("newChest");
		if(consumableLabel!=null) { 
			consumableLabel.hidden = (SaveSystem.Instance.ShouldShowNewLabel(CharacterInventory.SLOTS.Chest, filter) == 0) || 
				filter == SceneFilter.Character || hideLabel; 
			consumableLabel.content.text = SaveSystem.Instance.ShouldShowNewLabel(CharacterInventory.SLOTS.Chest, filter).ToString();
		}
		
		consumableLabel = UIManager.Instance.GetUILabel("newLeg");
		if(consumableLabel!=null) { 
			consumableLabel.hidden = (SaveSystem.Instance.ShouldShowNewLabel(CharacterInventory.SLOTS.Leg, filter) == 0) || 
				filter == SceneFilter.Character || hideLabel; 
			consumableLabel.content.text = SaveSystem.Instance.ShouldShowNewLabel(CharacterInventory.SLOTS.Leg, filter).ToString();
		}
	}

	/// <summary>
	/// Mirrors OnEnable: removes the same five subscriptions, clears the new-item markers, clears
	/// the dynamic elements of two scenes before unloading them, and restores the overworld music.
	/// </summary>
	void OnDisable()
	{
		InAppPurchaseManager.productsLoadFinishedEvent -= storeDataReceived;
		InAppPurchaseManager.productsLoadFailedEvent -= storeDataFailed;
		InAppPurchaseManager.productPurchaseSucceededEvent -= UpdateYourCoinsWithRefresh;
		InAppPurchaseManager.productPurchaseFailedEvent -= PopupStoreError;
		InAppPurchaseManager.billingIsNotSupportedEvent -= PopupStoreError;
		
		SaveSystem.Instance.ClearNewItems();
		UIScene scn = UIManager.Instance.GetUIScene("CharacterCreatePanel");
		scn.ClearElements();
		scn = UIManager.Instance.GetUIScene("CharacterCreateSpells");
		scn.ClearElements();
		
		UIManager.Instance.UnloadScene("CharacterCreate");
		UIManager.Instance.UnloadScene("CharacterCreatePanel");
		UIManager.Instance.UnloadScene("CharacterCreateCategoriesPanel");
		UIManager.Instance.UnloadScene("CharacterCreateSpells");
		UIManager.Instance.UnloadScene("CharacterCreateConsumables");
		UIManager.Instance.UnloadScene("TutorialArrows");
		SoundManager.Instance.PlayMusic("BJ_OWTheme_lp", true);
	}

	/// <summary>
	/// Registers this screen with TutorialManager so the tutorial code can reach it.
	/// </summary>
	void Start() {
		TutorialManager.Instance.StoreScene = this;
	}

	/// <summary>
	/// Fills the Character view stat labels with totals from
	/// CharacterCustomizationComponent.GetStat over all equipped items; each value turns green
	/// while a potion of the matching type is equipped.
	/// </summary>
	private void UpdateHealth()
	{
		UILabel healthLabel = UIManager.Instance.GetUILabel("CCHealthInfo");
		if(healthLabel != null) {
			healthLabel.content.text = CharacterCustomizationComponent.GetStat(SaveSystem.Instance.GetEquippedItems(), Item.ItemStat.Health).ToString();
			healthLabel.style.normal.textColor = 
				SaveSystem.Instance.IsConsumableOfTypeEquipped(Consumable.CONSUMABLE_TYPE.HeartPotion) ? 
					TuneMenu.Instance.colorGreen : Color.white;
		}
		healthLabel = UIManager.Instance.GetUILabel("CCArmorInfo");
		if(healthLabel != null) {
			healthLabel.content.text = CharacterCustomizationComponent.GetStat(SaveSystem.Instance.GetEquippedItems(), Item.ItemStat.Armor).ToString();
			healthLabel.style.normal.textColor = 
				SaveSystem.Instance.IsConsumableOfTypeEquipped(Consumable.CONSUMABLE_TYPE.ArmorPotion) ? 
					TuneMenu.Instance.colorGreen : Color.white;
		}
		healthLabel = UIManager.Instance.GetUILabel("CCHealthDamageInfo");
		if(healthLabel != null) {
			healthLabel.content.text = CharacterCustomizationComponent.GetStat(SaveSystem.Instance.GetEquippedItems(), Item.ItemStat.Damage).ToString();
			healthLabel.style.normal.textColor= 
				SaveSystem.Instance.IsConsumableOfTypeEquipped(Consumable.CONSUMABLE_TYPE.DamagePotion) ? 
					TuneMenu.Instance.colorGreen : Color.white;
		}
		// The accessories label only gets its localized heading.
		healthLabel = UIManager.Instance.GetUILabel("CCAccessories");
		if(healthLabel != null) {
			healthLabel.content.text = StringLibrary.Instance.GetLocalizedString("ACCESSORIES");
		}
	}

	void Awake()
	{
	}

	/// <summary>
	/// Passed to UpdateAppearance; each resets the scale of its attachment to 1 once that part has
	/// loaded.
	/// </summary>
	public void WeaponLoadedCb()
	{
		ccc.SetWeaponScale(1.0f);
	}
	
	public void ShieldLoadedCb()
	{
		ccc.SetShieldScale(1.0f);
	}
	
	public void SheathLoadedCb()
	{
		ccc.SetSheathScale(1.0f);
	}

	/// <summary>
	/// Reads the saved equipment, so it reflects only items that were actually equipped, never
	/// previews.
	/// </summary>
	public void UpdateCharacterAppearance()
	{
		List<EquippedItemData> equippedItems = SaveSystem.Instance.GetEquippedItems();
		
		ccc.UpdateAppearance(equippedItems, WeaponLoadedCb, ShieldLoadedCb, SheathLoadedCb);
		
		UpdateHealth();
	}

	/// <summary>
	/// Applies one catalogue item to the model without saving; idx indexes ItemManager's full list
	/// for the slot. For body parts, each transform name in
	/// CharacterCustomizationComponent.transforms gets the texture of the first part whose trans
	/// matches, and transforms with no match keep their texture. Helmet and Chest also update
	/// heartAmt or armorAmt and the stat labels; Weapon uses parts[0] only; spells and consumables
	/// change nothing.
	/// </summary>
	public void VisuallyUpdateSlot(CharacterInventory.SLOTS slot, int idx)
	{
		switch(slot)
		{
		case CharacterInventory.SLOTS.Helmet:
			Helmet helmet = ItemManager.Instance.helmets[idx];
			heartAmt = helmet.health;
			UpdateHealth();
			
			// update the character graphic
			foreach (string transform in CharacterCustomizationComponent.transforms)
			{
				// The inner break stops at the first matching part, so a later part for the same
				// transform is ignored.
				foreach (Part p in helmet.parts)
				{
					if (p.trans == transform)
					{
						
						Debug.Log("VisuallyUpdateSlot ccc.SetTexture " + p.tex);
						ccc.SetTexture(transform, p.tex);
						break;
					}
				}
			}

			// Stored for the next head bust load; the bust on screen is not retextured here.
			headBustTexture = helmet.headBustTexture;
			break;
		case CharacterInventory.SLOTS.Chest:
			Chest chest = ItemManager.Instance.chests[idx];
			
			armorAmt = chest.armor;
			
			UpdateHealth();
			
			// update the character graphic
			foreach (string transform in CharacterCustomizationComponent.transforms)
			{
				foreach (Part p in chest.parts)
				{
					if (p.trans == transform)
					{
						ccc.SetTexture(transform, p.tex);
						break;
					}
				}
			}
			break;
		case CharacterInventory.SLOTS.Leg:
			Leg leg = ItemManager.Instance.legs[idx];
			
			// update the character graphic
			foreach (string transform in CharacterCustomizationComponent.transforms)
			{
				foreach (Part p in leg.parts)
				{
					if (p.trans == transform)
					{
						ccc.SetTexture(transform, p.tex);
						break;
					}
				}
			}
			break;
		case CharacterInventory.SLOTS.Weapon:
			Weapon weapon = ItemManager.Instance.weapons[idx];
			
			// update the character graphic
			ccc.SetWeaponTexture(weapon.parts[0].tex);
			
			// Weapon scale is reset at once, as WeaponLoadedCb does after an asynchronous load.
			ccc.SetWeaponScale(1.0f);
			break;
		}
	}

	/// <summary>
	/// Routes the back button into the exit flow only while the exit button is enabled, so a locked
	/// screen ignores it.
	/// </summary>
	public void BackButtonPressed()
	{
		UIButton exitButton = UIManager.Instance.GetUIButton("CCExitButton");
		if(exitButton != null && exitButton.IsEnabled())
			ProcessEvent("CCExitPressed", string.Empty);
	}
	
	/// <summary>
	/// Per-frame driver: pumps InAppPurchaseManager, redraws the quantity popup after a quantity
	/// change, finishes the delayed model reveal, runs a pending Refresh, blinks tutorial overlays
	/// and animates the multiplayer popup.
	/// </summary>
	void Update()
	{
		InAppPurchaseManager.Update();
		
		// Set by the increment and decrement handlers; calling PreConfirm with load false redraws
		// the popup with the new purchaseAmt for the item recorded in purchaseIdx.
		if(updateAmtPopup) {
			updateAmtPopup = false;
			BuyButtonClickedPreConfirm( purchaseIdx, false );
		}
		
		// for simulating a delay for jack to show up
		if(loadedTimer > 0)
		{
			// Clamped at zero so the equality test below fires exactly once: 0.5 s counts down
			// over several frames to 0.0 and then the scene is reported as loaded.
			loadedTimer = Mathf.Max(0.0f, loadedTimer - Time.deltaTime);
			if(loadedTimer == 0.0f)
			{
				SceneManager.Instance.SceneLoaded(null);
			}
		}
		
		if (refresh)
		{
			// The flag is cleared before rebuilding, so an event arriving during the rebuild
			// schedules one more on the next frame.
			refresh = !refresh;
			
			Refresh();
		}
		
		// tutorial flash
		if(!TutorialManager.Instance.IsStoreHidden) {
			// Runs only while the store tutorial is shown; with a flash time of 0.5 s the overlays
			// stay hidden for 0.5 s, then show per step for 0.5 s, and so on.
			tutorialFlashTimer = Mathf.Max(0.0f, tutorialFlashTimer - Time.deltaTime);
			if(tutorialFlashTimer == 0.0f) {
				tutorialFlashOn = !tutorialFlashOn;
				SetTutorialButtonVisibility(tutorialFlashOn);
				tutorialFlashTimer = TuneMenu.Instance.tutorialFlashTimer;
			}
		}
		
		switch(popupMoveState) {
		case PopupAnchorState.Idle:
			break;
		case PopupAnchorState.SlidingIn:
			popupMoveTimer += Time.deltaTime;
			// Linear progress clamped at 1: after 0.0625 s pct is 0.5, so y = 0.5 * (0 - (-1)) +
			// (-1) = -0.5, halfway in.
			float pct = Mathf.Min(1.0f, popupMoveTimer / popupMoveTime);
			float newY = pct * (popupAnchorOnScreenY - popupAnchorOffScreenY) + popupAnchorOffScreenY;
			popupAnchor.y = newY;
			UIManager.Instance.RecalculateUI();
			
			if(pct >= 1.0f) {
				popupMoveState = PopupAnchorState.Idle;
				popupMoveTimer = 0.0f;
				// Taking the callback into a local first lets it start another slide with its own
				// callback without that one being wiped.
				System.Action callback = popupCallback;
				popupCallback = null; //reset before calling or we'll have problems in the case where we do something that sets the callback in the function we're calling!
				if(callback != null) { callback(); }
			}
			break;
		case PopupAnchorState.SlidingOut:
			popupMoveTimer += Time.deltaTime;
			float dpct = Mathf.Min(1.0f, popupMoveTimer / popupMoveTime);
			// The same interpolation in reverse: y runs from 0 down to -1.
			float dnewY = dpct * (popupAnchorOffScreenY - popupAnchorOnScreenY) + popupAnchorOnScreenY;
			popupAnchor.y = dnewY;
			UIManager.Instance.RecalculateUI();
			
			if(dpct >= 1.0f) {
				popupMoveState = PopupAnchorState.Idle;
				popupMoveTimer = 0.0f;
				System.Action callback = popupCallback;
				popupCallback = null; //reset before calling or we'll have problems in the case where we do something that sets the callback in the function we're calling!
				if(callback != null) { callback(); }
			}
			break;
		}
	}
	
	/// <summary>
	/// Writes the current coin balance into the store's coin label when that label exists.
	/// </summary>
	private void UpdateYourCoins()
	{
		UILabel yourCoinsLabel = UIManager.Instance.GetUILabel("CCYourCoins");
		if(yourCoinsLabel != null)
		{
			yourCoinsLabel.content.text = SaveSystem.Instance.Money.ToString();
		}
	}

	/// <summary>
	/// Subscribed to the real-money purchase success event: updates the balance, schedules a
	/// rebuild, and locks buttons behind the success popup, whose dismissal callback unlocks them.
	/// </summary>
	private void UpdateYourCoinsWithRefresh()
	{
		UpdateYourCoins();
		refresh = true;
		LockSubButtons(true);
		CCPurchaseSuccessPopupManager.Instance.Show(NotEnoughMoneyDismissCb, true);
	}

	/// <summary>
	/// Shows the store error popup. Buttons are locked here only outside a tutorial, since during
	/// one they are already locked apart from the step's button; NotEnoughMoneyDismissCb unlocks on
	/// dismissal.
	/// </summary>
	private void PopupStoreError(string error) {
		if(tutorialState == TutorialState.None) LockSubButtons(true);
		
		CCPurchaseSuccessPopupManager.Instance.Show(NotEnoughMoneyDismissCb, false, error);
	}

	/// <summary>
	/// Called once the scene has loaded: applies the static start mode, then the start filter,
	/// which may replace Money with Spell and re-applies the mode, then builds the panel, the spell
	/// bar and the consumable column.
	/// </summary>
	public void SceneLoaded()
	{
		SetMode(startMode);
		SetFilter(startFilter);
		Refresh();
		RefreshSpellElements();
		RefreshConsumableElements();
	}
	
	/// <summary>
	/// Elements created by the last RefreshSpellElements call, kept so the next call removes
	/// exactly those.
	/// </summary>
	List<UIScene.SceneElementInformation> spellElements = new List<UIScene.SceneElementInformation>();
	/// <summary>
	/// Rebuilds the spell bar. In the Inventory and Character views it lays out, left to right,
	/// equipped spells up to the owned slot count, empty slot tiles up to that count, and buy
	/// buttons for the remaining slots up to TuneMenu.maxSpellSlots, followed by a spell point
	/// readout. In the Store view the old bar is only removed.
	/// </summary>
	protected void RefreshSpellElements() {
		UIScene scene = UIManager.Instance.GetUIScene("CharacterCreateSpells");
		foreach(UIScene.SceneElementInformation info in spellElements) {
			scene.RemoveUIElement(info);
		}
		spellElements.Clear();
		if(filter != SceneFilter.Store) {
			int mySlots = SaveSystem.Instance.spellSlots;
			List<Spell> spells = SaveSystem.Instance.characterSaveData.GetEquippedSpells();
			// The Inventory view shifts the whole bar right by 0.165.
			float offset = filter == SceneFilter.Inventory ? 0.165f : 0.0f;
			
			int count = 0;
			float y = -0.5f;
			float w = 0.108125f;
			float h = 0.121875f;
			int totalPoints = 0;
			
			foreach (Spell spell in spells)
			{
				// Spells beyond the owned slot count get no tile but are still counted, so the
				// empty-slot loop below does not run when spells already fill every slot.
				if(count < mySlots) {
					totalPoints += spell.points;
					spellElements.Add(
						UIManager.Instance.CreateTemporaryLabel("CharacterCreateSpells", "SpellSlot" + count.ToString(),
						                                        0.0f, y, 
						                                        w, h,
						                                        0.0f, 0.00f, 
						                                        "UI/Battle Buttons/Textures/" + spell.buttonAsset, 
						                                        string.Empty, 
						                                        TextAnchor.MiddleCenter, 
						                                        FontManager.FONT_NAMES.Tahoma, 
						                                        FontManager.FONT_SIZES.Normal, 
						                                        Color.black, 
						                                        UIElement.ScreenAlignment.Left, count * w + offset)
						);

				} 
				
				count++;
			}

			// Example: 3 slots, 2 equipped spells and 5 maximum give spells at x = 0 and w, one
			// empty tile at 2w, and buy buttons at 3w and 4w priced spellSlotCost[3] and
			// spellSlotCost[4].
			for(int i = count; i < mySlots; i++) {
				spellElements.Add(
					UIManager.Instance.CreateTemporaryLabel("CharacterCreateSpells", "SpellSlot" + i.ToString(),
					                                        0.0f, y, 
					                                        w, h,
					                                        0.0f, 0.00f, 
					                                        "UI/Textures/Inv_spellSlot_Empty", 
					                                        string.Empty, 
					                                        TextAnchor.MiddleCenter, 
					                                        FontManager.FONT_NAMES.Tahoma, 
					                                        FontManager.FONT_SIZES.Normal, 
					                                        Color.black, 
					                                        UIElement.ScreenAlignment.Left, i * w + offset)
					);
			}
			// Every buy button sends "BuySpellSlot" with value "0"; the price charged is read from
			// the current slot count at purchase time, not from the button's position.
			for(int i = mySlots; i < TuneMenu.Instance.maxSpellSlots; i++) {
				spellElements.Add(
					UIManager.Instance.CreateTemporaryButton("CharacterCreateSpells", "SpellSlotButton" + i.ToString(),
					                                         0.0f, y, 
					                                         w, h,
					                                         0.0f, 0.00f, 
					                                         "UI/Textures/Inv_spellSlot_Buy", 
					                                         "UI/Textures/Inv_spellSlot_Buy_D",
					                                         TuneMenu.Instance.spellSlotCost[i].ToString(),
					                                         TextAnchor.MiddleCenter,
					                                         FontManager.FONT_NAMES.Tahoma, 
					                                         FontManager.FONT_SIZES.Normal, 
					                                         "BuySpellSlot", "0", 
					                                         Color.white,
					                                         UIElement.ScreenAlignment.Left, i * w + offset)
					);
			}
			UILabel spellPts = UIManager.Instance.GetUILabel("CCSpellPointsInfo");
			if(spellPts != null) {
				spellPts.content.text = SaveSystem.Instance.Money.ToString();
			}
			// The readout row sits above the slot row, with its own smaller icon size.
			y= -0.395f;
			w = 0.09f; h = 0.09f;
			spellElements.Add(
				UIManager.Instance.CreateTemporaryLabel("CharacterCreateSpells", "spPts",
				                                        0.0f, y, 
				                                        w, h,
				                                        0.0f, 0.00f, 
				                                        "UI/Textures/store_statIcon_Potion", 
				                                        string.Empty, 
				                                        TextAnchor.MiddleCenter,
				                                        FontManager.FONT_NAMES.Tahoma, 
				                                        FontManager.FONT_SIZES.Normal, 
				                                        Color.black, 
				                                        UIElement.ScreenAlignment.Left, offset)
				);
			
			y= -0.375f;
			w = 0.3f;
			h = 0.09f;
			// The text reads used / total: with 10 total and 4 available the subtraction runs
			// before the string join and gives "6 / 10".
			spellElements.Add(
				UIManager.Instance.CreateTemporaryLabel("CharacterCreateSpells", "spPtsTxt",
				                                        0.0f, y, 
				                                        w, h,
				                                        0.0f, 0.00f, 
				                                        string.Empty, 
				                                        SaveSystem.Instance.GetTotalSpellPoints() - 
				                                        	SaveSystem.Instance.GetAvailableSpellPoints() + 
				                                        	" / " + SaveSystem.Instance.GetTotalSpellPoints(), 
				                                        TextAnchor.UpperLeft,
				                                        FontManager.FONT_NAMES.Tahoma, 
				                                        FontManager.FONT_SIZES.Large, 
				                                        Color.white, 
				                                        UIElement.ScreenAlignment.Left, offset + 0.08f)
				);
			
			// The buy buttons above are new objects, so their enabled state is set here from
			// subButtonsLocked to match any lock already in force.
			for(int i = 0; i < TuneMenu.Instance.maxSpellSlots; i++) {
				UIButton button = UIManager.Instance.GetUIButton("SpellSlotButton" + i.ToString());
				if(button != null) {
					button.Enable(!subButtonsLocked);
				}
			}
		}
	}
	List<UIScene.SceneElementInformation> consumableElements = new List<UIScene.SceneElementInformation>();
	/// <summary>
	/// Rebuilds the consumable column, which appears only in the Character view: one icon per
	/// equipped consumable name, each shifted by 0.121 times its position. A name with no catalogue
	/// entry gets no icon but still advances the position, leaving a gap.
	/// </summary>
	protected void RefreshConsumableElements() {
		UIScene scene = UIManager.Instance.GetUIScene("CharacterCreateConsumables");
		foreach(UIScene.SceneElementInformation info in consumableElements) {
			scene.RemoveUIElement(info);
		}
		consumableElements.Clear();
		// Also drops every other temporary element of that scene, not only the ones tracked in the
		// list.
		scene.RemoveTemporaryElements();
		
		if(filter == SceneFilter.Character) {
			List<string> equipped = SaveSystem.Instance.characterSaveData.GetEquippedItemNames(CharacterInventory.SLOTS.Consumable);
			int i = 0;
			
			float x = -0.067f;
			float y = 0.144f;
			float w = 0.1f;
			float h = 0.121f;
			
			foreach(string name in equipped) {
				Consumable cons = ItemManager.Instance.GetConsumableByName (name);
				if(cons != null) consumableElements.Add(
						UIManager.Instance.CreateTemporaryLabel("CharacterCreateConsumables", "ConsSlot" + i.ToString(),
						                                        x, y, 
						                                        w, w,
						                                        i * h, 0.00f, 
						                                        cons.icon, 
						                                        string.Empty, 
						                                        TextAnchor.MiddleCenter,
						                                        FontManager.FONT_NAMES.Tahoma, 
						                                        FontManager.FONT_SIZES.Normal)
						);
				i++;
			}
		}
	}

	/// <summary>
	/// Rebuilds the scrolling item panel for the current mode; the Character view leaves it empty.
	/// After building, Helmet, Chest, Leg and Spell modes advance the tutorial when its current
	/// step is one that this rebuild completes, because each tutorial action ends by scheduling a
	/// refresh.
	/// </summary>
	protected void Refresh()
	{
		Debug.Log("Refresh " + filter.ToString());
		UIScene scene = UIManager.Instance.GetUIScene("CharacterCreatePanel");
		scene.ClearElements();
		if(filter == SceneFilter.Character) return;

		switch (mode)
		{
		case StoreMode.Helmet:
			CreateHelmets();
			RefreshSpellElements();
			
			if(!TutorialManager.Instance.IsStoreHidden)
	        {
				// Helms becomes HelmEquip when the helmet tab opens; HelmEquip becomes Armour on
				// the refresh that follows pressing Equip.
				if (tutorialState == TutorialState.Helms)
				{
					SetTutorialState(TutorialState.HelmEquip);
				} else if(tutorialState == TutorialState.HelmEquip)
				{
					SetTutorialState(TutorialState.Armour);
				}
			}
			break;
		case StoreMode.Chest:
			CreateChests();
			RefreshSpellElements();
			
			if(!TutorialManager.Instance.IsStoreHidden)
	        {
				// Armour and Greaves follow the same two-stage pattern, ending at ExitArmour.
				if(tutorialState == TutorialState.Armour)
				{
					SetTutorialState(TutorialState.ArmourEquip);
				} else if(tutorialState == TutorialState.ArmourEquip)
				{
					SetTutorialState(TutorialState.Greaves);
				}
			}
			break;
		case StoreMode.Leg:
			CreateLegs();
			RefreshSpellElements();
			
			if(!TutorialManager.Instance.IsStoreHidden)
	        {
				if(tutorialState == TutorialState.Greaves)
				{
					SetTutorialState(TutorialState.GreaveEquip);
				} else if(tutorialState == TutorialState.GreaveEquip)
				{
					SetTutorialState(TutorialState.ExitArmour);
				}
			}
			break;
		case StoreMode.Weapon:
			CreateWeapons();
			RefreshSpellElements();
			break;
		case StoreMode.Spell:
			CreateSpells();
			RefreshSpellElements();
			if(!TutorialManager.Instance.IsStoreHidden)
	        {
				// Store flow trace: opening the spell tab moves Spell to Buy; PreConfirm moves Buy
				// to BuyConfirm; the refresh after a purchase moves BuyConfirm to Inventory;
				// switching to Inventory moves it to Equip; the refresh after equipping moves
				// Equip to Exit.
				if(tutorialState == TutorialState.Spell)
				{
					SetTutorialState(TutorialState.Buy);
				}
				else if(tutorialState == TutorialState.BuyConfirm)
				{
					SetTutorialState(TutorialState.Inventory);
				} 
				else if(tutorialState == TutorialState.Inventory)
				{
					SetTutorialState(TutorialState.Equip);
				}
				else if(tutorialState == TutorialState.Equip)
				{
					SetTutorialState(TutorialState.Exit);
				}
			}
			break;
		case StoreMode.Consumable:
			CreateConsumables();
			RefreshSpellElements();
			RefreshConsumableElements();
			break;
		// Coin packs come from InAppPurchaseManager and the spell bar is not rebuilt for them.
		case StoreMode.Money:
			CreateMonies();
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// Copies the helmet catalogue into a list of Item. During the Helms step, with more than two
	/// helmets, entries 1 and 2 trade places, so the second card shows catalogue helmet 2 while its
	/// button carries list index 1; EquipButtonClicked equips helmets[2] during HelmEquip to match.
	/// </summary>
	protected void CreateHelmets()
	{
		List<Item> items = new List<Item>();
		foreach (Helmet helmet in ItemManager.Instance.helmets)
		{
			items.Add(helmet);
		}
		if(!TutorialManager.Instance.IsStoreHidden && tutorialState == TutorialState.Helms && items.Count > 2)
		{
			Helmet t = items[1] as Helmet;
			Helmet r = items[2] as Helmet;
			items[1] = r;
			items[2] = t;
		}
		CreateItemUIElements(CharacterInventory.SLOTS.Helmet, items);
	}
	
	/// <summary>
	/// Same pattern as helmets for the Armour step. It also clears the panel again and re-applies
	/// the Chest mode, which re-highlights the tab and reports the tab to MetricsManager.
	/// </summary>
	protected void CreateChests()
	{
		UIScene scene = UIManager.Instance.GetUIScene("CharacterCreatePanel");
		scene.ClearElements();
		
		SetMode(StoreMode.Chest);
		
		List<Item> items = new List<Item>();
		foreach (Chest chest in ItemManager.Instance.chests)
		{
			items.Add(chest);
		}
		
		if(!TutorialManager.Instance.IsStoreHidden && tutorialState == TutorialState.Armour && items.Count > 2)
		{
			Chest t = items[1] as Chest;
			Chest r = items[2] as Chest;
			items[1] = r;
			items[2] = t;
		}
		CreateItemUIElements(CharacterInventory.SLOTS.Chest, items);
	}
	
	/// <summary>
	/// Same pattern for legs, with the swap tied to the Greaves step.
	/// </summary>
	protected void CreateLegs()
	{
		UIScene scene = UIManager.Instance.GetUIScene("CharacterCreatePanel");
		scene.ClearElements();
		
		SetMode(StoreMode.Leg);
		
		List<Item> items = new List<Item>();
		foreach (Leg leg in ItemManager.Instance.legs)
		{
			items.Add(leg);
		}
		
		if(!TutorialManager.Instance.IsStoreHidden && tutorialState == TutorialState.Greaves && items.Count > 2)
		{
			Leg t = items[1] as Leg;
			Leg r = items[2] as Leg;
			items[1] = r;
			items[2] = t;
		}
		CreateItemUIElements(CharacterInventory.SLOTS.Leg, items);
	}
	/// <summary>
	/// Weapons have no tutorial step, so the list keeps catalogue order and button indices equal
	/// catalogue indices.
	/// </summary>
	protected void CreateWeapons()
	{
		UIScene scene = UIManager.Instance.GetUIScene("CharacterCreatePanel");
		scene.ClearElements();
		
		SetMode(StoreMode.Weapon);
		
		List<Item> items = new List<Item>();
		foreach (Weapon weapon in ItemManager.Instance.weapons)
		{
			items.Add(weapon);
		}
		
		CreateItemUIElements(CharacterInventory.SLOTS.Weapon, items);
	}
	
	/// <summary>
	/// Spells come from SpellManager's list, so the indices buttons send are SpellManager.spellList
	/// indices.
	/// </summary>
	protected void CreateSpells()
	{
		UIScene scene = UIManager.Instance.GetUIScene("CharacterCreatePanel");
		scene.ClearElements();
		
		SetMode(StoreMode.Spell);
		
		List<Item> items = new List<Item>();
		foreach (Spell spell in SpellManager.Instance.spellList)
		{
			items.Add(spell);
		}
		
		CreateItemUIElements(CharacterInventory.SLOTS.Spell, items);
	}

	/// <summary>
	/// Coin packs use their own card layout.
	/// </summary>
	protected void CreateMonies()
	{
		CreateIAPItemUIElements (InAppPurchaseManager.GetItems ());
	}

	/// <summary>
	/// Scrolls the panel back to its start; called whenever the tab or view changes.
	/// </summary>
	protected void ResetPanelPosition()
	{
		UIScrollViewScene scrollViewScene = UIManager.Instance.GetUIScene("CharacterCreatePanel") as UIScrollViewScene;
		scrollViewScene.ResetScrollPosition();
	}

	protected void CreateConsumables()
	{
		UIScene scene = UIManager.Instance.GetUIScene("CharacterCreatePanel");
		scene.ClearElements();

		List<Item> items = new List<Item>();
		foreach (Consumable consumable in ItemManager.Instance.consumables)
		{
			items.Add(consumable);
		}

		CreateItemUIElements(CharacterInventory.SLOTS.Consumable, items);
	}
	
	/// <summary>
	/// Runs after the confirmation popup has hidden: unlocks, then performs the purchase, which
	/// locks again behind its result popup.
	/// </summary>
	public void ConfirmPurchasePurchase() {
		LockSubButtons(false);
		BuyButtonClickedPostConfirm();
	}
	
	/// <summary>
	/// Runs after a cancelled confirmation: outside a tutorial it unlocks everything; in the Buy
	/// step it re-enables only BuyBtn0; other steps leave the buttons as they are.
	/// </summary>
	public void ConfirmPurchaseCancel() {
		if(tutorialState == TutorialState.None)
			LockSubButtons(false);
		else if(tutorialState == TutorialState.Buy && !TutorialManager.Instance.IsStoreHidden) {
			UIButton button = UIManager.Instance.GetUIButton("BuyBtn0");
			if(button != null) button.Enable(true);
		}	
	}

	/// <summary>
	/// Runs after the not-enough-money popup closes through its buy choice: switches to the Store's
	/// coin pack tab and hides the model, with the panel rebuilt on the next frame.
	/// </summary>
	public void NotEnoughMoneyBuyCb()
	{
		LockSubButtons(false);
		SetFilter(SceneFilter.Store);
		SetMode(StoreMode.Money);
		RefreshSpellElements();
		RefreshConsumableElements();
		ResetPanelPosition();

		refresh = true;
		SetJackVisible(false);
	}

	/// <summary>
	/// Dismissal callback shared by several popups: unlocks unless a visible tutorial step owns the
	/// buttons.
	/// </summary>
	public void NotEnoughMoneyDismissCb()
	{
		if(tutorialState == TutorialState.None || TutorialManager.Instance.IsStoreHidden)
			LockSubButtons(false);
	}

	/// <summary>
	/// Exit prompt's leave choice.
	/// </summary>
	public void ExitPromptExitCb() {
		LockSubButtons(false);
		LoadMap();
	}
	
	/// <summary>
	/// Exit prompt's equip choice: moves to Inventory along the same path as the owned filter
	/// button.
	/// </summary>
	public void ExitPromptInvCb() {
		LockSubButtons(false);
		ProcessEvent("CCOwnedFilterButton", string.Empty);
	}
	
	/// <summary>
	/// Dispatches UI events by name. For card buttons _value carries a list index as text, and
	/// int.Parse throws FormatException for anything that is not an integer. Tab and view events
	/// only change state and set the refresh flag, so the panel rebuild happens in the next Update.
	/// Unknown names are ignored.
	/// </summary>
	public void ProcessEvent(string _eventName, string _value)
	{
		switch (_eventName)
		{
		case "ItemLockBoxClose":
			CCPurchaseSuccessPopupManager.Instance.Hide(NotEnoughMoneyDismissCb);
			break;
		case "CCExitPromptExitPressed":
			CCExitPromptPopupManager.Instance.Hide(ExitPromptExitCb);
			break;
		case "CCExitPromptEquipPressed":
			CCExitPromptPopupManager.Instance.Hide(ExitPromptInvCb);
			break;
		case "CCHelpExitPressed":
			CCHelpPopupManager.Instance.Hide(NotEnoughMoneyDismissCb);
			break;
		case "CCHelpPressed":
			LockSubButtons(true);
			CCHelpPopupManager.Instance.Show();
			break;
		// Quantity can change only outside a tutorial; Update redraws the popup on the next frame.
		case "ConfirmPurchaseIncrementPressed":
			if(tutorialState == TutorialState.None) {
				purchaseAmt++;
				updateAmtPopup = true;
			}
			break;
		case "ConfirmPurchaseDecrementPressed":
			if(tutorialState == TutorialState.None) {
				// Floors at 1: decrementing from 1 stays at 1.
				purchaseAmt = Mathf.Max(1, purchaseAmt-1);
				updateAmtPopup = true;
			}
			break;
		case "ConfirmPurchaseConfirmButton":
			// The purchase itself runs in ConfirmPurchasePurchase after the popup hides; during a
			// tutorial the helper popup comes back instead of the buttons unlocking here.
			ConfirmPurchasePopupManager.Instance.Hide(ConfirmPurchasePurchase);
			if(tutorialState != TutorialState.None && !TutorialManager.Instance.IsStoreHidden) {
				StoreTutorialPopupManager.Instance.Show();
			} else LockSubButtons(false);
			break;
		// Cancel does nothing during a tutorial, so the popup stays until confirmed.
		case "ConfirmPurchaseCancelButton":
			if(tutorialState == TutorialState.None) {
				ConfirmPurchasePopupManager.Instance.Hide(ConfirmPurchaseCancel);
				if(tutorialState != TutorialState.None && !TutorialManager.Instance.IsStoreHidden) {
					StoreTutorialPopupManager.Instance.Show();
				} else LockSubButtons(false);
			}
			break;
		// All three view buttons follow one sequence: set the view, schedule a rebuild, reset
		// scroll, rebuild the spell bar and consumable column at once, then show the model only
		// for Character.
		case "CCCharacterButton":
			SetFilter(SceneFilter.Character);
			refresh = true;
			ResetPanelPosition();
			RefreshSpellElements();
			RefreshConsumableElements();
			
			SetJackVisible(true);
			break;
		case "CCNotOwnedFilterButton":
			SetFilter(SceneFilter.Store);
			refresh = true;
			ResetPanelPosition();
			RefreshSpellElements();
			RefreshConsumableElements();
			
			SetJackVisible(false);
			break;
		case "CCOwnedFilterButton":
			SetFilter(SceneFilter.Inventory);
			refresh = true;
			ResetPanelPosition();
			RefreshSpellElements();
			RefreshConsumableElements();
			
			SetJackVisible(false);
			break;
		case "NotEnoughMoneyBuy":
			MetricsManager.Instance.BuyButtonClick();
			NotEnoughMoneyPopupManager.Instance.Hide(NotEnoughMoneyBuyCb);
			break;
		case "NotEnoughMoneyOK":
			NotEnoughMoneyPopupManager.Instance.Hide(NotEnoughMoneyDismissCb);
			break;
		// Equip saves, then schedules a refresh, which also advances the equip tutorial steps.
		case "CCEquipPressed":
			EquipButtonClicked(int.Parse(_value), false);
			refresh = true;
			break;
		// A spell slot goes through the same confirmation flow with spellSlot true; PreConfirm
		// replaces the index with the current slot count.
		case "BuySpellSlot":
			LockSubButtons(true);
			purchaseAmt = 1;
			BuyButtonClickedPreConfirm(int.Parse(_value), true, true);
			break;
		case "CCBuyPressed":
			LockSubButtons(true);
			purchaseAmt = 1;
			BuyButtonClickedPreConfirm(int.Parse(_value), true);
			break;
		case "CCUnequipPressed":
			UnequipButtonClicked(int.Parse(_value));
			refresh = true;
			break;
		// Preview applies the item to the model without saving it.
		case "CCPreviewPressed":
			EquipButtonClicked(int.Parse(_value), true);
			break;
		case "CCHelmetPressed":
			SetMode(StoreMode.Helmet);
			refresh = true;
			ResetPanelPosition();
			break;
		case "CCChestPressed":
			SetMode(StoreMode.Chest);
			refresh = true;
			ResetPanelPosition();
			break;
		case "CCLegPressed":
			SetMode(StoreMode.Leg);
			refresh = true;
			ResetPanelPosition();
			break;
		case "CCWeaponPressed":
			SetMode(StoreMode.Weapon);
			refresh = true;
			ResetPanelPosition();
			break;
		case "CCSpellPressed":
			SetMode(StoreMode.Spell);
			refresh = true;
			ResetPanelPosition();
			break;
		case "CCItemPressed":
			SetMode(StoreMode.Consumable);
			refresh = true;
			ResetPanelPosition();
			break;
		case "CCMoneyPressed":
			SetMode(StoreMode.Money);
			refresh = true;
			ResetPanelPosition();
			break;
		case "CCExtraPressed":
			break;
		// Exit during the last step of either tutorial hides the helper popup and loads the map
		// once it has closed, marks the map tutorial Complete, and completes the trigger tutorial
		// if one runs, saving otherwise. Outside a tutorial, a bought item not yet seen in
		// Inventory brings up the exit prompt; otherwise the store hides at once.
		case "CCExitPressed":
			if(tutorialState == TutorialState.Exit || tutorialState == TutorialState.ExitArmour) {
				StoreTutorialPopupManager.Instance.Hide(LoadMap);
				SaveSystem.Instance.mapTutorialStatus = SaveSystem.MapTutorialStatus.Complete;
				ResetTutorialState();
				if(TutorialManager.Instance.TriggerTutorial == (uint)TutorialManager.TutorialID.Dismount) {
					TutorialManager.Instance.SetTutorialComplete((uint)TutorialManager.TutorialID.Dismount);
					TutorialManager.Instance.ResetTriggerTutorial();
				} else if(TutorialManager.Instance.TriggerTutorial == (uint)TutorialManager.TutorialID.Disinherit) {
					TutorialManager.Instance.SetTutorialComplete((uint)TutorialManager.TutorialID.Disinherit);
					TutorialManager.Instance.ResetTriggerTutorial();
				} else SaveSystem.Instance.Save();
			} else if(exitingWithoutInventory) {
				LockSubButtons(true);
				CCExitPromptPopupManager.Instance.Show();
			} else SceneManager.Instance.Hide(SceneTypes.Store);
			SetJackVisible(false);
			break;
		// Touch scrolling is turned off with an empty rectangle while the multiplayer popup is up;
		// MPCCMessageBoxClosed turns it back on.
		case "CCMPExitPressed":
			UIScrollViewScene scene = UIManager.Instance.GetUIScene("CharacterCreatePanel") as UIScrollViewScene;
			scene.SetupTouch(new Rect(0,0,0,0), 0, 0);
			BringUpMultiplayerPopup();
			break;
		case "CCMPConfirmClicked":
			HandleMultiplayerConfirmation();
			break;
		case "CCMPCancelClicked":
			// Slides the popup out and closes it once the slide ends.
			GoToPopupState(PopupAnchorState.SlidingOut, new System.Action(MPCCMessageBoxClosed));
			break;
		// Leaves the multiplayer flow: clears the match status and player id, tears down the store
		// scenes and loads the multiplayer setup scene.
		case "CCMPExitClicked":
			MultiplayerIntegration.MatchLoadingStatus = MultiplayerIntegration.MatchLoadStatus.None;
			MultiplayerIntegration.MatchPlayerID = string.Empty;
			UIManager.Instance.UnloadScene("CCMultiplayerSetupPopup");
			UIScene scn = UIManager.Instance.GetUIScene("CharacterCreatePanel");
			scn.ClearElements();
			UIManager.Instance.UnloadScene("CharacterCreate");
			UIManager.Instance.UnloadScene("CharacterCreatePanel");
			UIManager.Instance.UnloadScene("CharacterCreateCategoriesPanel");
			SceneManager.Instance.LoadScene("multiPlayerSetupScene");
			break;
		case "MPCCMessageClosePressed":
			UIManager.Instance.UnloadScene("MPCCMessageScene");
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Set by the quantity events and consumed by Update.
	/// </summary>
	private bool updateAmtPopup = false;
	/// <summary>
	/// Sends the exit event, hides the store and updates the inventory attributes in
	/// MetricsManager.
	/// </summary>
	public void LoadMap(){
		SwrveComponent.Instance.SDK.NamedEvent("ExitStore", new Dictionary<string, string> { { string.Empty, string.Empty }});
		SceneManager.Instance.Hide(SceneTypes.Store);
		MetricsManager.Instance.UpdateInventoryAttributes ();
	}
	
	/// <summary>
	/// Tab and view highlight labels, gathered on the first call of SetMode or SetFilter.
	/// </summary>
	protected List<UILabel> selectedLabels;
	protected List<UILabel> selectedFilters;
	/// <summary>
	/// Static so another screen can choose the opening view before the screen loads; read only in
	/// SceneLoaded.
	/// </summary>
	public static SceneFilter startFilter;
	protected SceneFilter filter;
	protected GameObject jack;
	protected GameObject characterPaper;
	protected StoreMode mode;
	public static StoreMode startMode;
	
	protected StoreMode purchaseMode;
	protected int purchaseIdx;
	/// <summary>
	/// Set after buying an item that is not yet equipped and cleared by visiting Inventory; while
	/// set, the exit button opens the exit prompt instead of leaving.
	/// </summary>
	protected bool exitingWithoutInventory = false;
	
	/// <summary>
	/// Switches the view. The header defaults to the Character title and Store or Inventory replace
	/// it, and only the highlight label named for the view stays visible. ToggleFilterUI then shows
	/// or hides view-specific controls; Inventory has no coin pack tab, so Money is swapped for
	/// Spell there.
	/// </summary>
	protected void SetFilter(SceneFilter newFilter) {
		Debug.Log("SetFilter("+newFilter.ToString()+")");
		if(selectedFilters == null) {
			selectedFilters = new List<UILabel>();
			selectedFilters.Add(UIManager.Instance.GetUILabel("CCCharacterButtonSel"));
			selectedFilters.Add(UIManager.Instance.GetUILabel("CCNotOwnedFilterButtonSel"));
			selectedFilters.Add(UIManager.Instance.GetUILabel("CCOwnedFilterButtonSel"));
		}
		
		filter = newFilter;
		string curButtonSel ="CCCharacterButtonSel";
		UILabel header = UIManager.Instance.GetUILabel("CCHeader");
		if(header != null) header.content.text = StringLibrary.Instance.GetLocalizedString("CHARACTER");

		switch(filter) {
		case SceneFilter.Store:
			curButtonSel = "CCNotOwnedFilterButtonSel";
			if(header != null) header.content.text = StringLibrary.Instance.GetLocalizedString("STORE");
			break;
		case SceneFilter.Inventory:
			exitingWithoutInventory = false;
			curButtonSel ="CCOwnedFilterButtonSel";
			if(header != null) header.content.text = StringLibrary.Instance.GetLocalizedString("INVENTORY");
			break;
		}
		
		if(selectedFilters != null && selectedFilters.Count > 0) {
			foreach(UILabel label in selectedFilters) {
				label.hidden = label.name != curButtonSel;
			}
		}
		ToggleFilterUI();
		
		if(filter == SceneFilter.Inventory && mode == StoreMode.Money) {
			SetMode(StoreMode.Spell);
		}
	}
	
	/// <summary>
	/// Shows per-view controls: category buttons everywhere but Character, coins and the money tab
	/// only in Store, stats and help only in Character. The mode is re-applied, or None in
	/// Character, which hides all tab highlights while keeping mode for the return.
	/// </summary>
	protected void ToggleFilterUI() {
		SetMode((filter == SceneFilter.Character) ? StoreMode.None : mode);
		
		UILabel leftShadow = UIManager.Instance.GetUILabel("CCLeftShadow");
		if(leftShadow != null) {
			leftShadow.hidden = filter == SceneFilter.Character;
		}
		UILabel pointsBar = UIManager.Instance.GetUILabel("YourCoinsBackground");
		if(pointsBar != null) {
			pointsBar.hidden = !(filter == SceneFilter.Store);
		}
		UILabel coinsLabel = UIManager.Instance.GetUILabel("CCYourCoins");
		if(coinsLabel != null) {
			coinsLabel.hidden = !(filter == SceneFilter.Store);
		}
		UILabel healthLabel = UIManager.Instance.GetUILabel("CCHealthInfo");
		if(healthLabel != null) {
			healthLabel.hidden = !(filter == SceneFilter.Character);
		}
		UILabel armorLabel = UIManager.Instance.GetUILabel("CCArmorInfo");
		if(armorLabel != null) {
			armorLabel.hidden = !(filter == SceneFilter.Character);
		}
		UILabel spellLabel = UIManager.Instance.GetUILabel("CCSpellPointsInfo");
		if(spellLabel != null) {
			spellLabel.hidden = !(filter == SceneFilter.Character);
		}
		UILabel damageLabel = UIManager.Instance.GetUILabel("CCHealthDamageInfo");
		if(damageLabel != null) {
			damageLabel.hidden = !(filter == SceneFilter.Character);
		}
		UILabel healthLabelIcon = UIManager.Instance.GetUILabel("CCHealthInfoIcon");
		if(healthLabelIcon != null) {
			healthLabelIcon.hidden = !(filter == SceneFilter.Character);
		}
		UILabel armorLabelIcon = UIManager.Instance.GetUILabel("CCArmorInfoIcon");
		if(armorLabelIcon != null) {
			armorLabelIcon.hidden = !(filter == SceneFilter.Character);
		}
		UILabel spellLabelIcon = UIManager.Instance.GetUILabel("CCSpellPointsInfoIcon");
		if(spellLabelIcon != null) {
			spellLabelIcon.hidden = !(filter == SceneFilter.Character);
		}
		UILabel damageLabelIcon = UIManager.Instance.GetUILabel("CCHealthDamageInfoIcon");
		if(damageLabelIcon != null) {
			damageLabelIcon.hidden = !(filter == SceneFilter.Character);
		}
		UILabel weaponLabel = UIManager.Instance.GetUILabel("CCAccessories");
		if(weaponLabel != null) {
			weaponLabel.hidden = !(filter == SceneFilter.Character);
		}
		

		UIButton helmsButton = UIManager.Instance.GetUIButton("CCHelmetButton");
		if(helmsButton != null) {
			helmsButton.hidden = filter == SceneFilter.Character;
		}
		UIButton chestButton = UIManager.Instance.GetUIButton("CCChestButton");
		if(chestButton != null) {
			chestButton.hidden = filter == SceneFilter.Character;
		}
		UIButton legButton = UIManager.Instance.GetUIButton("CCLegButton");
		if(legButton != null) {
			legButton.hidden = filter == SceneFilter.Character;
		}
		UIButton weaponButton = UIManager.Instance.GetUIButton("CCWeaponButton");
		if(weaponButton != null) {
			weaponButton.hidden = filter == SceneFilter.Character;
		}
		UIButton spellButton = UIManager.Instance.GetUIButton("CCSpellButton");
		if(spellButton != null) {
			spellButton.hidden = filter == SceneFilter.Character;
		}
		UIButton consumableButton = UIManager.Instance.GetUIButton("CCItemButton");
		if(consumableButton != null) {
			consumableButton.hidden = filter == SceneFilter.Character;
		}
		UIButton moneyButton = UIManager.Instance.GetUIButton("CCMoneyButton");
		if(moneyButton != null) {
			moneyButton.hidden = !(filter == SceneFilter.Store);
		}
		UIButton helpButton = UIManager.Instance.GetUIButton("CCHelpButton");
		if(helpButton != null) {
			helpButton.hidden = !(filter == SceneFilter.Character);
		}
		// Counters depend on the view, so they are recomputed on every switch.
		UpdateNewLabels();
	}
	
	/// <summary>
	/// Highlights one tab: stores newMode unless it is None, then hides every highlight label
	/// except the one named for newMode; for None and SpellSlot no name matches, so all are hidden.
	/// Each call reports newMode to MetricsManager.
	/// </summary>
	protected void SetMode(StoreMode newMode) {
		Debug.Log("SetMode("+newMode.ToString()+")");
		if(selectedLabels == null) {
			selectedLabels = new List<UILabel>();
			selectedLabels.Add(UIManager.Instance.GetUILabel("CCHelmetButtonSel"));
			selectedLabels.Add(UIManager.Instance.GetUILabel("CCChestButtonSel"));
			selectedLabels.Add(UIManager.Instance.GetUILabel("CCLegButtonSel"));
			selectedLabels.Add(UIManager.Instance.GetUILabel("CCWeaponButtonSel"));
			selectedLabels.Add(UIManager.Instance.GetUILabel("CCSpellButtonSel"));
			selectedLabels.Add(UIManager.Instance.GetUILabel("CCItemButtonSel"));
			selectedLabels.Add(UIManager.Instance.GetUILabel("CCMoneyButtonSel"));
		}

		if(newMode != StoreMode.None) {
			mode = newMode;
		}
		string curButtonSel ="None";

		switch(newMode) {
		case StoreMode.Helmet:
			curButtonSel = "CCHelmetButtonSel";
			break;
		case StoreMode.Chest:
			curButtonSel = "CCChestButtonSel";
			break;
		case StoreMode.Leg:
			curButtonSel = "CCLegButtonSel";
			break;
		case StoreMode.Weapon:
			curButtonSel = "CCWeaponButtonSel";
			break;
		case StoreMode.Spell:
			curButtonSel = "CCSpellButtonSel";
			break;
		case StoreMode.Consumable:
			curButtonSel = "CCItemButtonSel";
			break;
		case StoreMode.Money:
			curButtonSel = "CCMoneyButtonSel";
			break;
		}
		
		if(selectedLabels != null && selectedLabels.Count > 0) {
			foreach(UILabel label in selectedLabels) {
				label.hidden = label.name != curButtonSel;
			}
		}

		MetricsManager.Instance.StoreTabChanged (newMode);
	}

	/// <summary>
	/// Equips or previews the item at idx on the current tab. For gear idx indexes ItemManager's
	/// list for the slot and only a non-preview call saves; spells and consumables save regardless
	/// of preview. The model is resynced from saved data only when not previewing.
	/// </summary>
	public void EquipButtonClicked(int idx, bool preview)
	{
		switch (mode)
		{
		case StoreMode.Helmet:
			if (!preview)
			{
				// During an equip tutorial step the third catalogue entry is equipped whatever idx
				// says, matching the swapped card order of that step.
				if (!TutorialManager.Instance.IsStoreHidden && tutorialState == TutorialState.HelmEquip)
					SaveSystem.Instance.UpdateEquippedItem(CharacterInventory.SLOTS.Helmet, ItemManager.Instance.helmets[2].name);
				else
					SaveSystem.Instance.UpdateEquippedItem(CharacterInventory.SLOTS.Helmet, ItemManager.Instance.helmets[idx].name);
				// Gear can carry spellPoints and spellSlots stats, so the equipped spell set is
				// capped after each gear change.
				SaveSystem.Instance.CapEquippedSpells();
			}
			VisuallyUpdateSlot(CharacterInventory.SLOTS.Helmet, idx);
			break;
		case StoreMode.Chest:
			if (!preview)
			{
				if (!TutorialManager.Instance.IsStoreHidden && tutorialState == TutorialState.ArmourEquip)
					SaveSystem.Instance.UpdateEquippedItem(CharacterInventory.SLOTS.Chest, ItemManager.Instance.chests[2].name);
				else
					SaveSystem.Instance.UpdateEquippedItem(CharacterInventory.SLOTS.Chest, ItemManager.Instance.chests[idx].name);
				SaveSystem.Instance.CapEquippedSpells();
			}
			VisuallyUpdateSlot(CharacterInventory.SLOTS.Chest, idx);
			break;
		case StoreMode.Leg:
			if (!preview)
			{
				if (!TutorialManager.Instance.IsStoreHidden && tutorialState == TutorialState.GreaveEquip)
					SaveSystem.Instance.UpdateEquippedItem(CharacterInventory.SLOTS.Leg, ItemManager.Instance.legs[2].name);
				else
					SaveSystem.Instance.UpdateEquippedItem(CharacterInventory.SLOTS.Leg, ItemManager.Instance.legs[idx].name);
				SaveSystem.Instance.CapEquippedSpells();
			}
			VisuallyUpdateSlot(CharacterInventory.SLOTS.Leg, idx);
			break;
		case StoreMode.Weapon:
			if (!preview)
			{
				SaveSystem.Instance.UpdateEquippedItem(CharacterInventory.SLOTS.Weapon, ItemManager.Instance.weapons[idx].name);
				SaveSystem.Instance.CapEquippedSpells();
			}
			VisuallyUpdateSlot(CharacterInventory.SLOTS.Weapon, idx);
			break;
		case StoreMode.Spell:
			SwrveComponent.Instance.SDK.NamedEvent("SpellEquipped", new Dictionary<string, string> { { "SpellName", SpellManager.Instance.spellList[idx].name } });
			SaveSystem.Instance.EquipSpell(SpellManager.Instance.spellList[idx]);
			VisuallyUpdateSlot(CharacterInventory.SLOTS.Spell, idx);
			break;
		case StoreMode.Consumable:
			SwrveComponent.Instance.SDK.NamedEvent("ConsumableUsed", new Dictionary<string, string> { { "ConsumableName", ItemManager.Instance.consumables[idx].name } });
			// One consumable per type is equipped: an equipped one of the same type goes back into
			// inventory first, then one copy of the chosen item moves from inventory to equipped.
			Consumable equippedConsumable = SaveSystem.Instance.GetEquippedConsumable(ItemManager.Instance.consumables[idx].type);
			if (equippedConsumable != null)
			{
				SaveSystem.Instance.UnequipConsumable(equippedConsumable.name);
				SaveSystem.Instance.AddItemToInventory(CharacterInventory.SLOTS.Consumable, equippedConsumable.name);
			}
			SaveSystem.Instance.EquipConsumable(ItemManager.Instance.consumables[idx].name);
			SaveSystem.Instance.RemoveItemFromInventory(CharacterInventory.SLOTS.Consumable, ItemManager.Instance.consumables[idx].name);
			VisuallyUpdateSlot(CharacterInventory.SLOTS.Consumable, idx);
			UpdateHealth();
			break;
		}
		UpdateNewLabels();
		if (!preview)
			UpdateCharacterAppearance();
	}

	/// <summary>
	/// First purchase step: fills the confirmation popup and records purchaseMode and purchaseIdx
	/// for BuyButtonClickedPostConfirm. load is true for a new press and false when Update redraws
	/// after a quantity change. Spells and consumables are stackable; gear is not. Coin packs show
	/// the store's price string and return early.
	/// </summary>
	public void BuyButtonClickedPreConfirm(int idx, bool load, bool spellSlot = false)
	{
		// The Buy step advances to BuyConfirm as soon as the popup opens.
		if (tutorialState == TutorialState.Buy && !TutorialManager.Instance.IsStoreHidden)
			SetTutorialState(TutorialState.BuyConfirm);

		string itemName = string.Empty;
		int cost = 0;
		string icon = string.Empty;
		bool stackable = false;
		bool realMoney = false;
		bool isSpell = false;

		switch (mode)
		{
		case StoreMode.Helmet:
			itemName = StringLibrary.Instance.GetLocalizedString(ItemManager.Instance.helmets[idx].name);
			cost = ItemManager.Instance.helmets[idx].Cost * purchaseAmt;
			icon = ItemManager.Instance.helmets[idx].icon;
			break;
		case StoreMode.Chest:
			itemName = StringLibrary.Instance.GetLocalizedString(ItemManager.Instance.chests[idx].name);
			cost = ItemManager.Instance.chests[idx].Cost * purchaseAmt;
			icon = ItemManager.Instance.chests[idx].icon;
			break;
		case StoreMode.Leg:
			itemName = StringLibrary.Instance.GetLocalizedString(ItemManager.Instance.legs[idx].name);
			cost = ItemManager.Instance.legs[idx].Cost * purchaseAmt;
			icon = ItemManager.Instance.legs[idx].icon;
			break;
		case StoreMode.Weapon:
			itemName = StringLibrary.Instance.GetLocalizedString(ItemManager.Instance.weapons[idx].name);
			cost = ItemManager.Instance.weapons[idx].Cost * purchaseAmt;
			icon = ItemManager.Instance.weapons[idx].icon;
			break;
		case StoreMode.Spell:
			itemName = StringLibrary.Instance.GetLocalizedString(SpellManager.Instance.spellList[idx].name);
			cost = SpellManager.Instance.spellList[idx].Cost * purchaseAmt;
			icon = SpellManager.Instance.spellList[idx].icon;
			stackable = true;
			isSpell = true;
			break;
		case StoreMode.Consumable:
			itemName = StringLibrary.Instance.GetLocalizedString(ItemManager.Instance.consumables[idx].name);
			cost = ItemManager.Instance.consumables[idx].Cost * purchaseAmt;
			icon = ItemManager.Instance.consumables[idx].icon;
			stackable = true;
			break;
		case StoreMode.Money:
			if (!spellSlot)
			{
				List<IAPItem> iapItems = InAppPurchaseManager.GetItems();
				// The title is cut at the first '(': "Gold Pile (Game)" becomes "Gold Pile " with
				// its trailing space; a title with no '(' is used whole.
				int parenIdx = iapItems[idx].title.IndexOf('(');
				if (parenIdx != -1)
					itemName = iapItems[idx].title.Substring(0, parenIdx);
				else
					itemName = iapItems[idx].title;
				realMoney = true;
				string price = iapItems[idx].price;
				// Pack icons are numbered from 1, so index 0 uses CoinPack_1.
				icon = "UI/Textures/CoinPack_" + (idx + 1).ToString();
				purchaseMode = mode;
				purchaseIdx = idx;
				ConfirmPurchasePopupManager.Instance.Show(load, itemName, price, icon, stackable, realMoney, isSpell, purchaseAmt, false, false);
				return;
			}
			break;
		}

		purchaseMode = mode;
		purchaseIdx = idx;
		// A spell slot overrides everything read from the tab: the price is spellSlotCost at the
		// current slot count, for example spellSlotCost[3] with 3 slots owned, and purchaseIdx
		// becomes that count.
		if (spellSlot)
		{
			itemName = "magic slot";
			cost = TuneMenu.Instance.spellSlotCost[SaveSystem.Instance.spellSlots];
			stackable = false;
			isSpell = false;
			icon = "UI/Textures/Inv_spellSlot_Empty";
			purchaseMode = StoreMode.SpellSlot;
			purchaseIdx = SaveSystem.Instance.spellSlots;
		}
		// The ninth argument marks an active BuyConfirm step. Any running tutorial hides its
		// helper popup while the confirmation is up; the confirm handler shows it again.
		ConfirmPurchasePopupManager.Instance.Show(load, itemName, cost.ToString(), icon, stackable, realMoney, isSpell, purchaseAmt, tutorialState == TutorialState.BuyConfirm, spellSlot);
		if (tutorialState != TutorialState.None)
			StoreTutorialPopupManager.Instance.Hide(null);
	}

	/// <summary>
	/// Second purchase step, run after the confirmation popup hides. It reads purchaseMode and
	/// purchaseIdx, charges coins through attemptPurchase (unit price times purchaseAmt) and adds
	/// the items. Coin packs are handed to InAppPurchaseManager, and their outcome arrives later
	/// through the store events, so no result popup is shown here for them.
	/// </summary>
	public void BuyButtonClickedPostConfirm()
	{
		int index = purchaseIdx;
		bool purchased = false;
		bool realMoneyPurchase = false;

		switch (purchaseMode)
		{
		case StoreMode.Helmet:
			purchased = attemptPurchase(ItemManager.Instance.helmets[index].Cost);
			if (purchased)
			{
				// Gear is never equipped on purchase, so buying any piece arms the exit prompt.
				exitingWithoutInventory = true;
				SwrveComponent.Instance.SDK.Purchase(ItemManager.Instance.helmets[index].name, "coins", ItemManager.Instance.helmets[index].Cost, 1);
				SaveSystem.Instance.AddItemToInventory(CharacterInventory.SLOTS.Helmet, ItemManager.Instance.helmets[index].name);
				// Buying armour resets BattlesSinceLastArmour; buying a weapon does not.
				SaveSystem.Instance.BattlesSinceLastArmour = 0;
			}
			break;
		case StoreMode.Chest:
			purchased = attemptPurchase(ItemManager.Instance.chests[index].Cost);
			if (purchased)
			{
				exitingWithoutInventory = true;
				SwrveComponent.Instance.SDK.Purchase(ItemManager.Instance.chests[index].name, "coins", ItemManager.Instance.chests[index].Cost, 1);
				SaveSystem.Instance.AddItemToInventory(CharacterInventory.SLOTS.Chest, ItemManager.Instance.chests[index].name);
				SaveSystem.Instance.BattlesSinceLastArmour = 0;
			}
			break;
		case StoreMode.Leg:
			purchased = attemptPurchase(ItemManager.Instance.legs[index].Cost);
			if (purchased)
			{
				exitingWithoutInventory = true;
				SwrveComponent.Instance.SDK.Purchase(ItemManager.Instance.legs[index].name, "coins", ItemManager.Instance.legs[index].Cost, 1);
				SaveSystem.Instance.AddItemToInventory(CharacterInventory.SLOTS.Leg, ItemManager.Instance.legs[index].name);
				SaveSystem.Instance.BattlesSinceLastArmour = 0;
			}
			break;
		case StoreMode.Weapon:
			purchased = attemptPurchase(ItemManager.Instance.weapons[index].Cost);
			if (purchased)
			{
				exitingWithoutInventory = true;
				SwrveComponent.Instance.SDK.Purchase(ItemManager.Instance.weapons[index].name, "coins", ItemManager.Instance.weapons[index].Cost, 1);
				SaveSystem.Instance.AddItemToInventory(CharacterInventory.SLOTS.Weapon, ItemManager.Instance.weapons[index].name);
			}
			break;
		case StoreMode.Spell:
			purchased = attemptPurchase(SpellManager.Instance.spellList[index].Cost);
			if (purchased)
			{
				List<string> equippedSpellNames = SaveSystem.Instance.characterSaveData.GetEquippedSpellNames();
				// Buying a spell that is already equipped does not arm the exit prompt.
				bool spellEquipped = equippedSpellNames.Contains(SpellManager.Instance.spellList[index].name);
				if (!spellEquipped)
					exitingWithoutInventory = true;
				SwrveComponent.Instance.SDK.Purchase(SpellManager.Instance.spellList[index].name, "coins", SpellManager.Instance.spellList[index].Cost, purchaseAmt);
				// One inventory entry per copy: purchaseAmt 3 adds the name three times.
				for (int i = 0; i < purchaseAmt; i++)
				{
					SaveSystem.Instance.AddItemToInventory(CharacterInventory.SLOTS.Spell, SpellManager.Instance.spellList[index].name);
				}
			}
			break;
		case StoreMode.Consumable:
			purchased = attemptPurchase(ItemManager.Instance.consumables[index].Cost);
			if (purchased)
			{
				bool typeEquipped = SaveSystem.Instance.IsConsumableOfTypeEquipped(ItemManager.Instance.consumables[index].type);
				if (!typeEquipped)
					exitingWithoutInventory = true;
				SwrveComponent.Instance.SDK.Purchase(ItemManager.Instance.consumables[index].name, "coins", ItemManager.Instance.consumables[index].Cost, purchaseAmt);
				for (int i = 0; i < purchaseAmt; i++)
				{
					SaveSystem.Instance.AddItemToInventory(CharacterInventory.SLOTS.Consumable, ItemManager.Instance.consumables[index].name);
				}
			}
			break;
		case StoreMode.Money:
			// Counted as purchased so the sound plays, although the payment completes later.
			purchased = true;
			realMoneyPurchase = true;
			List<IAPItem> iapItems = InAppPurchaseManager.GetItems();
			InAppPurchaseManager.PurchaseItem(iapItems[index]);
			break;
		case StoreMode.SpellSlot:
			// Priced at the current count, as in PreConfirm; the count rises only after a
			// successful charge and is saved at once.
			purchased = attemptPurchase(TuneMenu.Instance.spellSlotCost[SaveSystem.Instance.spellSlots]);
			if (purchased)
			{
				SaveSystem.Instance.spellSlots++;
				SaveSystem.Instance.Save();
				RefreshSpellElements();
			}
			break;
		}

		// For coin purchases, success shows the result popup and schedules a rebuild, and failure
		// shows the not-enough-money popup; either way the buttons stay locked until the popup
		// closes.
		if (!realMoneyPurchase)
		{
			if (purchased)
			{
				UpdateYourCoins();
				refresh = true;
				LockSubButtons(true);
				CCPurchaseSuccessPopupManager.Instance.Show(NotEnoughMoneyDismissCb, true);
			}
			else
			{
				LockSubButtons(true);
				NotEnoughMoneyPopupManager.Instance.Show();
			}
		}
		if (purchased)
			SoundManager.Instance.PlaySound("BuyEquipment", false, null, false);
		UpdateNewLabels();
	}

	/// <summary>
	/// Charges cost times purchaseAmt when the balance covers it. Example: cost 50, purchaseAmt 3,
	/// balance 200 deducts 150, leaves 50 and returns true; with balance 100 nothing changes and
	/// false returns. Callers pass the unit price.
	/// </summary>
	public bool attemptPurchase(int cost)
	{
		if (SaveSystem.Instance.Money >= cost * purchaseAmt)
		{
			SaveSystem.Instance.Money -= cost * purchaseAmt;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only spells and consumables can be unequipped; on other tabs nothing happens. An unequipped
	/// consumable returns to inventory as one copy.
	/// </summary>
	public void UnequipButtonClicked(int idx)
	{
		switch (mode)
		{
		case StoreMode.Spell:
			SaveSystem.Instance.UnequipSpell(SpellManager.Instance.spellList[idx]);
			SwrveComponent.Instance.SDK.NamedEvent("SpellUnequipped", new Dictionary<string, string> { { "SpellName", SpellManager.Instance.spellList[idx].name } });
			break;
		case StoreMode.Consumable:
			Consumable equippedConsumable = SaveSystem.Instance.GetEquippedConsumable(ItemManager.Instance.consumables[idx].type);
			if (equippedConsumable != null)
			{
				SaveSystem.Instance.UnequipConsumable(equippedConsumable.name);
				SaveSystem.Instance.AddItemToInventory(CharacterInventory.SLOTS.Consumable, equippedConsumable.name);
			}
			break;
		}
	}

	/// <summary>
	/// Lays out one coin pack card per store item at 0.4525 spacing, each buy button sending its
	/// list index. Icons run CoinPack_1 to CoinPack_4, and every pack after the fourth reuses
	/// CoinPack_4. Every card but the first gets the ad-removal badge while ads are on, and the
	/// last card the best-value badge.
	/// </summary>
	protected void CreateIAPItemUIElements(List<IAPItem> items)
	{
		int idx = 0;
		float spacing = 0.4525f;
		int packNumber = 1;
		foreach (IAPItem item in items)
		{
			CreateItemBackground(idx, spacing, false, false);
			int parenIdx = item.title.IndexOf('(');
			if (parenIdx != -1)
				CreateItemNameLabel(idx, spacing, item.title.Substring(0, parenIdx));
			else
				CreateItemNameLabel(idx, spacing, item.title);
			CreateItemDescLabel(idx, spacing, item.description);
			CreateItemIcon(idx, spacing, "UI/Textures/CoinPack_" + packNumber);
			CreateItemDollarLabel(idx, spacing);
			CreateItemCostLabel(idx, spacing, item.price);
			CreateBuyButton(idx, spacing, idx);
			if (idx != 0)
				CreateAdRemovalIcon(idx, spacing);
			if (idx == items.Count - 1)
				CreateBestValueIcon(idx, spacing);
			idx++;
			if (packNumber < 4)
				packNumber++;
		}
		// An invisible element after the last card extends the scroll area.
		CreateHiddenBackground(idx, spacing);
	}

	/// <summary>
	/// Builds one card per item that passes the view rules. shownIdx places cards left to right;
	/// itemIdx is the item's position in the given list and is what buttons send back. Example:
	/// with items A (Invisible, not owned), B and C in Store, B becomes card 0 carrying index 1 and
	/// C card 1 carrying index 2.
	/// </summary>
	protected void CreateItemUIElements<T>(CharacterInventory.SLOTS slot, List<T> items) where T : Item
	{
		if (filter == SceneFilter.Character) return;

		int shownIdx = 0;
		int itemIdx = 0;
		float spacing = 0.4575f;
		List<string> ownedNames = SaveSystem.Instance.GetItemsInInventory(slot);
		List<string> equippedNames = SaveSystem.Instance.GetEquippedItemNames(slot);
		List<string> equippedSpellNames = SaveSystem.Instance.characterSaveData.GetEquippedSpellNames();

		foreach (T entry in items)
		{
			Item item = entry;
			bool isNew = false;
			Item.StoreStatus status = item.GetStoreStatus();
			bool owned = ownedNames.Contains(item.name);
			// An Invisible item appears only when owned.
			if (status != Item.StoreStatus.Invisible || owned)
			{
				bool equipped = equippedNames.Contains(item.name);
				bool canEquip = true;

				// Inventory: spells count as equipped by equipped spell name, consumables count as
				// owned only with at least one copy left; items neither owned nor equipped are
				// skipped.
				if (filter == SceneFilter.Inventory)
				{
					if (slot == CharacterInventory.SLOTS.Spell)
					{
						equipped = equippedSpellNames.Contains(item.name);
					}
					else if (slot == CharacterInventory.SLOTS.Consumable)
					{
						int count = SaveSystem.Instance.characterSaveData.inventory.GetItemCount(slot, item.name);
						owned = count > 0;
					}
					if (!owned && !equipped)
					{
						itemIdx++;
						continue;
					}
				}
				else if (filter == SceneFilter.Store)
				{
					// Store: free items never appear, and owned or equipped gear is skipped;
					// spells and consumables stay since they can be bought repeatedly.
					if (item.Cost == 0)
					{
						itemIdx++;
						continue;
					}
					switch (slot)
					{
					case CharacterInventory.SLOTS.Helmet:
					case CharacterInventory.SLOTS.Chest:
					case CharacterInventory.SLOTS.Leg:
					case CharacterInventory.SLOTS.Weapon:
						if (owned || equipped)
						{
							itemIdx++;
							continue;
						}
						break;
					}
				}

				CreateItemBackground(shownIdx, spacing, filter == SceneFilter.Inventory && equipped, filter == SceneFilter.Inventory);

				// Only Store cards show a price.
				if (filter == SceneFilter.Store)
				{
					CreateItemCoinLabel(shownIdx, spacing);
					CreateItemCostLabel(shownIdx, spacing, item.Cost.ToString());
				}

				// Locked Store cards show name and icon only, without stats or description.
				bool showDetails = filter != SceneFilter.Store || status != Item.StoreStatus.Locked;
				switch (slot)
				{
				case CharacterInventory.SLOTS.Helmet:
					isNew = SaveSystem.Instance.newHelmets.Contains(item.name);
					CreateItemNameLabel(shownIdx, spacing, StringLibrary.Instance.GetLocalizedString(item.name));
					CreateItemIcon(shownIdx, spacing, item.icon);
					if (showDetails)
						CreateStatLabels(shownIdx, spacing, item, SaveSystem.Instance.GetEquippedItem(slot));
					break;
				case CharacterInventory.SLOTS.Chest:
					isNew = SaveSystem.Instance.newChests.Contains(item.name);
					CreateItemNameLabel(shownIdx, spacing, StringLibrary.Instance.GetLocalizedString(item.name));
					CreateItemIcon(shownIdx, spacing, item.icon);
					if (showDetails)
						CreateStatLabels(shownIdx, spacing, item, SaveSystem.Instance.GetEquippedItem(slot));
					break;
				case CharacterInventory.SLOTS.Leg:
					isNew = SaveSystem.Instance.newLegs.Contains(item.name);
					CreateItemNameLabel(shownIdx, spacing, StringLibrary.Instance.GetLocalizedString(item.name));
					CreateItemIcon(shownIdx, spacing, item.icon);
					if (showDetails)
						CreateStatLabels(shownIdx, spacing, item, SaveSystem.Instance.GetEquippedItem(slot));
					break;
				case CharacterInventory.SLOTS.Weapon:
					isNew = SaveSystem.Instance.newWeapons.Contains(item.name);
					CreateItemNameLabel(shownIdx, spacing, StringLibrary.Instance.GetLocalizedString(item.name));
					CreateItemIcon(shownIdx, spacing, item.icon);
					if (showDetails)
						CreateStatLabels(shownIdx, spacing, item, SaveSystem.Instance.GetEquippedItem(slot));
					break;
				case CharacterInventory.SLOTS.Spell:
					isNew = SaveSystem.Instance.newSpells.Contains(item.name);
					Spell spell = item as Spell;
					CreateSpellItemIcon(shownIdx, spacing, spell.icon);
					// A spell can be equipped only with enough free spell points for it.
					canEquip = SaveSystem.Instance.characterSaveData.HasEnoughSpellPoints(spell.points);
					equipped = equippedSpellNames.Contains(item.name);
					if (showDetails)
					{
						CreateSpellPointCostLabel(shownIdx, spacing, spell.points);
						CreateOwnedLabel(shownIdx, spacing, SaveSystem.Instance.characterSaveData.inventory.GetItemCount(slot, item.name));
						CreateItemDescLabel(shownIdx, spacing, StringLibrary.Instance.GetLocalizedString(item.desc));
					}
					break;
				case CharacterInventory.SLOTS.Consumable:
					isNew = SaveSystem.Instance.newConsumables.Contains(item.name);
					CreateItemNameLabel(shownIdx, spacing, StringLibrary.Instance.GetLocalizedString(item.name));
					CreateItemIcon(shownIdx, spacing, item.icon);
					Consumable consumable = item as Consumable;
					if (showDetails)
					{
						CreateOwnedLabel(shownIdx, spacing, SaveSystem.Instance.characterSaveData.inventory.GetItemCount(slot, item.name));
						CreateItemDescLabel(shownIdx, spacing, StringLibrary.Instance.GetLocalizedString(item.desc));
						CreateRedundantConsumableInfoLabel(shownIdx, spacing, consumable);
					}
					break;
				}

				if (filter == SceneFilter.Inventory && owned && !equipped)
				{
					// Equip appears on owned items that are not equipped; spells also need a free
					// slot and enough points. The first card also gets the blinking tutorial
					// overlay.
					if (slot != CharacterInventory.SLOTS.Spell || (!SaveSystem.Instance.IsFullOfSpells() && canEquip))
					{
						CreateEquipButton(shownIdx, spacing, itemIdx);
						if (shownIdx == 0)
							CreateTutorialEquipButton(shownIdx, spacing, itemIdx);
					}
				}
				// Buy appears only on unlocked cards in the Store.
				if (status == Item.StoreStatus.Unlocked && filter == SceneFilter.Store)
				{
					if (slot == CharacterInventory.SLOTS.Spell || slot == CharacterInventory.SLOTS.Consumable || !owned)
					{
						CreateBuyButton(shownIdx, spacing, itemIdx);
						if (shownIdx == 0)
							CreateTutorialBuyButton(shownIdx, spacing, itemIdx);
					}
				}
				if (filter == SceneFilter.Inventory && equipped)
				{
					// Spells and consumables get an unequip button; equipped gear gets an in-use
					// label instead, since a gear slot is only changed by equipping another item.
					if (slot == CharacterInventory.SLOTS.Spell || slot == CharacterInventory.SLOTS.Consumable)
						CreateUnequipButton(shownIdx, spacing, itemIdx);
					else
						CreateInUseLabel(shownIdx, spacing, itemIdx);
				}
				if (filter == SceneFilter.Store && status == Item.StoreStatus.Locked)
					CreateLockIcon(shownIdx, spacing, item.unlockAfter);
				if (isNew)
					CreateNewIcon(shownIdx, spacing);
				// shownIdx moves only for drawn cards while itemIdx moves for every item, so both
				// stay in step with their own sequences.
				shownIdx++;
			}
			itemIdx++;
		}
		// An invisible element after the last card extends the scroll area.
		CreateHiddenBackground(shownIdx, spacing);
	}

	/// <summary>
	/// Picks up to three stats to show, in the order Enum.GetValues returns them: any of Armor,
	/// Damage, Health, SpellPoints or SpellSlots whose value is above -1 takes the next free row,
	/// so a stat of 0 still shows. Rows left at None are skipped by CreateStatLabel, and a fourth
	/// qualifying stat is dropped.
	/// </summary>
	protected void CreateStatLabels(int idx, float spacing, Item item, Item curItem)
	{
		int maxStats = 3;
		Item.ItemStat[] stats = new Item.ItemStat[maxStats];
		for (int i = 0; i < maxStats; i++)
		{
			stats[i] = Item.ItemStat.None;
		}

		foreach (Item.ItemStat stat in Enum.GetValues(typeof(Item.ItemStat)))
		{
			float value = -1f;
			switch (stat)
			{
			case Item.ItemStat.Armor:
				value = item.armor;
				break;
			case Item.ItemStat.Damage:
				value = item.damage;
				break;
			case Item.ItemStat.Health:
				value = item.health;
				break;
			case Item.ItemStat.SpellPoints:
				value = item.spellPoints;
				break;
			case Item.ItemStat.SpellSlots:
				value = item.spellSlots;
				break;
			}
			if (value > -1f)
			{
				for (int i = 0; i < maxStats; i++)
				{
					if (stats[i] == Item.ItemStat.None)
					{
						stats[i] = stat;
						break;
					}
				}
			}
		}

		for (int i = 0; i < maxStats; i++)
		{
			CreateStatLabel(idx, spacing, stats[i], item, i, curItem);
		}
	}

	/// <summary>
	/// Draws one stat row: an icon and the difference between this item and curItem. Positive
	/// differences are green with '+', negative ones red with their own '-', zero black as "+0".
	/// Example: armor 5 against 3 gives "+2" in green; 2 against 3 gives "-1" in red. labelIdx 0, 1
	/// and 2 place the text at 0.47, 0.52 and 0.57.
	/// </summary>
	protected void CreateStatLabel(int idx, float x, Item.ItemStat stat, Item item, int labelIdx, Item curItem)
	{
		float delta = 0f;
		string iconName = "store_statIcon_Shield";
		// An equipped name with no catalogue entry counts as an item with no stats.
		if (curItem == null)
			curItem = new Item();
		switch (stat)
		{
		case Item.ItemStat.Armor:
			// The delta is measured against the item equipped in this slot.
			delta = item.armor - curItem.armor;
			iconName = "store_statIcon_Shield";
			break;
		case Item.ItemStat.Damage:
			delta = item.damage - curItem.damage;
			iconName = "store_statIcon_Sword";
			break;
		case Item.ItemStat.Health:
			delta = item.health - curItem.health;
			iconName = "store_statIcon_Blood";
			break;
		case Item.ItemStat.SpellPoints:
			delta = item.spellPoints - curItem.spellPoints;
			iconName = "store_statIcon_Potion";
			break;
		case Item.ItemStat.SpellSlots:
			delta = item.spellSlots - curItem.spellSlots;
			iconName = "store_statIcon_Book";
			break;
		case Item.ItemStat.None:
			return;
		}

		Color color = Color.black;
		string sign = "+";
		if (delta > 0f)
		{
			color = TuneMenu.Instance.colorGreen;
		}
		else if (delta < 0f)
		{
			color = Color.red;
			sign = string.Empty;
		}

		float textY = 0.47f;
		float iconY = 0.455f;
		switch (labelIdx)
		{
		case 1:
			textY = 0.52f;
			iconY = 0.503f;
			break;
		case 2:
			textY = 0.57f;
			iconY = 0.555f;
			break;
		}
		float w = 0.3f;
		float h = 0.2f;
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "CreateStatLabel_itemIcon" + idx.ToString() + "_" + labelIdx.ToString(),
		                                        idx * x, 0f, 0.09f, 0.09f, 0.04f, iconY,
		                                        "UI/Textures/" + iconName, string.Empty,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Large);
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "CreateStatLabel_delta" + idx.ToString() + "_" + labelIdx.ToString(),
		                                        idx * x, 0f, w, h, 0.09f, textY,
		                                        string.Empty, sign + delta.ToString(),
		                                        TextAnchor.UpperRight, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Large, color);
	}

	/// <summary>
	/// Named EquipBtn plus the card position so LockSubButtons and tutorial steps can find it by
	/// name; it sends CCEquipPressed with the item's list index.
	/// </summary>
	protected void CreateEquipButton(int idx, float x, int itemIdx)
	{
		float w = 0.30375f;
		float h = 0.13125f;
		UIManager.Instance.CreateTemporaryButton("CharacterCreatePanel", "EquipBtn" + idx.ToString(),
		                                         idx * x, 0f, w, h, 0.08f, 0.66f,
		                                         "UI/Textures/Inv_buttonEquip", "UI/Textures/Inv_buttonEquip_D", null,
		                                         TextAnchor.MiddleCenter, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal,
		                                         "CCEquipPressed", itemIdx.ToString());
	}

	/// <summary>
	/// Overlay with the disabled-look texture on top of EquipBtn0, sending the same event; it
	/// starts hidden and the tutorial blink then sets its visibility.
	/// </summary>
	protected void CreateTutorialEquipButton(int idx, float x, int itemIdx)
	{
		float w = 0.30375f;
		float h = 0.13125f;
		UIManager.Instance.CreateTemporaryButton("CharacterCreatePanel", "EquipBtn" + idx.ToString() + "Tutorial",
		                                         idx * x, 0f, w, h, 0.08f, 0.66f,
		                                         "UI/Textures/Inv_buttonEquip_D", "UI/Textures/Inv_buttonEquip_D", null,
		                                         TextAnchor.MiddleCenter, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal,
		                                         "CCEquipPressed", itemIdx.ToString());
		UIButton tutorialButton = UIManager.Instance.GetUIButton("EquipBtn0Tutorial");
		if (tutorialButton != null) tutorialButton.hidden = true;
	}

	/// <summary>
	/// Named BuyBtn plus the card position; sends CCBuyPressed with the item's list index.
	/// </summary>
	protected void CreateBuyButton(int idx, float x, int itemIdx)
	{
		float w = 0.08f;
		float h = 0.08f;
		UIManager.Instance.CreateTemporaryButton("CharacterCreatePanel", "BuyBtn" + idx.ToString(),
		                                         idx * x, 0f, w, h, 0.32f, 0.655f,
		                                         "UI/Textures/store_buttonBuy", "UI/Textures/store_buttonBuy_D", string.Empty,
		                                         TextAnchor.MiddleCenter, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal,
		                                         "CCBuyPressed", itemIdx.ToString());
	}

	/// <summary>
	/// Same overlay pattern as the equip overlay, over BuyBtn0.
	/// </summary>
	protected void CreateTutorialBuyButton(int idx, float x, int itemIdx)
	{
		float w = 0.08f;
		float h = 0.08f;
		UIManager.Instance.CreateTemporaryButton("CharacterCreatePanel", "BuyBtn" + idx.ToString() + "Tutorial",
		                                         idx * x, 0f, w, h, 0.32f, 0.655f,
		                                         "UI/Textures/store_buttonBuy_D", "UI/Textures/store_buttonBuy_D", string.Empty,
		                                         TextAnchor.MiddleCenter, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal,
		                                         "CCBuyPressed", itemIdx.ToString());
		UIButton tutorialButton = UIManager.Instance.GetUIButton("BuyBtn0Tutorial");
		if (tutorialButton != null) tutorialButton.hidden = true;
	}

	protected void CreateUnequipButton(int idx, float x, int itemIdx)
	{
		float w = 0.30375f;
		float h = 0.13125f;
		UIManager.Instance.CreateTemporaryButton("CharacterCreatePanel", "UnequipBtn" + idx.ToString(),
		                                         idx * x, 0f, w, h, 0.08f, 0.66f,
		                                         "UI/Textures/Inv_buttonUnEquip", "UI/Textures/Inv_buttonUnEquip_D", null,
		                                         TextAnchor.MiddleCenter, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal,
		                                         "CCUnequipPressed", itemIdx.ToString());
	}

	protected void CreateInUseLabel(int idx, float x, int itemIdx)
	{
		float w = 0.30375f;
		float h = 0.13125f;
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "InUseLabel" + idx.ToString(),
		                                        idx * x, 0f, w, h, 0.08f, 0.66f,
		                                        "UI/Textures/Inv_buttonInUse", null,
		                                        TextAnchor.MiddleCenter, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal);
	}

	protected void CreatePreviewButton(int idx, float y, int itemIdx)
	{
		float w = 0.13f;
		float h = 0.06625f;
		UIManager.Instance.CreateTemporaryButton("CharacterCreatePanel", "PreviewBtn" + idx.ToString(),
		                                         0f, idx * y, w, h, 0.32f, 0.265f,
		                                         "UI/Textures/st_stat_ButtonUP", "UI/Textures/st_stat_ButtonDWN", StringLibrary.Instance.GetLocalizedString("PREVIEW"),
		                                         TextAnchor.MiddleCenter, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal,
		                                         "CCPreviewPressed", itemIdx.ToString());
	}

	/// <summary>
	/// Card background as wide as the spacing, so adjacent cards meet edge to edge.
	/// </summary>
	protected void CreateItemBackground(int idx, float w, bool equipped, bool owned)
	{
		float h = 0.6475f;
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "ItemBkg" + idx.ToString(),
		                                        idx * w, 0f, w, h, 0f, 0f,
		                                        "UI/Textures/store_card", string.Empty,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal);
	}

	protected void CreateItemCoinLabel(int idx, float x)
	{
		float w = 0.365f;
		float h = 0.105f;
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "ItemCoin" + idx.ToString(),
		                                        idx * x, 0f, w, h, 0.05f, 0.64f,
		                                        "UI/Textures/store_priceCoin", string.Empty,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal);
	}

	/// <summary>
	/// Same name and position as the coin price label but with the real-money texture; coin pack
	/// cards use this one.
	/// </summary>
	protected void CreateItemDollarLabel(int idx, float x)
	{
		float w = 0.365f;
		float h = 0.105f;
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "ItemCoin" + idx.ToString(),
		                                        idx * x, 0f, w, h, 0.05f, 0.64f,
		                                        "UI/Textures/store_priceMoney", string.Empty,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal);
	}

	/// <summary>
	/// Invisible element twice a card wide, placed after the last card so the scroll range extends
	/// past it; it takes the ItemBkg name of the position it occupies.
	/// </summary>
	protected void CreateHiddenBackground(int idx, float w)
	{
		float h = 0.6475f;
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "ItemBkg" + idx.ToString(),
		                                        idx * w, 0f, 2f * w, h, 0f, 0f,
		                                        string.Empty, string.Empty,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal);
	}

	protected void CreateItemNameLabel(int idx, float w, string text)
	{
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "ItemName" + idx.ToString(),
		                                        idx * w, 0f, 0.478125f, 0.1f, 0.07f, 0.03f,
		                                        string.Empty, text,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Large);
	}

	protected void CreateItemIcon(int idx, float w, string texture)
	{
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "ItemIcon" + idx.ToString(),
		                                        idx * w, 0f, 0.3f, 0.3f, 0.075f, 0.08f,
		                                        texture, string.Empty,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal);
	}

	/// <summary>
	/// Darkens the card and adds a lock and an unlock hint picked by the first character of
	/// unlockAfter: 'c', 's', 'd' and 'h' pick the club, spade, diamond and heart keys, and any
	/// other character the joker key. An empty unlockAfter throws IndexOutOfRangeException.
	/// </summary>
	protected void CreateLockIcon(int idx, float w, string unlockAfter)
	{
		float h = 0.6475f;
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "LockFade" + idx.ToString(),
		                                        idx * w, 0f, w, h, 0f, 0f,
		                                        "UI/Textures/store_lockFade", string.Empty,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal);
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "Lock" + idx.ToString(),
		                                        idx * w, 0f, 0.11875f, 0.15f, 0.32f, 0f,
		                                        "UI/Textures/store_lock", string.Empty,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal);

		string unlockKey = "UNLOCK_JOKER";
		switch (unlockAfter[0])
		{
		case 'c':
			unlockKey = "UNLOCK_CLUB";
			break;
		case 's':
			unlockKey = "UNLOCK_SPADE";
			break;
		case 'd':
			unlockKey = "UNLOCK_DIAMOND";
			break;
		case 'h':
			unlockKey = "UNLOCK_HEART";
			break;
		}
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "LockText" + idx.ToString(),
		                                        idx * w, 0f, 0.38f, 0.15f, 0.03f, 0.48f,
		                                        string.Empty, StringLibrary.Instance.GetLocalizedString(unlockKey),
		                                        TextAnchor.MiddleCenter, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Large);
	}

	protected void CreateNewIcon(int idx, float w)
	{
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "NEW" + idx.ToString(),
		                                        idx * w, 0f, 0.19f, 0.1275f, 0.23f, 0.28f,
		                                        "UI/Textures/store_splashNew", string.Empty,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal);
	}

	/// <summary>
	/// The badge appears only while ads are still on in the save.
	/// </summary>
	protected void CreateAdRemovalIcon(int idx, float w)
	{
		if (!SaveSystem.Instance.AreAdsDisabled())
		{
			UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "AD" + idx.ToString(),
			                                        idx * w, 0f, 0.19f, 0.1275f, 0.23f, 0.28f,
			                                        "UI/Textures/store_splashAD", string.Empty,
			                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal);
		}
	}

	protected void CreateBestValueIcon(int idx, float w)
	{
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "BestValue" + idx.ToString(),
		                                        idx * w, 0f, 0.19f, 0.1275f, 0.23f, 0.16f,
		                                        "UI/Textures/store_splashBestValue", string.Empty,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal);
	}

	protected void CreateSpellItemIcon(int idx, float w, string texture)
	{
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "ItemIcon" + idx.ToString(),
		                                        idx * w, 0f, 0.2997f, 0.4131f, 0.085f, 0.03f,
		                                        texture, string.Empty,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal);
	}

	protected void CreateItemDescLabel(int idx, float w, string text)
	{
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "ItemDesc" + idx.ToString(),
		                                        idx * w, 0f, 0.36f, 0.11f, 0.055f, 0.48f,
		                                        string.Empty, text,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Normal);
	}

	protected void CreateItemCostLabel(int idx, float w, string text)
	{
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "ItemCost" + idx.ToString(),
		                                        idx * w, 0f, 0.2f, 0.1f, 0.16f, 0.64f,
		                                        string.Empty, text,
		                                        TextAnchor.MiddleLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Large, Color.white);
	}

	/// <summary>
	/// Invisible button over the card's description area that raises the help popup.
	/// </summary>
	protected void CreateHelpArea(int idx, float x)
	{
		UIManager.Instance.CreateTemporaryButton("CharacterCreatePanel", "HelpArea" + idx.ToString(),
		                                         idx * x, 0f, 0.12f, 0.15f, 0.04f, 0.48f,
		                                         string.Empty, string.Empty, string.Empty,
		                                         TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Large,
		                                         "CCHelpPressed", string.Empty);
	}

	protected void CreateSpellPointCostLabel(int idx, float x, int numThings)
	{
		float w = 0.7f;
		float h = 0.2f;
		float textY = 0.57f;
		float iconY = 0.555f;
		string text = numThings.ToString();
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "SpellPointCostIcon" + idx.ToString(),
		                                        idx * x, 0f, 0.09f, 0.09f, 0.23f, iconY,
		                                        "UI/Textures/store_statIcon_Potion", string.Empty,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Large);
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "SpellPointCostStat" + idx.ToString(),
		                                        idx * x, 0f, w, h, 0.31f, textY,
		                                        string.Empty, text,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Large);
	}

	/// <summary>
	/// Extra stat line for consumables. Armor and damage potions show "+val" in green; a Shield
	/// shows val as a percentage reduction, so val 0.25 gives "-25%" in the damage color. Other
	/// types get the shield icon with empty text.
	/// </summary>
	protected void CreateRedundantConsumableInfoLabel(int idx, float x, Consumable consumable)
	{
		float w = 0.7f;
		float h = 0.2f;
		float textY = 0.57f;
		float iconY = 0.555f;
		string text = string.Empty;
		string iconName = "store_statIcon_Shield";
		Color color = Color.black;
		switch (consumable.type)
		{
		case Consumable.CONSUMABLE_TYPE.ArmorPotion:
			text = "+" + consumable.val.ToString();
			iconName = "store_statIcon_Shield";
			color = TuneMenu.Instance.colorGreen;
			break;
		case Consumable.CONSUMABLE_TYPE.DamagePotion:
			text = "+" + consumable.val.ToString();
			iconName = "store_statIcon_Sword";
			color = TuneMenu.Instance.colorGreen;
			break;
		case Consumable.CONSUMABLE_TYPE.Shield:
			text = "-" + (consumable.val * 100f).ToString() + "%";
			iconName = "store_statIcon_Sword";
			color = TuneMenu.Instance.damageColor;
			break;
		}
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "RedundantConsumableIcon" + idx.ToString(),
		                                        idx * x, 0f, 0.09f, 0.09f, 0.21f, iconY,
		                                        "UI/Textures/" + iconName, string.Empty,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Large);
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "RedundantConsumableStat" + idx.ToString(),
		                                        idx * x, 0f, w, h, 0.29f, textY,
		                                        string.Empty, text,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Large, color);
	}

	/// <summary>
	/// Icon and count of copies held, shown on spell and consumable cards.
	/// </summary>
	protected void CreateOwnedLabel(int idx, float x, int numThings)
	{
		float w = 0.7f;
		float h = 0.2f;
		float textY = 0.57f;
		float iconY = 0.555f;
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "OwnedIcon" + idx.ToString(),
		                                        idx * x, 0f, 0.09f, 0.09f, 0.04f, iconY,
		                                        "UI/Textures/store_statIcon_Owned", string.Empty,
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Large);
		UIManager.Instance.CreateTemporaryLabel("CharacterCreatePanel", "OwnedStat" + idx.ToString(),
		                                        idx * x, 0f, w, h, 0.13f, textY,
		                                        string.Empty, numThings.ToString(),
		                                        TextAnchor.UpperLeft, FontManager.FONT_NAMES.Tahoma, FontManager.FONT_SIZES.Large);
	}

	//UI management for multiplayer
		
	void MPCCMessageBoxClosed(){
		// Turns touch scrolling back on over the whole screen and closes both multiplayer popup
		// scenes.
		UIScrollViewScene scene = UIManager.Instance.GetUIScene("CharacterCreatePanel") as UIScrollViewScene;
		scene.SetupTouch(new Rect(0, 0, Screen.width, Screen.height), 0, 1);
		UIManager.Instance.UnloadScene("CCMultiplayerSetupPopup");
		UIManager.Instance.UnloadScene("MPCCMessageScene");
		}
	
	/// <summary>
	/// Loads the popup scene and starts sliding it in, with no callback at the end.
	/// </summary>
	void BringUpMultiplayerPopup(){
		UIManager.Instance.LoadScene("CCMultiplayerSetupPopup");
		GoToPopupState(PopupAnchorState.SlidingIn, null);
	}

	/// <summary>
	/// Confirm in the multiplayer popup: either creates a match, adding the stored opponent id when
	/// one is set, and waits for the create events, or, when appending, adds this player's snapshot
	/// to the current match and goes straight to updateTurnFinished.
	/// </summary>
	void HandleMultiplayerConfirmation ()
	{
		switch(MultiplayerIntegration.MatchLoadingStatus) {
		case MultiplayerIntegration.MatchLoadStatus.CreatingMatch:
			MultiplayerIntegration.createMatchFinishedEvent += createMatchFinished;
			MultiplayerIntegration.createMatchFailedEvent += createMatchFailed;
			List<string> playerIds = new List<string>();
			if(MultiplayerIntegration.MatchPlayerID != string.Empty) playerIds.Add(MultiplayerIntegration.MatchPlayerID);
			MultiplayerIntegration.Instance.createMatch(playerIds);
			break;
		case MultiplayerIntegration.MatchLoadStatus.AppendingData:
			MultiplayerPlayerInfo mpinfo	= MultiplayerTakePlayerSnapshot(false);
			MultiplayerIntegration.Instance.CurrentMatch.data.players.Add(mpinfo);
			updateTurnFinished();
			break;
		}
	}
	
	/// <summary>
	/// Snapshot of this player for a match: ids, copies of the equipped item and spell lists,
	/// health and armor each multiplied by four, the defend count and the starter bonus flag.
	/// </summary>
	MultiplayerPlayerInfo MultiplayerTakePlayerSnapshot(bool starterBonus) {
		MultiplayerPlayerInfo mpinfo	= new MultiplayerPlayerInfo();
		mpinfo.playerId					= MultiplayerIntegration.Instance.GetPlayerId();
		mpinfo.playerAlias				= MultiplayerIntegration.Instance.GetPlayerAlias();
		mpinfo.equippedItems.AddRange(SaveSystem.Instance.GetEquippedItems());
		mpinfo.equippedSpells.AddRange(SaveSystem.Instance.characterSaveData.equippedSpells);
		mpinfo.starterBonus				= starterBonus;
		mpinfo.currentHealth			= SaveSystem.Instance.GetHearts() * 4;
		mpinfo.currentArmor				= SaveSystem.Instance.GetArmorValue() * 4;
		mpinfo.initialNumDefends		= SaveSystem.Instance.GetDefendCount();
		return mpinfo;
	}
	
	/// <summary>
	/// On success the handlers move from the create events to the data load events before the match
	/// is set current, so matchDataLoadFinished is in place when its data arrives.
	/// </summary>
	void createMatchFinished(GKTurnBasedMatch match){
		Debug.Log("Create Match finished - now to set it as current, populate it, and end turn");
		MultiplayerIntegration.createMatchFinishedEvent -= createMatchFinished;
		MultiplayerIntegration.createMatchFailedEvent -= createMatchFailed;
		MultiplayerIntegration.matchDataLoadFinishedEvent += matchDataLoadFinished;
		MultiplayerIntegration.matchDataLoadFailedEvent += matchDataLoadFailed;
		MultiplayerIntegration.Instance.setCurrentMatch(match);	
	}
	/// <summary>
	/// Each failure handler unsubscribes its pair, closes the setup popup and shows the error text
	/// in the message scene.
	/// </summary>
	void createMatchFailed(string error){
		MultiplayerIntegration.createMatchFinishedEvent -= createMatchFinished;
		MultiplayerIntegration.createMatchFailedEvent -= createMatchFailed;
			Debug.Log("Create Match Failed - Will put stuff in here shortly");
		UIManager.Instance.UnloadScene("CCMultiplayerSetupPopup");
		UIManager.Instance.LoadScene("MPCCMessageScene");
		UILabel MessageBoxPopupLabel = UIManager.Instance.GetUILabel("MPCCMessageBoxLabel");
		UIButton MessageBoxPopupButton = UIManager.Instance.GetUIButton("MPCCMessageBoxButton");
		MessageBoxPopupButton.hidden = false;
		MessageBoxPopupLabel.hidden = false;
		MessageBoxPopupLabel.content.text = error;
	}
	
	/// <summary>
	/// Adds this player with starterBonus true. When that makes one player, the deck is set up and
	/// matchDeckLoaded sends the match; with more players it continues to updateTurnFinished.
	/// </summary>
	void matchDataLoadFinished(MultiplayerMatch mpMatch){
		MultiplayerIntegration.matchDataLoadFinishedEvent -= matchDataLoadFinished;
		MultiplayerIntegration.matchDataLoadFailedEvent -= matchDataLoadFailed;
		MultiplayerPlayerInfo mpinfo		= MultiplayerTakePlayerSnapshot(true);
		mpMatch.data.players.Add(mpinfo);
		if(mpMatch.data.players.Count == 1){
		MultiplayerIntegration.Instance.InitializeMPDeck(mpMatch.data, matchDeckLoaded, mpMatch);
			}
		else{
			updateTurnFinished();
		}
	}
	
	/// <summary>
	/// The end turn handlers are subscribed before transmitting so they are in place for the
	/// result.
	/// </summary>
	void matchDeckLoaded(MultiplayerMatch mpMatch) {
		MultiplayerIntegration.endTurnFinishedEvent += endTurnFinished;
		MultiplayerIntegration.endTurnFailedEvent += endTurnFailed;
		mpMatch.TransmitMatchUpdate(true);
	}
	
	void matchDataLoadFailed(string error){
		MultiplayerIntegration.matchDataLoadFinishedEvent -= matchDataLoadFinished;
		MultiplayerIntegration.matchDataLoadFailedEvent -= matchDataLoadFailed;
		Debug.Log("Match Data Load Failed - TODO");
		UIManager.Instance.UnloadScene("CCMultiplayerSetupPopup");
		UIManager.Instance.LoadScene("MPCCMessageScene");
		UILabel MessageBoxPopupLabel = UIManager.Instance.GetUILabel("MPCCMessageBoxLabel");
		UIButton MessageBoxPopupButton = UIManager.Instance.GetUIButton("MPCCMessageBoxButton");
		MessageBoxPopupButton.hidden = false;
		MessageBoxPopupLabel.hidden = false;
		MessageBoxPopupLabel.content.text = error;
	}
	
	/// <summary>
	/// End turn success: spends equipped consumables, removes the shield, clears the match status,
	/// tears down the store scenes and returns to the multiplayer setup scene with a match-created
	/// notice.
	/// </summary>
	void endTurnFinished() {
		MultiplayerIntegration.endTurnFinishedEvent -= endTurnFinished;
		MultiplayerIntegration.endTurnFailedEvent -= endTurnFailed;
		SaveSystem.Instance.ExpendEquippedConsumables();
		SaveSystem.Instance.DestroyShield();
			Debug.Log("End turn finished hooray - TODO");
		MultiplayerIntegration.MatchLoadingStatus = MultiplayerIntegration.MatchLoadStatus.None;
		MultiplayerIntegration.MatchPlayerID = string.Empty;
		UIManager.Instance.UnloadScene("CCMultiplayerSetupPopup");
		UIScene scn = UIManager.Instance.GetUIScene("CharacterCreatePanel");
		scn.ClearElements();
		UIManager.Instance.UnloadScene("CharacterCreate");
		UIManager.Instance.UnloadScene("CharacterCreatePanel");
		UIManager.Instance.UnloadScene("CharacterCreateTop");
		UIManager.Instance.UnloadScene("CharacterCreateCategoriesPanel");
		MultiplayerLobbyManager.notificationMessage = StringLibrary.Instance.GetLocalizedString("MatchCreated");
		SceneManager.Instance.LoadScene("multiPlayerSetupScene");
	}
	
	void endTurnFailed(string error) {
		MultiplayerIntegration.endTurnFinishedEvent -= endTurnFinished;
		MultiplayerIntegration.endTurnFailedEvent -= endTurnFailed;
			Debug.Log("end turn failed - TODO");
		UIManager.Instance.UnloadScene("CCMultiplayerSetupPopup");
		UIManager.Instance.LoadScene("MPCCMessageScene");
		UILabel MessageBoxPopupLabel = UIManager.Instance.GetUILabel("MPCCMessageBoxLabel");
		UIButton MessageBoxPopupButton = UIManager.Instance.GetUIButton("MPCCMessageBoxButton");
		MessageBoxPopupButton.hidden = false;
		MessageBoxPopupLabel.hidden = false;
		MessageBoxPopupLabel.content.text = error;
	}
	
	/// <summary>
	/// Same teardown as endTurnFinished but enters battleScene as a multiplayer battle. It is also
	/// called directly where its events were never subscribed; removing a handler that is not
	/// attached leaves a C# event unchanged.
	/// </summary>
	void updateTurnFinished() {
		MultiplayerIntegration.updateTurnFinishedEvent -= updateTurnFinished;
		MultiplayerIntegration.updateTurnFailedEvent -= updateTurnFailed;
		SaveSystem.Instance.ExpendEquippedConsumables();
		SaveSystem.Instance.DestroyShield();
			Debug.Log("Update turn finished hooray - TODO");
		MultiplayerIntegration.MatchLoadingStatus = MultiplayerIntegration.MatchLoadStatus.None;
		MultiplayerIntegration.MatchPlayerID = string.Empty;
		UIManager.Instance.UnloadScene("CCMultiplayerSetupPopup");
		UIScene scn = UIManager.Instance.GetUIScene("CharacterCreatePanel");
		scn.ClearElements();
		UIManager.Instance.UnloadScene("CharacterCreate");
		UIManager.Instance.UnloadScene("CharacterCreatePanel");
		UIManager.Instance.UnloadScene("CharacterCreateTop");
		UIManager.Instance.UnloadScene("CharacterCreateCategoriesPanel");
		BlackJackFSM.IsMultiplayer = true;
		SceneManager.Instance.LoadScene("battleScene");
	}
		
	void updateTurnFailed(string error) {
		MultiplayerIntegration.updateTurnFinishedEvent -= updateTurnFinished;
		MultiplayerIntegration.updateTurnFailedEvent -= updateTurnFailed;
			Debug.Log("end turn failed - TODO");
		UIManager.Instance.UnloadScene("CCMultiplayerSetupPopup");
		UIManager.Instance.LoadScene("MPCCMessageScene");
		UILabel MessageBoxPopupLabel = UIManager.Instance.GetUILabel("MPCCMessageBoxLabel");
		UIButton MessageBoxPopupButton = UIManager.Instance.GetUIButton("MPCCMessageBoxButton");
		MessageBoxPopupButton.hidden = false;
		MessageBoxPopupLabel.hidden = false;
		MessageBoxPopupLabel.content.text = error;
	}

	/// <summary>
	/// Starts a slide that Update advances; a new call restarts the timer and replaces any pending
	/// callback.
	/// </summary>
	protected void GoToPopupState(PopupAnchorState ps, System.Action callback) {
		popupMoveState = ps;
		popupMoveTimer = 0.0f;
		popupCallback = callback;
	}
	
	/// <summary>
	/// Shows only the arrow with the given name; a name outside the list, such as "None", hides all
	/// of them. Equip1Arrow serves three steps.
	/// </summary>
	protected void ShowTutorialArrow(string arrowName) {
		string[] arrowList = {"SpellArrow", "BuyArrow", "BuyConfirmArrow", "InventoryArrow", "EquipArrow", "ExitArrow", "HelmArrow", "Equip1Arrow", "ArmourArrow", "GreavesArrow"};
		foreach(string label in arrowList) {
			UILabel uiLabel = UIManager.Instance.GetUILabel(label);
			if(uiLabel != null) uiLabel.hidden = !label.Equals(arrowName);
		}
	}

	/// <summary>
	/// Enables or disables every navigation and tab button, all spell slot buy buttons, and the
	/// buy, help, unequip and equip buttons of card positions 0 to 24, then turns touch scrolling
	/// of the right half off when locking and on when unlocking.
	/// </summary>
	public void LockSubButtons(bool val) {
		subButtonsLocked = val;
		string[] buttonNames = {"CCExitButton", "CCMPExitButton", "CCCharacterButton", "CCOwnedFilterButton", "CCNotOwnedFilterButton", "CCHelmetButton", "CCChestButton", "CCLegButton", "CCWeaponButton", "CCSpellButton", "CCItemButton", "CCMoneyButton", "CCHelmetButtonSel", "CCChestButtonSel", "CCLegButtonSel", "CCWeaponButtonSel", "CCSpellButtonSel", "CCItemButtonSel", "CCMoneyButtonSel", "CCHelpButton"};
		foreach(string button in buttonNames) {
			UIButton theButton = UIManager.Instance.GetUIButton(button);
			if(theButton != null) theButton.Enable(!val);
		}
		for(int i = 0; i < TuneMenu.Instance.maxSpellSlots; i++) {
			UIButton button = UIManager.Instance.GetUIButton("SpellSlotButton" + i.ToString());
			if(button != null) button.Enable(!val);
		}
		for(int i = 0; i < 25; i ++) {
			UIButton button = UIManager.Instance.GetUIButton("BuyBtn" + i);
			if(button != null) button.Enable(!val);
			button = UIManager.Instance.GetUIButton("HelpArea" + i);
			if(button != null) button.Enable(!val);
			button = UIManager.Instance.GetUIButton("UnequipBtn" + i);
			if(button != null) button.Enable(!val);
			button = UIManager.Instance.GetUIButton("EquipBtn" + i);
			if(button != null) button.Enable(!val);
		}
		UIScrollViewScene scene = UIManager.Instance.GetUIScene("CharacterCreatePanel") as UIScrollViewScene;
		// Loads the panel scene when it is missing so the touch setup below always has a scene.
		if(scene == null) scene = UIManager.Instance.LoadScene("CharacterCreatePanel") as UIScrollViewScene;
		scene.SetupTouch(new Rect(Screen.width / 2, 0, Screen.width / 2, Screen.height), 0, val ? 0 : 1);
	}
}
