/*
 * Removes a vine overlay from the map. DisplayDisappearFx destroys it at once when no effect is
 * named or one is already pending; otherwise it starts a timer. After FXDelayTime seconds, Update
 * loads the effect, and its callback spawns the effect one unit in front and then destroys the
 * vine.
 */
using UnityEngine;

public class MapVine : MonoBehaviour {
	
	public string disappearFX = string.Empty;
	private bool disTrig = false;
	
	private float time = 0;
	
	public const float FXDelayTime = 2.0f;
	
	void Start () 
	{
		
	}
	
	public void SetVisibility( bool val )
	{
		this.transform.renderer.enabled = val;
		if( !val )
		{
			GameObject.Destroy( this.gameObject );
		}
	}
	
	public void AssetLoadedCb( Object o, string identifier )
	{
		if ( identifier == "fx" )
		{
			GameObject fx = (GameObject)GameObject.Instantiate( o );
			fx.transform.position = new Vector3( this.transform.position.x, this.transform.position.y, this.transform.position.z - 1 );
			SetVisibility( false );
		}
	}
	
	void OnGUI()
	{
	}
	
	public void DisplayDisappearFx()
	{
		if ( this.disappearFX.Length > 0 && disTrig == false )
		{
			this.disTrig = true;
			this.time = 0;
		}
		else
		{
			SetVisibility( false );
		}
	}
	
	void Update () 
	{
		if ( disTrig )
		{
			time += Time.deltaTime;
			if ( time >= FXDelayTime )
			{
				AssetManager.Instance.LoadAsset ( this.disappearFX, AssetLoadedCb, "fx" );
				disTrig = false;
			}
		}
		
	}
}
