/*
 * Counts taps on this object, and once TimesToTap taps have landed while the map is Idle, it
 * leaves the map and opens the credits popup. Update treats a single touch that begins and ends
 * without moving as a tap, then raycasts from the screen to check whether this object was hit
 * before calling NodePressed.
 */
using UnityEngine;

public class MapCreditsNode : MonoBehaviour {
	
	public const short TimesToTap = 10;
	
	private bool tapped;
	private short timesTapped;
	
	private MapControls MapStateManager;
	// Use this for initialization
	void Start () {
		timesTapped = 0;	
	}
	
	void OnGUI()
	{
	}
	void Update () 
	{
		if(SaveSystem.Instance.mapTutorialStatus != SaveSystem.MapTutorialStatus.Complete)
		{
			return;	
		}

  		if (Input.touchCount == 1)
		{
  			if (Input.GetTouch(0).phase == TouchPhase.Began)
			{
				tapped = true;
			}
		}
  		if (Input.touchCount == 1)
		{
  			if (Input.GetTouch(0).phase == TouchPhase.Moved)
			{
				// A move between touch-down and release cancels the tap, so drags across the node
				// do not count.
				tapped = false;
			}
		}
  		if (Input.touchCount == 1)
		{
  			if (Input.GetTouch(0).phase == TouchPhase.Ended && tapped)
			{
				tapped = false;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				hit = new RaycastHit();
				if(Physics.Raycast(ray, out hit))
				{
					if(hit.transform.gameObject == this.gameObject)
					{
						NodePressed();
					}
				}
			}
		}
	
	}
	
	public void NodePressed()
    {
		// Taps made while notifications or achievements are showing are not counted.
		if(NotificationPopupManager.Instance.HasNotifications || AchievementPopupManager.Instance.IsActive())
			return;
		
		if(MapStateManager == null)
		{
			// The map's controller is looked up by tag on the first counted press and then reused.
			MapStateManager = GameObject.FindGameObjectWithTag("Map").GetComponent<MapControls>();
		}
		if(MapStateManager != null && MapStateManager.CurrentState == MapControls.MapState.Idle)
		{
			timesTapped++;
			
			SoundManager.Instance.PlaySound("BJ_ButtonPress", false, null, false);
			
			// timesTapped is never reset, so every later Idle tap also opens the credits.
			if(timesTapped >= TimesToTap)
			{
				MapManager.Instance.LeavingMap();
				// As on the Options route the map holds still under the credits; closing them brings
				// Options back, whose Close lets the map move again.
				MapManager.Instance.DisableMapControls(true);
				OptionsCreditsPopupManager.Instance.Show();
			}
		}
	}
	
	public void Cleanup()
	{
	}
}
