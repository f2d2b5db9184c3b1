using UnityEngine;

/// <summary>
/// Map node button whose texture follows its state: disabled or pending unlock wins over pressed,
/// and pressed wins over selected or normal.
/// </summary>
public class OverworldButton : MonoBehaviour 
{
	// textures to display depending on if we're down, disabled, selected, or normal state
	public string normalTexture = "NewMap/Textures/pathNode";
	public string disabledTexture = "NewMap/Textures/pathNode_Locked";
	public string selectedTexture = "NewMap/Textures/pathNode_Completed";
	public string pressedTexture = "NewMap/Textures/pathNode_Touch";
	
	private Texture _normalTexture;
	private Texture _pressedTexture;
	private Texture _disabledTexture;
	private Texture _selectedTexture;
	
	/// <summary>
	/// Each flag turns true when its texture arrives or when its path is empty, so an empty path
	/// counts as loaded and leaves that state's texture null.
	/// </summary>
	private bool _normalTextureLoaded = false;
	private bool _pressedTextureLoaded = false;
	private bool _disabledTextureLoaded = false;
	private bool _selectedTextureLoaded = false;
	
	// fx to play when unlock this node
	public string unlockFX = string.Empty;
	
	public MapManager.MAPS mapRealm; // which map this button represents
	
	/// <summary>
	/// True while the save marks this map PendingUnlock; it shows the disabled texture until Unlock
	/// runs.
	/// </summary>
	private bool tempLocked = false;	// for playing the lock animation
	private bool down = false; // if the button is being held down (to show the down texture)
	private bool prevDown = false;
	private int tapCt;
	private bool tapped;
	private bool disabled = false;	// if this map has not been unlocked
	private bool selected = false;	// if this is the same as the current realm
	private bool activeToClick;		// if the button is active
	private MapLoadManager mapLoadManager; // the map load manager control
	public bool pressable = true;		// if this button is pressable (for the tomb of darkness)
	// the camera used to determine if we touched the button
	private Camera cam;
	
	private void Start() 
	{
		if (!string.IsNullOrEmpty(pressedTexture))
		{
			// The identifier passed here must match a branch in AssetLoadedCb, or that flag never
			// turns true and Update never handles input.
			AssetManager.Instance.LoadAsset(pressedTexture, new AssetManager.AssetDownloadedCallback(AssetLoadedCb), "pressed");
		}
		else 
		{
			_pressedTextureLoaded = true;
		}
		
		if (!string.IsNullOrEmpty(selectedTexture)) 
		{
			AssetManager.Instance.LoadAsset(selectedTexture, new AssetManager.AssetDownloadedCallback(AssetLoadedCb), "selected");
		}
		else 
		{
			_selectedTextureLoaded = true;
		}
		
		if (!string.IsNullOrEmpty(disabledTexture)) 
		{
			AssetManager.Instance.LoadAsset(disabledTexture, new AssetManager.AssetDownloadedCallback(AssetLoadedCb), "disabled");
		} 
		else 
		{
			_disabledTextureLoaded = true;
		}
		
		if (!string.IsNullOrEmpty(normalTexture)) 
		{
			AssetManager.Instance.LoadAsset(normalTexture, new AssetManager.AssetDownloadedCallback(AssetLoadedCb), "normal");
		} 
		else 
		{
			_normalTextureLoaded = true;
		}
		
		if (cam == null) 
		{
			GameObject g = GameObject.Find("Overworld Camera");
			if (g != null) 
			{
				cam = g.GetComponent<Camera>();
			}
		}
		
		// check if we have unlocked and/or played this level yet
		disabled = !SaveSystem.Instance.IsMapUnlocked(mapRealm);
		// Only one node shows the selected texture: the one whose realm equals the saved current
		// map.
		selected = mapRealm == SaveSystem.Instance.curMap;
		tempLocked = (SaveSystem.Instance.GetOverworldLockStatus(mapRealm) == SaveSystem.OverworldLockStatus.PendingUnlock);
	}
	
	/// <summary>
	/// Runs once per requested texture; unknown identifiers are ignored. A non-Texture asset is
	/// stored as null but still counts as loaded.
	/// </summary>
	public void AssetLoadedCb(Object o, string identifier) 
	{
		if (identifier == "normal") 
		{
			_normalTexture = o as Texture;
			_normalTextureLoaded = true;
			SetTexture();
		} 
		else if (identifier == "pressed") 
		{
			_pressedTexture = o as Texture;
			_pressedTextureLoaded = true;
			SetTexture();
		} 
		else if (identifier == "disabled") 
		{
			_disabledTexture = o as Texture;
			_disabledTextureLoaded = true;
			SetTexture();
		} 
		else if (identifier =="selected") 
		{
			_selectedTexture = o as Texture;
			_selectedTextureLoaded = true;
			SetTexture();
		}
	}
	
