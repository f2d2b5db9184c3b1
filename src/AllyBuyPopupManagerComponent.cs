using UnityEngine;

/*===========================================================================
* MonoBehaviour component of AllyBuyPopupManager.cs. Nothing in the game shows
* this popup, so it stays in its rest state and IsActive reports false.
*===========================================================================*/
public class AllyBuyPopupManagerComponent : BasePopupManagerComponent
{
}
