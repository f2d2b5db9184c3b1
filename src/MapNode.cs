/*
 * Shows one map node, loads its textures, and turns a tap on it into a level launch. Start splits
 * nodeName into a suit and an index and requests four state textures. CheckForUnlock reads the
 * node's status from SaveSystem and sets setTex, so the next Update applies the matching texture,
 * collider state and number. Asset callbacks come back through AssetLoadedCb, keyed by an
 * identifier string. Update drives touch handling and the delayed unlock glow, and it ends in
 * NodePressed, which saves the chosen node and asks MapLoadManager to load the level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapNode : MonoBehaviour 
{
	/// <summary>
	/// The first character picks the suit ('c', 's', 'd' or 'h'; anything else gives Joker) and the
	/// rest must parse as an integer index, e.g. "h3" gives Heart, 3. The number drawn on the node
	/// is index + 1.
	/// </summary>
	public string nodeName = "x0";
	public string normalTexture = "pathNode";
	public string lockedTexture = "pathNode_Locked";
	public string completedTexture = "pathNode_Completed";
	public string touchedTexture = "pathNode_Touch";
	public string glowFx = "Particles/UIFX/MapNodeOffset";
	public float glowFxScale = 0.25f;
    public bool CountsTowardCompletion = true;
	public bool hideNumber = false;
    public string headBust = string.Empty;
    public string mapName = "Map";
	
	/// <summary>
	/// Set when a touch begins and cleared when the finger drags too far or the touch ends, so only
	/// a short press counts as a tap.
	/// </summary>
	private bool tapped = false;		
	/// <summary>
	/// Whether this frame's touch ray hits this node; a change from prevDown triggers SetTexture to
	/// swap the touched texture in or out.
	/// </summary>
	private bool down = false;
	private bool prevDown = false;
	private int val;
	private int tapCt = 0;
	private MapManager.MAPS type;
	private MapSaveData.NodeStatus status;
	private GameObject sfx; //The glowing part of the node background
	private float time; //timer for when to display glowFx
	private bool unlockCount = false;
	/// <summary>
	/// True when the save marks the node unlocked but not yet visually unlocked; the node is then
	/// shown as Locked until DisplayUnlockFx runs.
	/// </summary>
	private bool readyToUnlock= false;
	/// <summary>
	/// Defers SetTexture to the next Update that runs while the map is enabled.
	/// </summary>
	private bool setTex;
	private const int NumNodeTextures = 4;
	private Texture[] textures;
	/// <summary>
	/// Set per slot when the callback fires, even if the asset came back null; IsLoaded needs all
	/// four before Update handles input.
	/// </summary>
	private bool[] textLoaded;
	/// <summary>
	/// Member order gives the indices into textures and textLoaded.
	/// </summary>
	private enum NodeTextures
	{
		Touched,
		Completed,
		Locked,
		Normal
	}

	/// <summary>
	/// The arrays must exist before the loads start because the callbacks write into them. status
	/// still holds its default, Invisible, at this point, so state texture callbacks that arrive
	/// before CheckForUnlock only store their texture.
	/// </summary>
	void Start () 
	{
		if( myMLM == null )
		{
			GameObject loader = GameObject.Find("MapLoadManager");
			if( loader != null ) myMLM = loader.GetComponent<MapLoadManager>();
		}
		
		textures = new Texture[NumNodeTextures];
		for( int i = 0; i < NumNodeTextures; ++i ) textures[i] = null;
		textLoaded = new bool[NumNodeTextures];
		for( int i = 0; i < NumNodeTextures; ++i ) textLoaded[i] = false;
		
		AssetManager.Instance.LoadAsset( "NewMap/Textures/" + touchedTexture, AssetLoadedCb, "touched" );
		AssetManager.Instance.LoadAsset( "NewMap/Textures/" + completedTexture, AssetLoadedCb, "completed" );
		AssetManager.Instance.LoadAsset( "NewMap/Textures/" + lockedTexture, AssetLoadedCb, "locked" );
		AssetManager.Instance.LoadAsset( "NewMap/Textures/" + normalTexture, AssetLoadedCb, "normal" );
		
		// int.Parse throws if anything after the first character is not digits.
		val = int.Parse( nodeName.Substring(1) );
		type = MapManager.MAPS.Joker;
		switch( nodeName[0] )
		{
		case 'c': type = MapManager.MAPS.Club; break;
		case 's': type = MapManager.MAPS.Spade; break;
		case 'd': type = MapManager.MAPS.Diamond; break;
		case 'h': type = MapManager.MAPS.Heart; break;
		}
	
		// The head bust is only requested for nodes that are Unlocked when Start runs.
		if (headBust != string.Empty && SaveSystem.Instance.GetNodeStatus(type, val) == MapSaveData.NodeStatus.Unlocked)
		{
			AssetManager.Instance.LoadAsset( headBust, AssetLoadedCb, "jack" );
		}	

	}
	
	public const float FXDelayTime = 2.0f;
	
	private GameObject onesPlane;
	private GameObject tensPlane;
	
	/// <summary>
	/// Destroys any earlier digit planes and their meshes first, so repeated SetTexture calls don't
	/// stack planes. Numbers below 10 get one centred quad. Larger ones get two quads at local x
	/// -0.05 (ones) and +0.05 (tens), e.g. index 11 shows 12 as ones 2 and tens 1. When green is
	/// true the digits are tinted with healColor.
	/// </summary>
	private void NumberTheNode( bool green )
	{
		// The meshes made for the digit planes go with them; destroying a GameObject leaves them.
		if( onesPlane != null )
		{
			Destroy( onesPlane.GetComponent<MeshFilter>().mesh );
			Destroy( onesPlane );
		}
		if( tensPlane != null )
		{
			Destroy( tensPlane.GetComponent<MeshFilter>().mesh );
			Destroy( tensPlane );
		}
		
		int val = this.val + 1;
		int ones, tens;
		bool isOnesOnly = GetValue( val, out ones, out tens );
		if( isOnesOnly )
		{
			onesPlane = new GameObject( "ones" );
			var filter = onesPlane.AddComponent(typeof(MeshFilter)) as MeshFilter;
			filter.mesh = CreateMesh(0.1f, 0.2f);
			var renderer = onesPlane.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
			renderer.material.shader = Shader.Find("RagePixel/Basic");
			onesPlane.transform.position = new Vector3( 0, 0, 0 );
			onesPlane.transform.parent = this.gameObject.transform;
			onesPlane.transform.localPosition = new Vector3( 0, 0, 1.0f );
			// The identifier carries the plane and the tint flag joined by '|'; bool.ToString
			// gives "True" or "False", which AssetLoadedCb compares against.
			AssetManager.Instance.LoadAsset( "UI/Health Bar/Textures/damage_0" + ones, AssetLoadedCb, "ones|" + green.ToString() );
		}
		else
		{
			onesPlane = new GameObject( "ones" );
			var filter = onesPlane.AddComponent(typeof(MeshFilter)) as MeshFilter;
			filter.mesh = CreateMesh(0.1f, 0.2f);
			var renderer = onesPlane.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
			renderer.material.shader = Shader.Find("RagePixel/Basic");
			onesPlane.transform.position = new Vector3( 0, 0, 0 );
			onesPlane.transform.parent = this.gameObject.transform;
			onesPlane.transform.localPosition = new Vector3( -0.05f, 0, 1.0f );
			AssetManager.Instance.LoadAsset( "UI/Health Bar/Textures/damage_0" + ones, AssetLoadedCb, "ones|" + green.ToString() );
			
			tensPlane = new GameObject( "tens" );
			filter = tensPlane.AddComponent(typeof(MeshFilter)) as MeshFilter;
			filter.mesh = CreateMesh(0.1f, 0.2f);
			renderer = tensPlane.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
			renderer.material.shader = Shader.Find("RagePixel/Basic");
			tensPlane.transform.position = new Vector3( 0, 0, 0 );
			tensPlane.transform.parent = this.gameObject.transform;
			tensPlane.transform.localPosition = new Vector3( 0.05f, 0, 1.0f );
			AssetManager.Instance.LoadAsset( "UI/Health Bar/Textures/damage_0" + tens, AssetLoadedCb, "tens|" + green.ToString() );
		}
	}
	
	/// <summary>
	/// Splits val into digits and returns true when only a ones digit exists, e.g. 7 gives (7, 0,
	/// true) and 23 gives (3, 2, false).
	/// </summary>
	public bool GetValue( int val, out int ones, out int tens )
	{
		if( val < 10 )
		{
			ones = val;
			tens = 0;
			return true;
		}
		else
		{
			ones = val % 10;
			tens = val / 10;
			return false;
		}
	}
	
	/// <summary>
	/// Builds a centred quad of 2*width by 2*height at z 0.01 from two triangles (0,1,2 and 0,2,3),
	/// with UVs covering the whole texture; (0.1, 0.2) gives 0.2 by 0.4 units.
	/// </summary>
	private Mesh CreateMesh( float width, float height )
	{
		var m = new Mesh();
		m.name = "ScriptedMesh";
		m.vertices = new[] {
			new Vector3(-width, -height, 0.01f),
			new Vector3(width, -height, 0.01f),
			new Vector3(width, height, 0.01f),
			new Vector3(-width, height, 0.01f)
		};
		m.uv = new[] {
			new Vector2 (0, 0),
			new Vector2 (1, 0),
			new Vector2(1, 1),
			new Vector2 (0, 1)
		};
		m.triangles = new[] { 0, 1, 2, 0, 2, 3};
		m.RecalculateNormals();
	
		return m;
	}
	
	/// <summary>
	/// An unlocked node that is still visually locked is shown as Locked and waits for
	/// DisplayUnlockFx; otherwise its glow loads right away.
	/// </summary>
	public void CheckForUnlock()
	{
		status = SaveSystem.Instance.GetNodeStatus( type, val );
		//Now get the visual progress
		if (status == MapSaveData.NodeStatus.Unlocked)
		{
			readyToUnlock = SaveSystem.Instance.IsNodeVisuallyLocked( type, val );
			if ( readyToUnlock == true )
			{
				status = MapSaveData.NodeStatus.Locked;
			}
			else
				AssetManager.Instance.LoadAsset( glowFx, AssetLoadedCb, "fx" );
		}
		setTex = true;
	}
	
	/// <summary>
	/// Routes on the part of the identifier before '|'. Each state texture is stored and applied at
	/// once only if it matches the current status, which covers textures that arrive after
	/// SetTexture has already run.
	/// </summary>
	public void AssetLoadedCb( Object o, string identifier )
	{
		string[] IDsplit = identifier.Split('|');
		if (IDsplit[0] == "jack")
		{
			if (o != null)
			{				
				GameObject tempHead = (GameObject)Instantiate(o as GameObject); 				
				tempHead.transform.parent = this.gameObject.transform;
				tempHead.transform.position = new Vector3(this.gameObject.transform.position.x, this.gameObject.transform.position.y, this.gameObject.transform.position.z);
				tempHead.transform.localPosition = new Vector3(0, 0.5f, 1);
				tempHead.renderer.enabled = true;
			}
		}
		else if (IDsplit[0] == "touched")
		{
			textures[(int)NodeTextures.Touched] = o as Texture;
			textLoaded[(int)NodeTextures.Touched] = true;
		}
		else if (IDsplit[0] == "completed")
		{
			textures[(int)NodeTextures.Completed] = o as Texture;
			textLoaded[(int)NodeTextures.Completed] = true;
			if ( status == MapSaveData.NodeStatus.Complete )
				SetTexture();
		}
		else if ( IDsplit[0] == "locked" )
		{
			textures[(int)NodeTextures.Locked] = o as Texture;
			textLoaded[(int)NodeTextures.Locked] = true;
			if ( status == MapSaveData.NodeStatus.Locked )
			{
				Debug.Log( "Got locked texture, now set it" );
				SetTexture();
			}
		}
		else if (IDsplit[0] == "normal")
		{
			textures[(int)NodeTextures.Normal] = o as Texture;
			textLoaded[(int)NodeTextures.Normal] = true;
			if ( status == MapSaveData.NodeStatus.Unlocked )
				SetTexture();
		}
		else if( IDsplit[0] == "fx" )
		{
			sfx = (GameObject)Instantiate( o as GameObject );
			sfx.transform.parent = this.transform;
			sfx.transform.position = new Vector3( transform.position.x, transform.position.y, transform.position.z - 1 );
			sfx.transform.localScale = new Vector3( glowFxScale, glowFxScale, glowFxScale );
			// On the DisplayUnlockFx path the status is still Locked here, so the glow's arrival
			// is what plays the sound and reveals the node as Unlocked. On the CheckForUnlock path
			// the status is already Unlocked and only the glow is added.
			if( status == MapSaveData.NodeStatus.Locked )
			{
				SoundManager.Instance.PlaySound( "New_Location", false, null, false );
				status = MapSaveData.NodeStatus.Unlocked;
				SetTexture();
			}
		}
		else if( IDsplit[0] == "ones" )
		{
			// The callback applies to whichever plane exists now, since NumberTheNode may have
			// destroyed or replaced it since the request.
			if( onesPlane != null )
			{
				onesPlane.renderer.material.mainTexture = o as Texture;
				onesPlane.renderer.enabled = true;

				if( IDsplit[1].Equals( "True" ) )
				{
					onesPlane.renderer.material.color = TuneMenu.Instance.healColor;
				}
			}
		}
		else if( IDsplit[0] == "tens" )
		{
			if( tensPlane != null )
			{
				tensPlane.renderer.material.mainTexture = o as Texture;
				tensPlane.renderer.enabled = true;

				if( IDsplit[1].Equals( "True" ) )
				{
					tensPlane.renderer.material.color = TuneMenu.Instance.healColor;
				}
			}
		}
	}
    public bool IsLoaded() { for( int i = 0; i < NumNodeTextures; ++i ) if( !textLoaded[i] ) return false; return true; }
    public bool IsValidBattleNode() { return CountsTowardCompletion; }
	public bool IsComplete() { return (status == MapSaveData.NodeStatus.Complete); }
	
	void OnGUI()
	{
	}
	
	/// <summary>
	/// The touched texture overrides the status while pressed. A Locked node stays visible but is
	/// only clickable if MapManager calls it a boss node. Invisible hides it and disables its
	/// collider. Unlocked falls to default and, like Complete, gets a number unless hideNumber is
	/// set.
	/// </summary>
	private void SetTexture()
	{
		if ( this.down)
		{
			Debug.Log("Setting to " + this.touchedTexture );
			if ( textures[(int)NodeTextures.Touched] != null )
			{
				this.transform.renderer.material.mainTexture = textures[(int)NodeTextures.Touched];
			}
		}
		else
		{
			switch ( status )
			{
			case MapSaveData.NodeStatus.Complete:
				this.transform.renderer.enabled = true;
				this.transform.collider.enabled = true;
				if ( textures[(int)NodeTextures.Completed] != null )
					this.transform.renderer.material.mainTexture = textures[(int)NodeTextures.Completed];
				if ( hideNumber == false )
					NumberTheNode( true );
				break;
			case MapSaveData.NodeStatus.Locked:
				this.transform.renderer.enabled = true;
				this.transform.collider.enabled = MapManager.Instance.IsBossNode( type, nodeName );
				if ( textures[(int)NodeTextures.Locked] != null )
					this.transform.renderer.material.mainTexture = textures[(int)NodeTextures.Locked];
				break;
			case MapSaveData.NodeStatus.Invisible:
				this.transform.renderer.enabled = false;
				this.transform.collider.enabled = false;
				break;
			default:
				this.transform.renderer.enabled = true;
				this.transform.collider.enabled = true;
				if ( textures[(int)NodeTextures.Normal] != null )
					this.transform.renderer.material.mainTexture = textures[(int)NodeTextures.Normal];
				if ( hideNumber == false )
					NumberTheNode( true );
				break;
			}
		}
	}
	
	/// <summary>
	/// Returns true if the reveal started. It records the visual unlock in the save so it won't
	/// replay, then starts the timer that Update uses to load the glow after FXDelayTime.
	/// </summary>
	public bool DisplayUnlockFx()
	{
		if ( readyToUnlock )
		{
			status = MapSaveData.NodeStatus.Locked;
			SetTexture();
			time = 0;
			unlockCount = true;
			SaveSystem.Instance.UpdateMapVisualUnlock(type, val);
			return true;
		}
		return false;
	}

    private IEnumerator LoadFxAsset()
    {
        yield return new WaitForSeconds(FXDelayTime);
        AssetManager.Instance.LoadAsset ( glowFx, AssetLoadedCb, "fx" );
    }

	MapControls MapStateManager;
	MapLoadManager myMLM = null;
	
	/// <summary>
	/// Nothing runs while the map is disabled, including the deferred texture and the unlock timer.
	/// Input is ignored until all four state textures have reported in.
	/// </summary>
	void Update () 
	{
		if( MapManager.Instance.IsMapDisabled )
			return;
		
		if ( setTex == true )
		{
			setTex = false;
			SetTexture();
		}
		
		if ( IsLoaded() )
		{
			if( MapStateManager == null )
				MapStateManager = GameObject.FindGameObjectWithTag( "Map" ).GetComponent<MapControls>();
			
			if( Input.touchCount == 1 )
			{
				// Converts to fractions of the screen. A touch in the top band, in the left
				// inventory rectangle or while a map popup is open returns from Update, which also
				// skips the unlock timer for that frame.
				float touchY = Input.mousePosition.y / Screen.height;
				float touchX = Input.mousePosition.x / Screen.width;
				
				// Top bar block.
				if( touchY >= 0.8425f ) return;
				
				// Inventory block.
				if( touchX <= 0.1387f &&
				   touchY <= 0.4462f && touchY >= 0.1350f ) return;
				
				if( myMLM != null && myMLM.IsMapPopupActive() ) return;
			}
			
			if ( status == MapSaveData.NodeStatus.Complete
				|| status == MapSaveData.NodeStatus.Unlocked
				|| status == MapSaveData.NodeStatus.Locked )
			{
				if( MapStateManager.CurrentState == MapControls.MapState.Idle )
				{
					if( Input.touchCount == 1 )
					{
						if( Input.GetTouch(0).phase == TouchPhase.Began )
						{
							tapped = true;
							tapPos = Input.GetTouch(0).position;
						}
					}
					if( tapped && Input.touchCount == 1 )
					{
						if( Input.GetTouch(0).phase == TouchPhase.Moved )
						{
							Vector2 curPos = Input.GetTouch(0).position;
							Vector2 screenBounds = new Vector2( Screen.width, Screen.height );
							// Cancels the tap once the squared drag distance exceeds 1% of the
							// squared screen diagonal, i.e. a move of more than 10% of the
							// diagonal; on 1920x1080 that is about 220 pixels.
							if( Mathf.Abs( (tapPos-curPos).sqrMagnitude ) > screenBounds.sqrMagnitude * 0.01f )
								tapped = false;
						}
					}
					
					// down is recomputed every frame. Physics.Raycast reports only the nearest
					// collider, so a node behind another collider is never marked down.
					prevDown = this.down;
					this.down = false;
					if ( Input.touchCount == 1 )
					{	
						Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
						RaycastHit hitInfo = new RaycastHit();
						if (Physics.Raycast(ray, out hitInfo))
						{
							if ( hitInfo.transform.gameObject == this.gameObject )
							{
								this.down = true;
							}
						}
					}
					
					if( Input.touchCount == 1 )
					{
						// A tap fires only if the touch ends over this node and no drag cancelled
						// it.
						if( Input.GetTouch(0).phase == TouchPhase.Ended && tapped )
						{
							tapped = false;
							Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
							RaycastHit hitInfo = new RaycastHit();
							if (Physics.Raycast(ray, out hitInfo))
							{
								if ( hitInfo.transform.gameObject == this.gameObject )
								{
									NodePressed();
								}
							}
						}
					}
					if ( this.prevDown != this.down )
						SetTexture();
				}
			}
			// Started by DisplayUnlockFx; after FXDelayTime seconds it requests the glow, whose
			// callback finishes the unlock.
			if ( this.unlockCount )
			{
				time += Time.deltaTime;
				if ( time >= FXDelayTime )
				{
					AssetManager.Instance.LoadAsset( glowFx, AssetLoadedCb, "fx" );
					unlockCount = false;
				}
			}
		}
	}
	
    private Vector2 tapPos = Vector2.zero;
    /// <summary>
    /// Tutorial stages and open popups block the press. A Locked node the player has already beaten
    /// only queues a notification, and only Unlocked or Complete nodes go on.
    /// </summary>
    public void NodePressed()
    {
		if(SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.GoToStore)
			return;

		// During the GoToNode1 tutorial stage, taps on h0 are ignored.
		if(SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.GoToNode1 && this.nodeName == "h0")
			return;

		if(NotificationPopupManager.Instance.HasNotifications || AchievementPopupManager.Instance.IsActive() || QuitPopupManager.Instance.IsActive())
			return;

		// We don't care about tapping the map when we're in the inventory.
		if(SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.GoToInventory)
			return;

        // Derives the suit from nodeName the same way Start does.
        MapManager.MAPS t = MapManager.MAPS.Joker;
		switch( nodeName[0] )
		{
		case 'c': t = MapManager.MAPS.Club; break;
		case 's': t = MapManager.MAPS.Spade; break;
		case 'd': t = MapManager.MAPS.Diamond; break;
		case 'h': t = MapManager.MAPS.Heart; break;
		}

		if(status == MapSaveData.NodeStatus.Locked && SaveSystem.Instance.HasBeatenNode(t, val))
		{
			NotificationPopupManager.Instance.AddNotificationToDisplayQueue("NOTE_AceOrJack_Locked");
		}
		
		if( status != MapSaveData.NodeStatus.Unlocked
			&& status != MapSaveData.NodeStatus.Complete )
		{
			return;
		}
		
		++tapCt;
		SoundManager.Instance.PlaySound( "BJ_ButtonPress", false, null, false );

		SaveSystem.Instance.curMapNode = nodeName;
		SaveSystem.Instance.curMap = t;
		// Pressing h1 during GoToNode1 moves the tutorial on to Magic before the save.
		if(SaveSystem.Instance.mapTutorialStatus == SaveSystem.MapTutorialStatus.GoToNode1 && SaveSystem.Instance.curMapNode == "h1")
		{
			SaveSystem.Instance.mapTutorialStatus = SaveSystem.MapTutorialStatus.Magic;
		}
		// Saved before leaving the map, so the chosen node and tutorial stage persist into the
		// level.
		SaveSystem.Instance.Save( );

		BlackJackFSM.IsMultiplayer = false;
		// The cutscene result is passed on to GoToLevel.
		bool isCutScene = CutSceneManager.Instance.SetNextCutScene( MapManager.Instance.GetPreCombatCutScene() );
		MapManager.Instance.LeavingMap();

		SwrveComponent.Instance.SDK.NamedEvent( "NodePressed", new Dictionary<string, string>()
           {
               { "NodeName", nodeName }
           });

		GameObject loader = GameObject.Find("MapLoadManager");
		if( loader != null )
		{
			MapLoadManager myMLM = loader.GetComponent<MapLoadManager>();
			if( myMLM != null )
			{
				myMLM.GoToLevel( this, isCutScene );
			}
		}
	}
	
	/// <summary>
	/// Only the glow object is destroyed here; the digit planes and head bust are children of this
	/// node.
	/// </summary>
	public void Cleanup()
	{
		if( sfx != null )
		{
			Destroy( sfx );
			sfx = null;
		}
	}
}
