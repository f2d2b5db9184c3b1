using UnityEngine;

// Controls the overworld camera moving on/off screen
public class OverworldCamera : MonoBehaviour 
{
	/// <summary>
	/// Phases that follow an animation-only open: wait, unlock nodes, wait, then close.
	/// </summary>
	enum AnimateState 
	{
		InitialDelay = 0,
		FXPlay,
		Cooldown
	}
	
	private Vector3 offPos = Vector3.zero;		// offscreen position
	private Vector3 onPos = Vector3.zero;		// position to have the map on screen
	private Vector3 toPos = Vector3.zero;		// used to store the desired position during a move
	private Vector3 fromPos = Vector3.zero;		// used to store the original position during a move
	
	/// <summary>
	/// With the map at y = 5, the camera rests at y = -5 off screen and y = 5.4 on screen, always
	/// 10 units in front on z.
	/// </summary>
	public const float CameraOffYOffset = -10f;		// off screen offset from the map
	public const float CameraOnYOffset = 0.4f;		// on screen offset from the map
	public const float CameraXOffset = 0f;
	public const float CameraZOffset = -10f;
	
	public const float MoveTime = 0.5f;		// time to move position
	
	private bool moving = false;				// if this camera is moving
	private float timeLeftToMove = 0f;			// time left to move
	
	private bool onScreen = false;				// if this camera is on screen
	
	// callback to be notified after a move is done
	public delegate void PopupMoveOverDelegate(bool OnScreen);
	private PopupMoveOverDelegate popupMoveOverCb = null;
	
	private GameObject overworldMap;		// the current overworld map	
	
	/// <summary>
	/// Set by OpenOverworldPopup(animate: true); buttons stay unclickable and the map closes itself
	/// after the unlock sequence.
	/// </summary>
	private bool animationOnly = false;		// if this open/close is from colkar
	
	private float animateTimer;				// timer for killing animated open/close
	private const float InitialDelayTime = 1.5f;
	private const float FXPlayTime = 0f;
	private const float CooldownTime = 1.5f;
	private AnimateState curAnimState;		// state the animation is in
	
	// Have to look for the overworld map on startup
	private void Start () 
	{
		onScreen = false;
		
		// looking for the map
		overworldMap = GameObject.Find("overworldMap");
		
		if (overworldMap != null) 
		{
			// Stays at Vector3.zero if the map is not found yet; Update keeps searching and sets
			// both positions once it appears.
			offPos = new Vector3(overworldMap.transform.position.x, overworldMap.transform.position.y + CameraOffYOffset, (overworldMap.transform.position.z + CameraZOffset));
			onPos = new Vector3(overworldMap.transform.position.x, overworldMap.transform.position.y + CameraOnYOffset, (overworldMap.transform.position.z + CameraZOffset)); 
		}
		
		// disable rendering
		if (gameObject.camera != null) 
		{
			// Rendering stays off while off screen and turns on only while opening or shown.
			gameObject.camera.enabled = false;
		}
		// set to offscreen position
		transform.position = offPos;
	}
	
	private void Update() 
	{
		if (overworldMap == null) 
		{
			overworldMap = GameObject.Find("overworldMap");
			
			if (overworldMap != null) 
			{
				offPos = new Vector3(overworldMap.transform.position.x, overworldMap.transform.position.y + CameraOffYOffset, (overworldMap.transform.position.z + CameraZOffset));
				onPos = new Vector3(overworldMap.transform.position.x, overworldMap.transform.position.y + CameraOnYOffset, (overworldMap.transform.position.z + CameraZOffset)); 
			}
		}
		
		// check if we are moving
		if (moving) 
		{
			// update the time
			timeLeftToMove -= Time.deltaTime;
			
			// check if we are done moving
			if (timeLeftToMove < 0) 
			{
				// Clamped so the lerp factor ends at exactly 1. Example: after 0.3 of 0.5 seconds
				// the factor is 0.6.
				timeLeftToMove = 0;
				moving = false;
			}
		
			// find the lerp between our two positions and where we are supposed to be
			float f = (MoveTime - timeLeftToMove) / MoveTime;
			Vector3 newPos = Vector3.Lerp(fromPos, toPos, f);
			
			// set our position
			transform.position = newPos;
			
			// check if we're done moving and need to notify
			if (moving == false) 
			{
				if (popupMoveOverCb != null) 
				{
					// Cleared after calling so each move notifies only once.
					popupMoveOverCb(onScreen);
					popupMoveOverCb = null;
				}
				
				if (gameObject.camera != null) 
				{
					// After closing the camera stops rendering; after opening it stays on.
					gameObject.camera.enabled = onScreen;
				}
				
				int i = 0;
				if (overworldMap != null) 
				{
					OverworldButton[] buttons = overworldMap.GetComponentsInChildren<OverworldButton>();
					if (buttons != null) 
					{
						for (i = 0; i < buttons.Length; i++) 
						{
							// Buttons become clickable only after a normal open has finished; they
							// stay off during the move and on animation-only opens.
							buttons[i].SetButtonActive(onScreen && !animationOnly);
						}
					}
					
					OverworldCloseButton[] cButton = overworldMap.GetComponentsInChildren<OverworldCloseButton>();
					if (cButton != null) 
					{
						for (i = 0; i < cButton.Length; i++) 
						{
							cButton[i].SetButtonActive(onScreen && !animationOnly);
							cButton[i].UpdateButtonStatus();
						}
					}
				}	
				
				if (animationOnly) 
				{
					// start to handle timings
					animateTimer = InitialDelayTime;
					// The unlock timeline starts only after the slide-in completes.
					curAnimState = AnimateState.InitialDelay;
				}
			}
		}
		// otherwise after open from colkar
		else if (animationOnly) 
		{
			animateTimer -= Time.deltaTime;
			switch (curAnimState) 
			{
				case AnimateState.InitialDelay:
					if (animateTimer <= 0) 
					{
						int i = 0;
						if (overworldMap != null) 
						{
							OverworldButton[] buttons = overworldMap.GetComponentsInChildren<OverworldButton>();
							if (buttons != null) 
							{
								for (i = 0; i < buttons.Length; i++) 
								{
									// Unlock only changes nodes that are pending, so calling it on
									// every button is fine.
									buttons[i].Unlock();
								}
							}	
						}
						
						// get ready to play fx
						animateTimer = FXPlayTime;
						// FXPlayTime is 0, so this phase passes on the next frame and the cooldown
						// starts then.
						curAnimState = AnimateState.FXPlay;						
					}
					break;
				case AnimateState.FXPlay:
					if (animateTimer <= 0) 
					{
						// get ready to auto close
						animateTimer = CooldownTime;
						curAnimState = AnimateState.Cooldown;
					}
					break;
				case AnimateState.Cooldown:
					if (animateTimer <= 0) 
					{	
						// close the overworld map
						MapLoadManager mapLoadManager = null;
						GameObject g = GameObject.Find("MapLoadManager");
						if (g != null) 
						{
							mapLoadManager = g.GetComponent<MapLoadManager>();
						}
						
						if (mapLoadManager != null) 
						{
							mapLoadManager.CloseOverworldMap();
						}
						
						// Cleared so the timeline does not run again on later frames.
						animationOnly = false;
					}
					break;
				default: 
					// close the overworld map
					MapLoadManager mapLoadManager2 = null;
					GameObject g2 = GameObject.Find("MapLoadManager");
					if (g2 != null) 
					{
						mapLoadManager2 = g2.GetComponent<MapLoadManager>();
					}
					
					if (mapLoadManager2 != null) 
					{
						mapLoadManager2.CloseOverworldMap();
					}
					
					animationOnly = false;
					break;
			}
		}
	}
	
