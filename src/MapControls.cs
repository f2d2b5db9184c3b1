/*
 * Moves the main orthographic camera over a map. A one-finger drag pans it, and a two-finger pinch
 * changes its orthographicSize between ScaleMin and ScaleMax. Scripted calls animate it toward a
 * node over ZoomTime seconds. Update handles touches each frame, but only once the map tutorial is
 * complete, the state is Idle, controls are enabled and no quit is in progress. Limits come from
 * MapEdge children through SetBoundaries and SetBounds, and ClampCameraToBounds pushes the visible
 * area back inside them after most moves. The moving and zooming flags keep a drag and a pinch
 * from mixing until every finger lifts.
 */
using UnityEngine;

public class MapControls : MonoBehaviour
{
	public enum MapState
	{
		Idle,
		Alert,
		Busy,
		MapSwitching
	}
	
	public const float zoomSpeed = 0.01f;
	public const float autoCenterSpeed = 7.5f;
	public const float dragSpeed = 0.2f;
	public const float ScaleMax = 5.5f;
	public const float ScaleMin = 3.5f;
	
	public const float CamOffset = -10.0f;
	
	const float swipeLeniency = 25.0f;

	const float dragScreenPageTriggerFactor = 0.25f;
	const float swipeDistance = 0.075f;
	const float timeToSwipe = 0.2f;
	const float ZoomTime = 0.75f;

	//this stuff is for zooming and where to zoom in on
	public MapState CurrentState = MapState.Idle;
	/// <summary>
	/// The limits start unbounded, so ClampCameraToBounds leaves the camera alone until
	/// SetBoundaries or SetBounds supplies real edges.
	/// </summary>
	private float minX = float.MinValue;
	private float maxX = float.MaxValue;
	private float minY = float.MinValue;
	private float maxY = float.MaxValue;
	/// <summary>
	/// This is a map-local point under the pinch midpoint, captured once when a zoom-in begins; the
	/// camera is drawn toward its world position as the size shrinks.
	/// </summary>
	private Vector3 zoomInPoint = new Vector3(0.0F,0.0F,0.0F);
	private float previousDistance;
	private float additionalScale;
	private float distance;
	private bool zoomingOut = false;
	private bool zoomingIn = false;
	private Vector3 zoomingOutStartPos;
	private Vector3 vectorCopy;
	/// <summary>
	/// This is the size range left when the current pinch direction began, ScaleMax minus size for
	/// zoom-out or size minus ScaleMin for zoom-in, and it is the denominator for zoom progress.
	/// </summary>
	private float startScale;
	
	private float curMag;
	private float scalar;
	private Vector3 blWorld;
	private Vector3 trWorld;
	private Vector3 cenWorld;
	private float CenXDiff;
	private float CenYDiff;
	
	//for movement
	private Vector2 screenHitPosition = Vector2.zero;
	private Vector3 cameraInitialPosition = Vector3.zero;
	/// <summary>
	/// These viewport corners and centre are turned into world points to find the visible edges and
	/// the half-width and half-height of the view.
	/// </summary>
	private Vector3 bottomLeft = new Vector3(0.0f, 0.0f, 0.0f);
	private Vector3 topRight = new Vector3(1.0f, 1.0f, 0.0f);
	private Vector3 center = new Vector3(0.5f, 0.5f, 0.0f);
	private bool controlsEnabled;
	private bool zooming;	
	private bool moving;
	
	private Vector3 targetPos = Vector3.zero;
	private float targetZoom;
	
	private Vector3 initialPos = Vector3.zero;
	private float initialZoom;
	
	private float zoomingTime;
	private bool initZooming;

	// Use this for initialization
	void Start ()
	{
		
	}

	public void FullyZoomAndFocusOnPlayer()
	{
		// The size is set at once with no animation; for example, an initialMapZoom of 0.5 gives
		// 3.5 + 2 * 0.5 = 4.5.
		Camera.main.orthographicSize = ScaleMin + 2 * TuneMenu.Instance.initialMapZoom;
		// If no child is named for the last available node, only the size changes.
		Transform playerSearch = this.transform.Search("Node-" + SaveSystem.Instance.GetLastAvailableNode(SaveSystem.Instance.curMap));
		if(playerSearch != null)
		{
			Camera.main.transform.position = new Vector3(playerSearch.position.x, playerSearch.position.y, CamOffset);
			// Clamping follows the move because a larger view can cross the map edges.
			ClampCameraToBounds();
		}
	}
	
