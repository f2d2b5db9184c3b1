using UnityEngine;

/// <summary>
/// On a weapon, shield or sheath model: loads its texture onto its renderer, then tells the
/// caller; scales the model relative to the prefab's own scale.
/// </summary>
public class WeaponCustomizationComponent : MonoBehaviour
{
	private CharacterCustomizationComponent.EquipmentLoadedCallback loadedCb;
	private Vector3 baseScale;

	void Awake()
	{
		baseScale = transform.localScale;
	}

	public void SetTexture(string textureName, CharacterCustomizationComponent.EquipmentLoadedCallback cb)
	{
		loadedCb = cb;
		AssetManager.Instance.LoadAsset("Character Textures/" + textureName, TextureLoadedCb, "texture");
	}

	public void TextureLoadedCb(Object o, string identifier)
	{
		renderer.material.mainTexture = o as Texture;
		if (loadedCb != null)
		{
			loadedCb();
		}
	}

	public void SetScale(float scale)
	{
		transform.localScale = baseScale * scale;
	}
}