	// For Tomb of Darkness, forcing the Joker's map to not auto close
	public void DontAutoCloseMap() 
	{
		// Stops the timeline before Cooldown, so the map is never closed automatically.
		animationOnly = false;
		
		int i = 0;
		if (overworldMap != null) 
		{
			OverworldButton[] buttons = overworldMap.GetComponentsInChildren<OverworldButton>();
			if (buttons != null) 
			{
				for (i = 0; i < buttons.Length; i++) 
				{
					buttons[i].SetButtonActive(true);
					buttons[i].UpdateButtonStatus();
				}
			}
			
			OverworldCloseButton[] cButton = overworldMap.GetComponentsInChildren<OverworldCloseButton>();
			if (cButton != null) 
			{
				for (i = 0; i < cButton.Length; i++) 
				{
					cButton[i].SetButtonActive(true);
					cButton[i].UpdateButtonStatus();
				}
			}
		}	
	}
	
	// open the world map
	public void OpenOverworldPopup(PopupMoveOverDelegate cb, bool animate = false) 
	{
		// make sure we're not already moving
		if (moving == false) 
		{
			// for the animation request
			animationOnly = animate;
			
			moving = true;
			onScreen = true;
			
			toPos = onPos;
			// Starts from the current position, so the slide length depends on where the camera
			// is.
			fromPos = transform.position;
			timeLeftToMove = MoveTime;
			
			popupMoveOverCb = cb;
			
			// make sure we're enabled
			if (gameObject.camera != null) 
			{
				// Rendering is turned on at the start of the move so the slide-in is visible.
				gameObject.camera.enabled = true;
			}
			
			// Disable all buttons
			int i = 0;
			if (overworldMap != null) 
			{
				OverworldButton[] buttons = overworldMap.GetComponentsInChildren<OverworldButton>();
				if (buttons != null) 
				{
					for (i = 0; i < buttons.Length; i++) 
					{
						// All buttons stay off while moving; Update turns them on again only when
						// the move ends on screen.
						buttons[i].SetButtonActive(false);
						buttons[i].UpdateButtonStatus();
					}
				}
				
				OverworldCloseButton[] cButton = overworldMap.GetComponentsInChildren<OverworldCloseButton>();
				if (cButton != null) 
				{
					for (i = 0; i < cButton.Length; i++) 
					{
						cButton[i].SetButtonActive(false);
						cButton[i].UpdateButtonStatus();
					}
				}
			}	
		}
	}
	
	// close the world map
	public void CloseOverworldPopup(PopupMoveOverDelegate cb) 
	{
		// make sure we're not already moving
		if (moving == false) 
		{
			moving = true;
			onScreen = false;
			
			toPos = offPos;
			fromPos = transform.position;
			timeLeftToMove = MoveTime;
			
			popupMoveOverCb = cb;
			
			// disable all buttons
			int i = 0;
			if (overworldMap != null) 
			{
				OverworldButton[] buttons = overworldMap.GetComponentsInChildren<OverworldButton>();
				if (buttons != null) 
				{
					for (i = 0; i < buttons.Length; i++) 
					{
						buttons[i].SetButtonActive(false);
						buttons[i].UpdateButtonStatus();
					}
				}
				
				OverworldCloseButton[] cButton = overworldMap.GetComponentsInChildren<OverworldCloseButton>();
				if (cButton != null) 
				{
					for (i = 0; i < cButton.Length; i++) 
					{
						cButton[i].SetButtonActive(false);
						cButton[i].UpdateButtonStatus();
					}
				}
			}	
		}
	}
	
	// get if the overworld map is on screen
	public bool IsOnScreen() 
	{
		return onScreen;
	}
}