	public void FocusOnNode(string node, bool panToNode)
	{
		Transform nodeSearch = this.transform.Search("Node-" + node);
		if(nodeSearch != null)
		{
			targetPos = new Vector3(nodeSearch.position.x, nodeSearch.position.y,
				CamOffset);
			
			if(panToNode)
			{
				// Target and start size are equal, so the animated move in Update only pans.
				targetZoom = initialZoom = Camera.main.orthographicSize;
				zoomingTime = ZoomTime;
				initialPos = Camera.main.transform.position;
				
				// Update carries out the move over ZoomTime seconds, but only on frames that pass
				// its gate checks.
				initZooming = true;
			}
			else
			{
				Camera.main.transform.position = targetPos;
				ClampCameraToBounds();	
			}
				
		}
	}
	
	public void QueueToZoomOnPlayer()
	{
		initialZoom = Camera.main.orthographicSize;
		targetZoom = ScaleMin + 2 * TuneMenu.Instance.initialMapZoom;
		zoomingTime = ZoomTime;
		
		// Unlike FullyZoomAndFocusOnPlayer, this uses curMapNode and animates; if the node is
		// missing, the position stays put and only the size animates.
		Transform playerSearch = this.transform.Search("Node-" + SaveSystem.Instance.curMapNode);
		if(playerSearch != null)
		{
			targetPos = new Vector3(playerSearch.position.x, playerSearch.position.y,
				CamOffset);
			initialPos = Camera.main.transform.position;
		}
		else
		{
			targetPos = initialPos = Camera.main.transform.position;	
		}
		initZooming = true;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(SaveSystem.Instance.mapTutorialStatus != SaveSystem.MapTutorialStatus.Complete)
		{
			return;	
		}

		if(CurrentState != MapState.Idle || !controlsEnabled)
			return;
		
		if(QuitPopupManager.quitting)
			return;

		if(initZooming)
		{
			zoomingTime -= Time.deltaTime;
			zoomingTime = Mathf.Min(Mathf.Max(0.0f,zoomingTime),ZoomTime);
			
			// With ZoomTime 0.75 and 0.25 s left, percComplete is 1 - 0.25/0.75 ≈ 0.667, so size
			// and position sit two thirds of the way from start to target, interpolated linearly.
			float percComplete = 1.0f - Mathf.Min(1.0f,Mathf.Max(0.0f,zoomingTime/(ZoomTime)));
			float newZoom = percComplete*(targetZoom - initialZoom) + initialZoom;
			
			Vector3 newPos = Vector3.Lerp(initialPos, targetPos, percComplete);
			
			Camera.main.transform.position = newPos;
			Camera.main.orthographicSize = newZoom;
			ClampCameraToBounds();
			
			if(percComplete >= 1.0f)
			{
				initZooming = false; 
			}
		}
		
		// The animated move and touch handling can both run in the same frame.
		if (Input.touchCount == 1)
		{
  			if (Input.GetTouch(0).phase == TouchPhase.Began)
			{
				// The touch-down screen point and camera position become the anchor the drag is
				// measured from.
				screenHitPosition = Input.GetTouch(0).position;
				cameraInitialPosition = Camera.main.transform.position;	
			}
		}
		// On a new second finger only the finger distance is recorded as the baseline; an active
		// drag blocks pinching.
		if (Input.touchCount == 2 && (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began))
		{
			if(moving)
				return;
			zooming = true;
			previousDistance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
		}
		else if (Input.touchCount == 2 && (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved))
		{
			if(moving)
				return;
			zooming = true;
			float prevMag = Camera.main.orthographicSize;
			// Store both touches.
			var touchOne = Input.GetTouch(0).position;
			var touchTwo = Input.GetTouch(1).position;
			
			distance = Vector2.Distance(touchOne, touchTwo);
			// Fingers closing give a positive value and a larger size, which zooms out; fingers
			// spreading 100 pixels give -100 * 0.01 = -1 size units.
			additionalScale = (previousDistance - distance) * zoomSpeed;
			
			float mag = Camera.main.orthographicSize + additionalScale;  
			Vector2 midPoint = touchOne + touchTwo;

			midPoint.Scale(new Vector2(0.5f, 0.5f));
			if(mag > ScaleMax)
				mag = ScaleMax;
			if(mag < ScaleMin)
				mag = ScaleMin;
			bool needsClamping = false;
			// needsClamping is set only when the clamped size really changed, so a pinch held at
			// ScaleMin or ScaleMax does not shift the camera.
			if(mag != prevMag)
			{
				Camera.main.orthographicSize = mag;
				needsClamping = true;
				Debug.Log("scale: " + additionalScale + "\nzoom: " + mag);
			}
			//set prev to current
			previousDistance = distance;
			
			float currentSize = Camera.main.orthographicSize;

			if(prevMag < currentSize)
			{
				zoomingIn = false;
				
				if(zoomingOut == false)
				{
					zoomingOut = true;
					zoomingOutStartPos = Camera.main.transform.position;
					// If size went from 4.0 to 4.5, startScale is 1.0 and scalar is 0; at 5.0
					// scalar is 0.5; at ScaleMax it is 1.
					startScale = ScaleMax - mag;
				}
				
				scalar = 1 - (ScaleMax - mag)/startScale;
				
				if(needsClamping)
				{
					// If this frame already hit ScaleMax, startScale is 0 and scalar is 0/0 = NaN,
					// so the repositioning is skipped.
					if(float.IsNaN(scalar) == false && float.IsInfinity(scalar) == false)
					{
						Vector3 newPos = new Vector3(0.0f,0.0f,CamOffset);
						float scale = Mathf.Max(0.0f,scalar);
						// The camera is placed the fraction scalar along the line from where the
						// zoom-out began to the world origin, reaching the origin at full
						// zoom-out.
						Vector3 tarPos = Vector3.MoveTowards(zoomingOutStartPos, newPos, Vector3.Distance(zoomingOutStartPos, newPos) * scale);
						tarPos.z = CamOffset;
						Camera.main.transform.position = tarPos;
						ClampCameraToBounds();
					}
				}

			}
			else if(prevMag > currentSize)
			{
				zoomingOut = false;
				
				if(zoomingIn == false)
				{
					Vector2 vecDifference = touchOne - touchTwo;
					vecDifference.Scale(new Vector2(0.5f, 0.5f));
					vecDifference = vecDifference + touchTwo;
					// For example, a size of 5.0 after this frame gives startScale 1.5.
					startScale = currentSize - ScaleMin;
					zoomingIn = true;
					
					if(gameObject.collider != null)
					{
						Ray ray = Camera.main.ScreenPointToRay(midPoint);
						RaycastHit hitInfo;
						// If there is no collider or the ray misses, zoomInPoint keeps its earlier
						// value.
						if(gameObject.collider.Raycast(ray, out hitInfo, 10000.0F))
						{
							Vector3 startPoint = hitInfo.point;
							zoomInPoint = hitInfo.transform.worldToLocalMatrix.MultiplyPoint(startPoint);
							zoomInPoint.z = CamOffset;	
						}
					}
				}
			

				// With startScale 1.5 and size 4.25, curMag is 1 - 0.75/1.5 = 0.5.
				curMag = 1 - (currentSize - ScaleMin)/startScale;
				
				if(needsClamping)
				{
					if(float.IsNaN(curMag) == false && float.IsInfinity(curMag) == false)
					{
						Vector3 zoomIn = zoomInPoint;
						zoomIn = gameObject.transform.TransformPoint(zoomIn);
						zoomIn.z = CamOffset;
						float scale = Mathf.Max(0.0f,curMag);
						// Unlike zoom-out, this steps from the current camera position by curMag
						// of the remaining distance, so the approach builds up over frames.
						Vector3 tarPos = Vector3.MoveTowards(Camera.main.transform.position, zoomIn, Vector3.Distance(Camera.main.transform.position, zoomIn) * scale);
						tarPos.z = CamOffset;
						Camera.main.transform.position = tarPos;
						ClampCameraToBounds();
					}
				}

			}
		}
		else if (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Moved)
		{
			// Once a pinch has started, dragging is ignored until all fingers lift.
			if(zooming)
				return;
			moving = true;
			zoomingIn = false;
			zoomingOut = false;
			
		    var dragPos = Camera.main.ScreenToWorldPoint( Input.GetTouch(0).position ) - Camera.main.ScreenToWorldPoint( screenHitPosition );
		    // The offset is negated so the map follows the finger: dragging right moves the camera
		    // left.
		    dragPos*=-1;
		    var tPos = cameraInitialPosition + dragPos;
			tPos.z = CamOffset;
		    Camera.main.transform.position = tPos;
			ClampCameraToBounds();
		}
		else if (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Ended)
		{
			if(zooming)
				return;
			cameraInitialPosition = Vector3.zero;
			screenHitPosition = Vector2.zero;
		}
		else 
		{
			zoomingIn = false;
			zoomingOut = false;
			
			// With no fingers down the flags clear, and if the view is at least as wide as the
			// bounds, the camera snaps to the origin instead of being clamped.
			if (Input.touchCount == 0)
			{
				//reset variables
				moving = zooming = false;
				blWorld = Camera.main.ViewportToWorldPoint(bottomLeft);
				trWorld = Camera.main.ViewportToWorldPoint(topRight);
				cenWorld = Camera.main.ViewportToWorldPoint(center);
				CenXDiff = cenWorld.x - blWorld.x;
				CenYDiff = cenWorld.y - blWorld.y;
				
				
				if(2*CenXDiff >= maxX - minX)
				{
					Camera.main.transform.position = new Vector3(0,0,CamOffset);
				}
			}
		}
	}
	public void RestrictMove(string dir)
	{
	}
	
