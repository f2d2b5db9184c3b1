using UnityEngine;

/// <summary>
/// Close button on the map; pressing it closes the overworld map through MapLoadManager.
/// </summary>
public class OverworldCloseButton : MonoBehaviour 
{
	// textures to display depending on if we're down or in normal state
	public string normalTexture = "NewMap/Textures/pathNode";
	public string pressedTexture = "NewMap/Textures/pathNode_Touch";
	
	private Texture _normalTexture;
	private Texture _pressedTexture;
	
	/// <summary>
	/// An empty path counts as loaded and leaves that texture null.
	/// </summary>
	private bool _normalTextureLoaded = false;
	private bool _pressedTextureLoaded = false;

	private bool down = false; // if the button is being held down (to show the down texture)
	private bool prevDown = false;
	private int tapCt;
	private bool tapped;
	private bool activeToClick;		// if the button is active
	private MapLoadManager mapLoadManager; // the map load manager control
	// the camera used to determine if we touched the button
	private Camera cam;
	
	private void Start() 
	{
		if (!string.IsNullOrEmpty(pressedTexture))
		{
			AssetManager.Instance.LoadAsset(pressedTexture, new AssetManager.AssetDownloadedCallback(AssetLoadedCb), "pressed");
		}
		else 
		{
			_pressedTextureLoaded = true;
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
	}
	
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
	}
	
	/// <summary>
	/// Unlike the map nodes, this has only pressed and normal states.
	/// </summary>
	private void SetTexture()
	{
		if (down) 
		{
			// if we are down, show our down texture
			gameObject.renderer.material.mainTexture = _pressedTexture;
		} 
		else 
		{
			// otherwise show our normal texture
			gameObject.renderer.material.mainTexture = _normalTexture;
		}
	}
	
	private void Update() 
	{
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
			
			if (activeToClick) 
			{
				// taps
				if (Input.touchCount == 1)
				{
					// A tap counts only if it begins and ends without a Moved phase, so a drag
					// never closes the map.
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
				down = false;
				if (Input.touchCount == 1) 
				{
					// cam is used without a null check, so it must be found before input is read.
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
				
				// if we touched this button and the touch has ended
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
								// then press the button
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
			else if (down) 
			{
				// Clears a leftover pressed look when the button becomes inactive during a touch.
				down = false;
				SetTexture();
			}
		}
	}
	
	private bool IsLoaded() 
	{
		return (_normalTextureLoaded && _pressedTextureLoaded);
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
			mapLoadManager.CloseOverworldMap();
		}
	}
	
	// set if the button should allow clicks
	public void SetButtonActive(bool val) 
	{
		activeToClick = val;
	}
	
	// checks status and updates accordingly
	public void UpdateButtonStatus() 
	{
		SetTexture();
	}
}
