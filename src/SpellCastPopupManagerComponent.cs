/*
 * Spell toast popup. It slides between 1 off screen and 0 on screen on the "SpellCastPopup"
 * anchor, and loads the UI scene on SlideIn and unloads it on Undisplayed. Show loads the scene
 * first so its labels exist, fills them with the spell's localized name and description, and then
 * starts the base show.
 */
using UnityEngine;

/*===========================================================================
* MonoBehaviour component to the spell toast
* Production of the component is managed by SpellCastPopupManager.cs.
*===========================================================================*/
public class SpellCastPopupManagerComponent : BasePopupManagerComponent
{
	#region Constructor
	#endregion
	
	#region Called Methods
	void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("SpellCastPopupAnchor");
		offScreenY = 1f;
		onScreenY = 0;
	}
	
	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.Undisplayed) {
			UIManager.Instance.UnloadScene("SpellCastPopup");
		} else if (state == State.SlideIn) {
			UIManager.Instance.LoadScene("SpellCastPopup");
		}
	}
	#endregion
	
	#region Public Methods
	public void Show(Spell spell) {
		// Loading before the lookups makes the name and description labels available to be filled.
		UIManager.Instance.LoadScene("SpellCastPopup");
		UILabel name = UIManager.Instance.GetUILabel("SpellCastPopupNameText");
		UILabel desc = UIManager.Instance.GetUILabel("SpellCastPopupDescText");
		// spell.name and spell.desc are used as localization keys, not as display text.
		name.content.text = StringLibrary.Instance.GetLocalizedString(spell.name);
		desc.content.text = StringLibrary.Instance.GetLocalizedString(spell.desc);
			
		Show();
	}
	#endregion
}
