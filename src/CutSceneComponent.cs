/*
 * Gives a cutscene prefab a set of public hooks. Most of them forward straight to the
 * CutSceneManager singleton for dialog, tap prompts, exits and loading or unloading prefabs, or to
 * SoundManager for music. The Jack methods request the character prefab from AssetManager with an
 * identifier. AssetLoadedCb uses that identifier to build a right-facing copy or a mirrored
 * left-facing copy under the JackNode child, dresses it from the saved equipment, and registers
 * per-side callbacks that reset the weapon, shield and sheath scale once each piece is ready.
 */
using System.Collections.Generic;
using UnityEngine;

public class CutSceneComponent : MonoBehaviour
{

	/// <summary>
	/// Set only when the matching Jack instance is created in AssetLoadedCb, and the scale
	/// callbacks do nothing while their field is still null. Loading the same side again overwrites
	/// the field, so later callbacks act on the newest copy.
	/// </summary>
	GameObject jackL;
    GameObject jackR;

	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	public void TapToContinue()
	{
		CutSceneManager.Instance.TapToContinue();
	}
	
	public void LoadNextCutScene( string cutSceneName )
	{
		CutSceneManager.Instance.LoadNextCutScene( cutSceneName );
	}
	
	public void ShowLeftDialog( string dialog )
	{
		CutSceneManager.Instance.ShowLeftDialog( dialog );
	}

    public void ShowRightDialog( string dialog )
	{
		CutSceneManager.Instance.ShowRightDialog( dialog );
	}

    public void ShowMiddleDialog( string dialog )
	{
		CutSceneManager.Instance.ShowMiddleDialog( dialog );
	}

    public void ShowBottomDialog( string dialog )
        {
		CutSceneManager.Instance.ShowBottomDialog( dialog );
	}
	
	public void HideDialog()
	{
		CutSceneManager.Instance.HideDialog();
	}
	
	public void StartBattle()
	{
		CutSceneManager.Instance.StartBattle();
	}
	
	public void ExitToMap()
	{
		CutSceneManager.Instance.ExitToMap();
	}
	
	public void AdvanceDialog()
	{
		CutSceneManager.Instance.AdvanceDialog();
	}
	
	public void LoadBlackJack()
	{
		// The identifier "jack" selects the right-facing branch in AssetLoadedCb, while
		// LoadBlackJackFacingLeft passes "jackLeft" for the mirrored one.
		AssetManager.Instance.LoadAsset("Character/Jack/JackPrefab", AssetLoadedCb, "jack");		
	}

    public void LoadBlackJackFacingLeft()
    {
        AssetManager.Instance.LoadAsset("Character/Jack/JackPrefab", AssetLoadedCb, "jackLeft");
    }
	
	/// <summary>
	/// Hands this prefab's own GameObject to the manager, which stops its animation, drops it from
	/// the tracked list and destroys it.
	/// </summary>
	public void UnloadMe()
	{
		CutSceneManager.Instance.UnloadPrefab( this.gameObject );
	}

    /// <summary>
    /// Goes through the manager so the load is counted as pending, and AdvanceDialog is ignored
    /// until it arrives.
    /// </summary>
    public void LoadNextPrefab(string path, Vector3 position)
    {
		CutSceneManager.Instance.LoadPrefab(path,position);
    }

    public void PlayMusic( string nameOfMusic )
    {
        SoundManager.Instance.PlayMusic(nameOfMusic, true);
    }

    public void StopMusic()
    {
        SoundManager.Instance.StopMusic();
    }

