using UnityEngine;

/// <summary>
/// Marker whose position sets one map border; MapControls.SetBoundaries reads all of them.
/// </summary>
public class MapEdge : MonoBehaviour
{
	/// <summary>
	/// Must be "top", "bottom", "left" or "right".
	/// </summary>
	public string borderType = "top";

	public float yDebug = 100;
	
	// Use this for initialization
	void Start ()
	{
		
	}
		
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	void OnGUI()
	{
	}
}