	/// <summary>
	/// A texture that has not arrived yet is applied as null; each later callback calls this again.
	/// </summary>
	private void SetTexture()
	{
		if (disabled || tempLocked) 
		{
			// if the button has not been unlocked, show our disabled state
			gameObject.renderer.material.mainTexture = _disabledTexture;
		} 
		else if (down) 
		{
			// if we are down, show our down texture
			gameObject.renderer.material.mainTexture = _pressedTexture;
		} 
		else 
		{
			// otherwise we are either selected or not 
			gameObject.renderer.material.mainTexture = (selected) ? _selectedTexture : _normalTexture;
		}
	}
	
	private void Update() 
	{
		// Input is ignored until all four textures have loaded or been skipped.
		if (IsLoaded()) 
		{
			// Find the camera if we don't have it yet, this can happen when the button is before the MapLoadManager and CompletedMapPopupDialog creates it
			if (cam == null) 
			{
				GameObject g = GameObject.Find("Overworld Camera");
				if (g != null) 
				{
					cam = g.GetComponent<Camera>();
				}
			}
			
			// check if the overworld button is active to be clicked
			if (pressable && activeToClick && !disabled) 
			{
				// taps
				if (Input.touchCount == 1)
				{
					// A tap counts only if it begins and ends without a Moved phase, so a drag
					// across the map never opens a realm.
					if (Input.GetTouch(0).phase == TouchPhase.Began)
					{	
						tapped = true;
					}
				}
				
				if (Input.touchCount == 1)
				{
					if (Input.GetTouch(0).phase == TouchPhase.Moved)
					{
						tapped = false;
					}
				}
				
				// check if we are down and update texture if we are touching
				prevDown = down;
				// down is rebuilt every frame from a raycast, so lifting the finger or sliding off
				// the node clears the pressed look.
				down = false;
				if (Input.touchCount == 1) 
				{
					// Input.mousePosition is used for the ray; cam must already be found, since it
					// is used without a null check.
					Ray ray = cam.ScreenPointToRay(Input.mousePosition);
					RaycastHit hit = new RaycastHit();
				
					if (Physics.Raycast(ray, out hit)) 
					{
						if (hit.transform.gameObject == gameObject)
						{
							down = true;
						}
					}	
				}
				
				// if we touched this map and the touch has ended
				if (Input.touchCount == 1) 
				{	
					if (Input.GetTouch(0).phase == TouchPhase.Ended && tapped)
					{	
						tapped = false;
						Ray ray = cam.ScreenPointToRay(Input.mousePosition);
						RaycastHit hit = new RaycastHit();
				
						if (Physics.Raycast(ray, out hit))
						{
							if (hit.transform.gameObject == gameObject) 
							{
								// then open this realm map
								ButtonPressed();
							}
						}	
					}	
				}
				
				// we need to change to the touch texture if we are touching this button
				if (prevDown != down) 
				{
					// The texture is set only when down changes, not every frame.
					SetTexture();
				}
			}
		}
	}
	
	private bool IsLoaded() 
	{
		return (_normalTextureLoaded && _pressedTextureLoaded && _selectedTextureLoaded && _disabledTextureLoaded);
	}
	private void ButtonPressed() 
	{
		// search for the map load manager if we don't have it
		if (mapLoadManager == null) 
		{
			GameObject g = GameObject.Find("MapLoadManager");
			if(g != null) 
			{
				mapLoadManager = g.GetComponent<MapLoadManager>();
			}
		}
		
		// if we found it
		if (mapLoadManager != null) 
		{
			// Tapping the current realm only closes the map, since nothing new has to load.
			if (selected) 
			{
				// if this is the current map, close the world map since we don't need to load anything new
				mapLoadManager.CloseOverworldMap();
			}
			else 
			{
				// otherwise, load the level for this realm
				mapLoadManager.OverworldButtonPressed(mapRealm);
			}
		}
	}
	
	// set if the button should allow clicks
	public void SetButtonActive(bool val) 
	{
		activeToClick = val;
		// An inactive button takes no touches, so it drops any pressed look (callers then call
		// UpdateButtonStatus).
		if (!val)
			down = false;
	}
	
	// checks status and updates accordingly
	public void UpdateButtonStatus() 
	{
		disabled = !SaveSystem.Instance.IsMapUnlocked(mapRealm);
		selected = mapRealm == SaveSystem.Instance.curMap;
		
		SetTexture();
	}
	
	// Play the unlock sequence if this one is still locked
	public void Unlock() 
	{	
		// Only runs while the node is pending unlock, so a second call does nothing and the save
		// is written once.
		if (tempLocked) 
		{
			SaveSystem.Instance.SetOverworldLockStatus(mapRealm, SaveSystem.OverworldLockStatus.Standard);
			tempLocked = false;
			SetTexture();
			
			// Unlocking the Joker realm cancels the camera's auto close so the map stays open and
			// clickable.
			if (mapRealm == MapManager.MAPS.Joker) 
			{
				GameObject g = GameObject.Find("Overworld Camera");
				if (g != null) 
				{
					OverworldCamera oCam = g.GetComponent<OverworldCamera>();
					if (oCam != null) 
					{
						oCam.DontAutoCloseMap();
					}
				}	
			}
		}
	}
}
