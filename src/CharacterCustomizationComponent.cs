/*
 * Equips a character model with armour textures, weapon, sheath and shield models, and answers
 * stat and presentation queries about a list of equipped items. UpdateAppearance stores three
 * completion callbacks, then asks AssetManager for each asset, tagging every request with a
 * "kind.name" identifier. AssetLoadedCb later splits that tag and decides whether to retexture a
 * body transform or to replace and attach a model. Weapon and shield models stay hidden until
 * their WeaponCustomizationComponent reports the texture loaded, which enables the renderer and
 * fires the stored callback. The static and query methods only read ItemManager data and keep no
 * state of their own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterCustomizationComponent : MonoBehaviour
{
	/// <summary>
	/// Current spawned instances; each is destroyed before a replacement of the same kind is
	/// created, so at most one of each exists.
	/// </summary>
	GameObject weapon;
	GameObject shield;
	GameObject sheath;

	GameObject shieldBreakFxGameObj;
	GameObject sfx;

	/// <summary>
	/// Customization components on the weapon, shield and sheath instances, used by the texture and
	/// scale setters.
	/// </summary>
	WeaponCustomizationComponent wcc;
	WeaponCustomizationComponent scc;
	WeaponCustomizationComponent shcc;

	/// <summary>
	/// Set by each UpdateAppearance call and fired when the matching model becomes visible.
	/// </summary>
	EquipmentLoadedCallback weaponLoadedCb;
	EquipmentLoadedCallback shieldLoadedCb;
	EquipmentLoadedCallback sheathLoadedCb;


	public delegate void EquipmentLoadedCallback();


	/// <summary>
	/// Transform names that may be retextured; UpdateAppearance ignores item parts whose trans is
	/// not in this list.
	/// </summary>
	public static string[] transforms = {
		"J_Head",
		"jackArm_R_Lower",
		"jackHand_R",
		"jackArm_L_Upper",
		"jackHand_L",
		"jackFingers_L",
		"jackArm_L_Lower",
		"jackArm_R_Upper",
		"jackChest",
		"jackTorso",
		"jackNeck",
		"jackFoot_L",
		"jackAnkle_L",
		"jackFoot_R",
		"jackAnkle_R",
		"jackLeg_R_Lower",
		"jackLeg_R_Upper",
		"jackBelt",
		"jackLeg_L_Lower",
		"jackLeg_L_Upper",
		"jackPelvis",
		"sword",
		"shield"
		};
		
	void Start()
	{
		// The effect prefab is kept in shieldBreakFxGameObj for PlayShieldBreakFX, which needs
		// this load to have finished.
		AssetManager.Instance.LoadAsset("Particles/UIFX/ShieldBreak", AssetLoadedCb, "shieldBreakFx");
	}

	// Update is called once per frame
	void Update () 
	{
		
	}
	
	void OnGUI()
	{
	}

	public void WeaponTextureLoadedCb ()
	{
		weapon.renderer.enabled = true;

		if (weaponLoadedCb != null)
			weaponLoadedCb();
	}

	public void ShieldTextureLoadedCb ()
	{
		shield.renderer.enabled = true;

		if (shieldLoadedCb != null)
			shieldLoadedCb();
	}

	
	public void SheathTextureLoadedCb ()
	{
		sheath.renderer.enabled = true;
		
		if (sheathLoadedCb != null)
			sheathLoadedCb();
	}

	/// <summary>
	/// The identifier is split on dots: "weapon.X" gives info[0] = "weapon" and info[1] = "X", and
	/// only the text up to a second dot is used as the name.
	/// </summary>
	public void AssetLoadedCb (UnityEngine.Object o, string identifier)
	{
		string[] info = identifier.Split(new char[] {'.'});
		
		if (info[0] == "texture") 
		{
			Transform t = transform.Search(info[1]);
			t.renderer.material.mainTexture = (o as Texture);
		}
		else if (info [0] == "weapon") 
		{
			Weapon w = ItemManager.Instance.GetWeaponByName (info[1]);
			
			if (weapon != null) 
			{
				Destroy(weapon);
			}
			
			weapon = Instantiate(o as GameObject) as GameObject;
			
			// hidden until its texture is loaded
			weapon.renderer.enabled = false;

			wcc = weapon.AddComponent<WeaponCustomizationComponent>();
			wcc.SetTexture(w.parts[0].tex, WeaponTextureLoadedCb);
			wcc.SetScale(1.0f);

			Transform t = GetTransform(w.attachBone);
			// Position is copied before parenting, so the model keeps the bone's world position
			// once attached.
			weapon.transform.position = t.position;
			weapon.transform.parent = t;
		}
		else if (info[0] == "shield")
		{
			Consumable w = ItemManager.Instance.GetConsumableByName(info[1]);
			// Only shield-potion consumables have a shield model; other consumables are ignored
			// here.
			if (w.type == Consumable.CONSUMABLE_TYPE.ShieldPotion)
			{
				if (shield != null) 
				{
					Destroy(shield);
				}
				
				shield = Instantiate(o as GameObject) as GameObject;
				
				// hidden until its texture is loaded
				shield.renderer.enabled = false;
				
				scc = shield.AddComponent<WeaponCustomizationComponent>();
				scc.SetTexture(w.parts[0].tex, ShieldTextureLoadedCb);
				scc.SetScale(1.0f);
				
				Transform t = GetTransform(w.attachBone);
				shield.transform.position = t.position;
				shield.transform.parent = t;
			}
		}
		else if (info[0] == "sheath")
		{
			Sheath sh = ItemManager.Instance.GetSheathByName(info[1]);
			
			// sheath is null sometimes
			if (sh != null)
			{
				if (sheath != null) 
				{
					Destroy(sheath);
				}
				
				sheath = Instantiate(o as GameObject) as GameObject;
				// Unlike the weapon and shield, the sheath has no texture to wait for: it is shown at
				// once, and sheathLoadedCb is called once it is placed.
				sheath.renderer.enabled = true;
				
				Transform t = GetTransform(sh.attachBone);
				// Offsets the sheath by -0.1 on z from its bone.
				sheath.transform.position = new Vector3(t.position.x, t.position.y, t.position.z - 0.1f);
				sheath.transform.parent = t;

				if (sheathLoadedCb != null)
					sheathLoadedCb();
			}

		}
		else if (info[0] == "shieldBreakFx")
		{
			shieldBreakFxGameObj = o as GameObject;
		}
	}

	public void SetTexture ( string transformName, string textureName )
	{
		// The transform name rides in the identifier so AssetLoadedCb knows which transform gets
		// the texture.
		AssetManager.Instance.LoadAsset("Character Textures/" + textureName, AssetLoadedCb, "texture." + transformName);
	}

	public void SetWeaponTexture( string textureName )
	{
		if (wcc != null) 
		{
			wcc.SetTexture(textureName, WeaponTextureLoadedCb);
		}
	}

	public void SetShieldTexture( string textureName )
	{
		if (scc != null) 
		{
			scc.SetTexture(textureName, ShieldTextureLoadedCb);
		}
	}
	
	public void SetWeaponScale( float scale )
	{
		if (wcc != null) 
		{
			wcc.SetScale(scale);
		}
	}
	
	/// <summary>
	/// Unlike SetWeaponScale, this adds the customization component on demand if the shield exists
	/// but has none.
	/// </summary>
	public void SetShieldScale( float scale )
	{
		if (shield != null) 
		{
			if (scc == null)
				scc = shield.AddComponent<WeaponCustomizationComponent>();
			scc.SetScale(scale);
		}
	}

	public void SetSheathScale( float scale )
	{
		if (sheath != null) 
		{
			if (shcc == null)
				shcc = sheath.AddComponent<WeaponCustomizationComponent>();
			shcc.SetScale(scale);
		}
	}

	public Transform GetTransform( string transformName )
	{
		return transform.Search(transformName);
	}

	/// <summary>
	/// Callbacks are stored before any load is requested, so every asynchronous load finishing
	/// later fires the callbacks from this call.
	/// </summary>
	public void UpdateAppearance ( List<EquippedItemData> equippedItems, EquipmentLoadedCallback _weaponLoadedCb, EquipmentLoadedCallback _shieldLoadedCb, EquipmentLoadedCallback _sheathLoadedCb  )
	{
		weaponLoadedCb = _weaponLoadedCb;
		shieldLoadedCb = _shieldLoadedCb;
		sheathLoadedCb = _sheathLoadedCb;

		foreach (EquippedItemData eid in equippedItems)
		{
			Item item = null;
			
			switch (eid.slot)
			{
			case CharacterInventory.SLOTS.Chest:
				item = ItemManager.Instance.GetChestByName(eid.itemName);
				break;
			case CharacterInventory.SLOTS.Leg:
				item = ItemManager.Instance.GetLegByName(eid.itemName);
				break;
			case CharacterInventory.SLOTS.Helmet:
				item = ItemManager.Instance.GetHelmetByName(eid.itemName);
				break;
			case CharacterInventory.SLOTS.Weapon:
			{
				// Any sheath is removed when a weapon is equipped, so a weapon without a sheath
				// leaves none behind.
				if (sheath != null)
				{
					Destroy(sheath);
					sheath = null;
				}

				Weapon w = ItemManager.Instance.GetWeaponByName(eid.itemName);
				AssetManager.Instance.LoadAsset("Weapons/" + w.prefab, AssetLoadedCb, "weapon." + eid.itemName);
				
				// load sheath
				if (w != null && w.sheath != null)
				{
					Sheath sh = ItemManager.Instance.GetSheathByName(w.sheath);
					if (sh != null)
					{
						AssetManager.Instance.LoadAsset("Weapons/" + sh.prefab, AssetLoadedCb, "sheath." + w.sheath);
					}
				}
				break;
			}
			case CharacterInventory.SLOTS.Consumable:
			{
				Consumable w = ItemManager.Instance.GetConsumableByName(eid.itemName);
				if (w.type == Consumable.CONSUMABLE_TYPE.ShieldPotion)
				{
					AssetManager.Instance.LoadAsset("Weapons/" + w.prefab, AssetLoadedCb, "shield." + eid.itemName);
				}
				break;
			}
			}
	
			
			if (item != null)
			{
				foreach (Part part in item.parts)
				{
					// Each part is textured at most once; the break stops after the first matching
					// transform name.
					foreach (string trans in transforms)
					{
						if (part.trans == trans)
						{
							SetTexture(trans, part.tex);
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Sums heart-potion values as floats, unlike GetStat, which truncates potion values to whole
	/// numbers.
	/// </summary>
	public float GetHealthModifiers ( List<EquippedItemData> equippedItems )
	{
		float retval = 0;

		foreach (EquippedItemData eid in equippedItems)
		{
			if (eid.slot == CharacterInventory.SLOTS.Consumable)
			{
				Consumable consumable = ItemManager.Instance.GetConsumableByName(eid.itemName);
				if (consumable.type == Consumable.CONSUMABLE_TYPE.HeartPotion)
				{
					retval += consumable.val;
				}
			}
		}

		return retval;
	}
	
	public static float GetStat ( List<EquippedItemData> equippedItems, Item.ItemStat stat ) 
	{
		float retval = 0;
		
		foreach (EquippedItemData eid in equippedItems)
		{
			switch (eid.slot)
			{
			case CharacterInventory.SLOTS.Weapon:
			{
				Weapon w = ItemManager.Instance.GetWeaponByName(eid.itemName);
				// Negative item stats are clamped per item: a weapon at -3 and a leg at 5 give 5,
				// not 2.
				retval += Mathf.Max(0, w.GetStat(stat));
				break;
			}
			case CharacterInventory.SLOTS.Leg:
			{
				Leg l = ItemManager.Instance.GetLegByName(eid.itemName);
				retval += Mathf.Max(0, l.GetStat(stat));
				break;
			}
			case CharacterInventory.SLOTS.Chest:
			{
				Chest c = ItemManager.Instance.GetChestByName(eid.itemName);
				// An armour name with no catalogue entry adds nothing, as in UpdateAppearance.
				if (c != null)
				{
					retval += Mathf.Max(0, c.GetStat(stat));
				}
				break;
			}
			case CharacterInventory.SLOTS.Helmet:
			{
				Helmet c = ItemManager.Instance.GetHelmetByName(eid.itemName);
				if (c != null)
				{
					retval += Mathf.Max(0, c.GetStat(stat));
				}
				break;
			}
			case CharacterInventory.SLOTS.Consumable:
			{
				Consumable c = ItemManager.Instance.GetConsumableByName(eid.itemName);
				if (c.type == Consumable.CONSUMABLE_TYPE.HeartPotion && stat == Item.ItemStat.Health)
				{
					// The (int) cast truncates, so a potion value of 2.7 adds 2.
					retval += (int)c.val;
				}
				if (c.type == Consumable.CONSUMABLE_TYPE.ArmorPotion && stat == Item.ItemStat.Armor)
				{
					retval += (int)c.val;
				}
				if (c.type == Consumable.CONSUMABLE_TYPE.DamagePotion && stat == Item.ItemStat.Damage)
				{
					retval += (int)c.val;
				}
				break;
			}
			default:
				break;
			}
		}

		// For spell slots, the summed equipment value is discarded and replaced by the saved
		// value.
		if (stat == Item.ItemStat.SpellSlots)
		{
			retval = SaveSystem.Instance.spellSlots;
		}
		
		return retval;
	}
	
	/// <summary>
	/// Returns the value of the first shield potion in the list, or 0 when none is equipped.
	/// </summary>
	public static float GetShieldReductionAmount ( List<EquippedItemData> equippedItems )
	{
		foreach (EquippedItemData eid in equippedItems)
		{
			switch (eid.slot)
			{
			case CharacterInventory.SLOTS.Consumable:
			{
				Consumable c = ItemManager.Instance.GetConsumableByName(eid.itemName);
				if (c.type == Consumable.CONSUMABLE_TYPE.ShieldPotion)
				{
					return c.val;
				}
				break;
			}
			default:
				break;
			}

		}
		
		return 0;
	}

	/// <summary>
	/// Returns the first weapon-slot entry; later weapon entries are never looked at.
	/// </summary>
	public Weapon GetWeapon ( List<EquippedItemData> equippedItems )
	{
		foreach (EquippedItemData eid in equippedItems)
		{
			switch (eid.slot)
			{
			case CharacterInventory.SLOTS.Weapon:
			{
				return ItemManager.Instance.GetWeaponByName(eid.itemName);
			}
			default:
				break;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns "" when no weapon is equipped.
	/// </summary>
	public string GetAttackSound ( List<EquippedItemData> equippedItems )
	{
		foreach (EquippedItemData eid in equippedItems)
		{
			switch (eid.slot)
			{
			case CharacterInventory.SLOTS.Weapon:
			{
				Weapon w = ItemManager.Instance.GetWeaponByName(eid.itemName);
				return w.attackSound;
			}
			default:
				break;
			}
		}
		
		return "";
	}

	public float GetArmorModifiers ( List<EquippedItemData> equippedItems ) 
	{
		float retval = 0;
		
		foreach (EquippedItemData eid in equippedItems)
		{
			if (eid.slot == CharacterInventory.SLOTS.Consumable)
			{
				Consumable consumable = ItemManager.Instance.GetConsumableByName(eid.itemName);
				if (consumable.type == Consumable.CONSUMABLE_TYPE.ArmorPotion)
				{
					retval += consumable.val;
				}
			}
		}
		
		return retval;
	}

	public string GetAttackFX ( List<EquippedItemData> equippedItems )
	{			
		foreach (EquippedItemData eid in equippedItems)
		{
			switch (eid.slot)
			{
			case CharacterInventory.SLOTS.Weapon:
			{
				Weapon w = ItemManager.Instance.GetWeaponByName(eid.itemName);
				return w.attackFX;
			}
			default:
				break;
			}
		}
		
		return "";
	}

	/// <summary>
	/// A helmet name with no catalogue entry is skipped, and the search goes on to any later helmet
	/// entry.
	/// </summary>
	public string GetHeadBustTexture ( List<EquippedItemData> equippedItems )
	{		
		
		foreach (EquippedItemData eid in equippedItems)
		{
			switch (eid.slot)
			{
			case CharacterInventory.SLOTS.Helmet:
			{
				Helmet w = ItemManager.Instance.GetHelmetByName(eid.itemName);
				if (w != null)
				{
					return w.headBustTexture;
				}
				break;
			}
			default:
				break;
			}
		}
		
		return "";
	}

	public float GetNumSpellPoints ( List<EquippedItemData> equippedItems )
	{
		
		float retval = 0;
		
		foreach (EquippedItemData eid in equippedItems)
		{
			switch (eid.slot)
			{
			case CharacterInventory.SLOTS.Leg:
			{
				Leg l = ItemManager.Instance.GetLegByName(eid.itemName);
				retval += l.spellPoints;
				break;
			}
			default:
				break;
			}
		}
		
		return retval;
	}

	/// <summary>
	/// Does nothing without a shield; each call replaces the previous effect instance, placed 5
	/// units lower on z than the shield.
	/// </summary>
	public void PlayShieldBreakFX ()
	{
		if (shield != null)
		{
			if (sfx != null)
			{
				Destroy(sfx);
			}
			
			sfx = Instantiate(shieldBreakFxGameObj) as GameObject;

			Transform t = shield.transform;
			if (t != null)
			{
				sfx.transform.position = new Vector3(t.position.x, t.position.y, t.position.z - 5.0f);
			}
		}
	}

	/// <summary>
	/// Toggles every renderer under the shield, children included, not just the root renderer used
	/// while loading.
	/// </summary>
	public void SetShieldVisible ( bool val )
	{
		if (shield != null)
		{
			Renderer[] rend = shield.GetComponentsInChildren<Renderer>();

			foreach (Renderer r in rend)
			{
				r.enabled = val;
			}
		}
	}
}
