using UnityEngine;

/// <summary>
/// Curtain drawn over the map while one realm replaces another. Drawing takes DrawTime seconds,
/// raises curtainDrawingEvent at the given fraction of it and curtainDrawnEvent at the end;
/// raising takes as long and ends with curtainRaisedEvent.
/// </summary>
public class MapLoaderCurtain : MonoBehaviour
{
	public delegate void CurtainEvent();
	public static event CurtainEvent curtainDrawingEvent;
	public static event CurtainEvent curtainDrawnEvent;
	public static event CurtainEvent curtainRaisedEvent;

	public const float DrawTime = 1.0f;
	public string curtainTexture = "NewMap/Textures/curtain";

	private Texture tex;
	private float cover = 0f;		// 0 open, 1 fully drawn
	private float dir = 0f;			// 1 drawing, -1 raising, 0 still
	private float drawingAt = -1f;	// cover at which curtainDrawingEvent fires

	void Start()
	{
		tex = Resources.Load(curtainTexture) as Texture;
	}

	public void DrawCurtain(float percentToFireDrawingEvent)
	{
		drawingAt = percentToFireDrawingEvent;
		dir = 1f;
	}

	public void RaiseCurtain()
	{
		dir = -1f;
	}

	void Update()
	{
		if (dir == 0f)
			return;
		cover = Mathf.Min(1f, Mathf.Max(0f, cover + dir * Time.deltaTime / DrawTime));
		if (dir > 0f && drawingAt >= 0f && cover >= drawingAt)
		{
			drawingAt = -1f;
			if (curtainDrawingEvent != null)
				curtainDrawingEvent();
		}
		if (dir > 0f && cover >= 1f)
		{
			dir = 0f;
			if (curtainDrawnEvent != null)
				curtainDrawnEvent();
		}
		else if (dir < 0f && cover <= 0f)
		{
			dir = 0f;
			if (curtainRaisedEvent != null)
				curtainRaisedEvent();
		}
	}

	void OnGUI()
	{
		if (cover > 0f && tex != null)
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height * cover), tex);
	}
}