    /// <summary>
    /// Callback for both Jack loads; any other identifier is ignored. When no JackNode child is
    /// found, no instance is made and the field keeps its previous value.
    /// </summary>
    public void AssetLoadedCb(UnityEngine.Object o, string identifier)
    {
		if (identifier == "jack")
        {
			Transform node = this.transform.Search("JackNode");
			if (node != null)
            {
                // The world position is set to the node's before parenting, so the instance ends
                // up at the node's origin in local space.
                jackR = UnityEngine.Object.Instantiate(o as GameObject) as GameObject;
                jackR.transform.position = node.position;
                jackR.transform.parent = node;

                CharacterCustomizationComponent cc = jackR.GetComponentInChildren<CharacterCustomizationComponent>();
                List<EquippedItemData> equips = SaveSystem.Instance.GetEquippedItems();
                // these callbacks are totally pointless. Need to do them this way so setting the weapon size
                // doesn't happen before the mesh reposition for a specific weapon.
                cc.UpdateAppearance(equips, WeaponLoadedCbR, ShieldLoadedCbR, SheathLoadedCbR);
            }
            else
            {
                Debug.Log("Couldn't find JackNode in cutscene. Jack was not created.");
            }
        }
        else if (identifier == "jackLeft")
        {
            Transform node = this.transform.Search("JackNode");
            if (node != null)
            {
                jackL = UnityEngine.Object.Instantiate(o as GameObject) as GameObject;
                jackL.transform.position = node.position;
                jackL.transform.parent = node;
                // Negating the x scale mirrors the character, so a prefab scale of (1,1,1) becomes
                // (-1,1,1) and it faces the other way.
                jackL.transform.localScale = new Vector3(-jackL.transform.localScale.x, jackL.transform.localScale.y, jackL.transform.localScale.z);

                CharacterCustomizationComponent cc = jackL.GetComponentInChildren<CharacterCustomizationComponent>();
                List<EquippedItemData> equips = SaveSystem.Instance.GetEquippedItems();
                // these callbacks are totally pointless. Need to do them this way so setting the weapon size
                // doesn't happen before the mesh reposition for a specific weapon.
                cc.UpdateAppearance(equips, WeaponLoadedCbL, ShieldLoadedCbL, SheathLoadedCbL);

            }
            else
            {
                Debug.Log("Couldn't find JackNode in cutscene. Jack was not created.");
            }
        }
    }

    /// <summary>
    /// The L callbacks touch only jackL and the R callbacks only jackR, each forcing one piece's
    /// scale back to 1 after UpdateAppearance has loaded it.
    /// </summary>
    public void WeaponLoadedCbL()
    {
        if (jackL != null)
        {
            CharacterCustomizationComponent cc = jackL.GetComponentInChildren<CharacterCustomizationComponent>();
            cc.SetWeaponScale(1.0f);
        }
    }

    public void ShieldLoadedCbL()
    {
        if (jackL != null)
        {
            CharacterCustomizationComponent cc = jackL.GetComponentInChildren<CharacterCustomizationComponent>();
            cc.SetShieldScale(1.0f);
        }
    }

    public void SheathLoadedCbL()
    {
        if (jackL != null)
        {
            CharacterCustomizationComponent cc = jackL.GetComponentInChildren<CharacterCustomizationComponent>();
            cc.SetSheathScale(1.0f);
        }
    }

    public void WeaponLoadedCbR()
    {
        if (jackR != null)
        {
            CharacterCustomizationComponent cc = jackR.GetComponentInChildren<CharacterCustomizationComponent>();
            cc.SetWeaponScale(1.0f);
        }
    }

    public void ShieldLoadedCbR()
    {
        if (jackR != null)
        {
            CharacterCustomizationComponent cc = jackR.GetComponentInChildren<CharacterCustomizationComponent>();
            cc.SetShieldScale(1.0f);
        }
    }

    public void SheathLoadedCbR()
    {
        if (jackR != null)
        {
            CharacterCustomizationComponent cc = jackR.GetComponentInChildren<CharacterCustomizationComponent>();
            cc.SetSheathScale(1.0f);
        }
    }

	/// <summary>
	/// These set which exit SkipButtonPressed takes on the manager. Battle is the default whenever
	/// neither map nor credits is set.
	/// </summary>
	public void SetExitAsMap()
	{
		CutSceneManager.Instance.SetExitAsMap();
	}

	public void SetExitAsBattle()
	{
		CutSceneManager.Instance.SetExitAsBattle();
	}

    public void SetExitAsCredits()
    {
        CutSceneManager.Instance.SetExitAsCredits();
    }
}
