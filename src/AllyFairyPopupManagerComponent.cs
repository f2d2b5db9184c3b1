using UnityEngine;

/*===========================================================================
* MonoBehaviour component of AllyFairyPopupManager.cs. Nothing in the game shows
* this popup, so it stays in its rest state and IsActive reports false.
*===========================================================================*/
public class AllyFairyPopupManagerComponent : BasePopupManagerComponent
{
}