	public void UnRestrictMove(string dir)
	{
	}
	
	/// <summary>
	/// Left and right set only x, top and bottom set only y, and any other string is ignored.
	/// </summary>
	public void SetBounds(string dir, Vector3 boundLocation)
	{
		if(dir == "top")
		{
			maxY = boundLocation.y;
		}
		if(dir == "bottom")
		{
			minY = boundLocation.y;
		}
		if(dir == "left")
		{
			minX = boundLocation.x;
		}
		if(dir == "right")
		{
			maxX = boundLocation.x;
		}
	}
	
	void ClampCameraToBounds()
	{
		blWorld = Camera.main.ViewportToWorldPoint(bottomLeft);
		trWorld = Camera.main.ViewportToWorldPoint(topRight);
		cenWorld = Camera.main.ViewportToWorldPoint(center);
		CenXDiff = cenWorld.x - blWorld.x;
		CenYDiff = cenWorld.y - blWorld.y;
		
		// Left is checked before right and bottom before top, so when the view is larger than the
		// bounds, the right and top results win; for example, with minX -10, half-width 3 and
		// camera x -8, the left edge -11 moves the camera to -7.
		if(blWorld.x < minX)//if it's too far to the left
		{
			//set the map back
			Camera.main.transform.position = new Vector3(minX + CenXDiff, Camera.main.transform.position.y, CamOffset);
		}
		if(trWorld.x > maxX)//if it's too far to the right
		{
			//set the map back
			Camera.main.transform.position = new Vector3(maxX - CenXDiff, Camera.main.transform.position.y, CamOffset);
		}
		if(blWorld.y < minY)//if it's too far to the bottom
		{
			//set the map back
			Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, minY + CenYDiff, CamOffset);
		}
		if(trWorld.y > maxY)//if it's too far to the top
		{
			//set the map back
			Camera.main.transform.position = new Vector3(Camera.main.transform.position.x , maxY - CenYDiff, CamOffset);
		}
	}
	
	void OnDisable()
	{
		MapNode[] nodes = FindObjectsOfType(typeof(MapNode)) as MapNode[];
		foreach(MapNode node in nodes)
		{
			// This gives each active MapNode found in the scene a chance to release what it holds
			// when the map is disabled.
			node.Cleanup();
		}	
	}
	
	
	
	public void DisplayAlert(string message)
	{
		CurrentState = MapState.Alert;
		CurrentState = MapState.Idle;
	}
	
	public void SetControls(bool enabled)
	{
		controlsEnabled = enabled;	
	}
	
	public void SetBoundaries()
	{
		MapEdge[] edges = gameObject.GetComponentsInChildren<MapEdge>();
		
		// The limits are inverted so each edge overwrites its side; when several edges share a
		// side, the last one read wins.
		minX =  float.MaxValue;
		maxX = float.MinValue;
		minY =  float.MaxValue;
		maxY = float.MinValue;
		
		foreach(MapEdge edge in edges)
		{
			Vector3 edgePos = edge.gameObject.transform.position;
			SetBounds(edge.borderType, edgePos);
		}
	}
	
	public void ResetCamera()
	{
		Camera.main.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, CamOffset);
		// The camera centres on the map object at the largest size, with no clamping.
		Camera.main.orthographicSize = 5.5f;	
	}
}
