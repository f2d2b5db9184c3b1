/*
 * Turns an Escape key press into one back action. Popups are tested in a fixed order and the first
 * active one gets its close or cancel event through UIManager.ProcessEvent, so another open popup
 * lower in the chain waits for a second press. With no popup active, scene objects are looked up
 * by name in turn and the first match handles the press; if none matches, the press does nothing.
 */
using UnityEngine;

///
public class BackButtonComponent : MonoBehaviour
{
	void Update()
	{
		// GetKeyDown is true only on the frame the key goes down, so holding Escape fires a single
		// back action.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// The order of this chain sets priority when several popups are open at once; moving a
			// branch changes which one a press closes.
			if(AchievementPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("AchievementBoxClose", string.Empty);
			}
			else if(CCPurchaseSuccessPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("ItemLockBoxClose", string.Empty);
			}
			else if(NotificationPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("NotificationBoxClose", string.Empty);
			}
			else if(QuitPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("QuitCancel", string.Empty);
			}
			else if(CCHelpPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("CCHelpExitPressed", string.Empty);
			}
			else if(AllyBuyPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("AllyBuyNoButtonClicked", string.Empty);
			}
			else if(AllyFairyPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("AllyFairyNoButtonClicked", string.Empty);
			}
			else if(AzureConfirmPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("AzureConfirmCancel", string.Empty);
			}
			else if(CombatFairyPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("BottledFairyContinue", string.Empty);
			}
			else if(CombatResultsPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("ResultsContinue", string.Empty);
			}
			else if(ConfirmPurchasePopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("ConfirmPurchaseCancelButton", string.Empty);
			}
			else if(ExitCombatPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("ExitCombatCancel", string.Empty);
			}
			else if(FacebookPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("FBCancel", string.Empty);
			}
			else if(NotEnoughMoneyPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("NotEnoughMoneyOK", string.Empty);
			}
			else if(OptionsPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("OptionsExit", string.Empty);
			}
			else if(SpellCastPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("SpellCastPopupClosePressed", string.Empty);
			}
			else if(TwitterPopupManager.Instance.IsActive())
			{
				UIManager.Instance.ProcessEvent("TwitterCancel", string.Empty);
			}
			else
			{	//no popup is active
				// Each lookup below ends the press with return once handled, so the earlier scene
				// object wins if several exist.
				GameObject sceneManager = GameObject.Find("AchievementSceneLoader");
				if(sceneManager != null)
				{	//achievement scene does not repond to popup messages, even though it has popup buttons
					AchievementSceneLoader ach = sceneManager.GetComponent<AchievementSceneLoader>();
					// A found object without the expected component falls through to the next
					// lookup instead of ending the press.
					if(ach != null)
					{
						SceneManager.Instance.LoadScene("unityMap");
						return;
					}
				}
				sceneManager = GameObject.Find("BlackJackFSM");
				if(sceneManager != null)
				{
					BlackJackFSM bjFSM = sceneManager.GetComponent<BlackJackFSM>();
					if(bjFSM != null)
					{
						bjFSM.OnExitButtonPressed();
						return;
					}
				}
				sceneManager = GameObject.Find("CharacterCreateUI");
				if(sceneManager != null)
				{	//character create has extra events
					CharacterCreateUI ccFSM = sceneManager.GetComponent<CharacterCreateUI>();
					if(ccFSM != null)
					{
						ccFSM.BackButtonPressed();
						return;
					}
				}
				sceneManager = GameObject.Find("CreditsSceneLoader");
				if(sceneManager != null)
				{	//credits scene does not repond to popup messages, even though it has popup buttons
					CreditsSceneLoader credits = sceneManager.GetComponent<CreditsSceneLoader>();
					if(credits != null)
					{
						SceneManager.Instance.LoadScene("unityMap");
						return;
					}
				}
				// Unlike the lookups above, the map scene is matched by object name alone and
				// shows the quit popup instead of calling into a component.
				sceneManager = GameObject.Find("MapLoadManager");
				if(sceneManager != null)
				{
					QuitPopupManager.Instance.Show();

					return;
				}
			}
		}
	}
}
