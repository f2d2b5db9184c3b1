/*
 * Loads the "Quit" UI scene while the popup slides in and unloads it once the popup is
 * undisplayed. Confirming hides the map HUD, the map UI and this popup, then disables every camera
 * found. A coroutine then clears to black at two consecutive frame ends and waits one second
 * before quitting the application.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuitPopupManagerComponent : BasePopupManagerComponent
{
	#region Constructor
	#endregion
	
	#region Called Methods
	void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("SlidingQuitAnchor");
		offScreenY = -1;
		onScreenY = 0;
	}
	
	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.Undisplayed) {
			UIManager.Instance.UnloadScene("Quit");
		} else if (state == State.SlideIn) {
			UIManager.Instance.LoadScene("Quit");
		}
	}
	#endregion
	
	#region Public Methods
	public void ProcessEvent(string _eventName, string _value)
	{
		// "QuitOK" starts the shutdown, "QuitCancel" only hides the popup, and any other name is
		// ignored.
		switch(_eventName)
		{
			case "QuitOK":
				MapLowerHUDManager.Instance.Hide(null);
				MapUIManager.Instance.Hide(null);
				Hide(null);
				hideCB();
				break;
			case "QuitCancel":
				Hide(null);
				break;
			default:
				break;
		}
	}
	#endregion
	
	#region Private Methods
	public void hideCB() {
		QuitPopupManager.quitting = true;
		// Each camera found gets its clip planes narrowed to 0.3–0.31 and is disabled, so nothing
		// further is drawn before the exit.
		Camera[] tempCams = FindObjectsOfType(typeof(Camera)) as Camera[];
		if(tempCams != null && tempCams.Length > 0)
		{
			for (int i = 0; i < tempCams.Length; i++) {
				Debug.Log("camera " + i);
				tempCams[i].nearClipPlane = 0.3f;
				tempCams[i].farClipPlane = 0.31f;
				tempCams[i].enabled = false;
			}
		}
		
		StartCoroutine(Quit());
	}
	
	/// <summary>
	/// Clearing at two frame ends in a row leaves a black screen during the one-second wait before
	/// Application.Quit.
	/// </summary>
	private IEnumerator Quit() {
		yield return new WaitForEndOfFrame();
		GL.Clear (true, true, Color.black);
		yield return new WaitForEndOfFrame();
		GL.Clear (true, true, Color.black);
		yield return new WaitForSeconds(1);
		Application.Quit();
	}
	#endregion
}
