using UnityEngine;

/*===========================================================================
* Base of every popup component: slides its anchor between offScreenY and
* onScreenY (anchor.x when useX) and steps through the popup states.
* Subclasses set anchor and positions in Start and load/unload their UI
* scene in SetState.
*===========================================================================*/
public class BasePopupManagerComponent : MonoBehaviour
{
	public delegate void HideCompleteCallback();
	
	// Hidden, OffScreen and Undisplayed are three names of the one rest state.
	public enum State
	{
		Hidden = 0,
		OffScreen = 0,
		Undisplayed = 0,
		SlideIn,
		Bouncing,
		Displaying,
		SlideOut
	}
	
	protected State state = State.Hidden;
	protected UIAnchor anchor;
	protected float offScreenY;
	protected float onScreenY;
	protected bool useX;
	protected bool isAnimating = true;
	protected float stateTimer;
	protected float stateTimerMax;
	protected float stateTimerInMax = 0.5f;
	protected float stateTimerBounceMax = 0.25f;
	protected float stateTimerHoldMax = 3f;
	protected float stateTimerOutMax = 0.5f;
	private HideCompleteCallback hideCb;
	
	protected virtual void SetState(State newState, float timer)
	{
		state = newState;
		stateTimer = stateTimerMax = timer;
	}
	
	public virtual void Update()
	{
		stateTimer = Mathf.Max(0f, stateTimer - Time.deltaTime);
		float remaining = stateTimerMax > 0f ? stateTimer / stateTimerMax : 0f;
		switch (state)
		{
		case State.SlideIn:
			MoveAnchor((offScreenY - onScreenY) * remaining + onScreenY);
			if (remaining == 0f)
				SetState(State.Bouncing, stateTimerBounceMax);
			break;
		case State.Bouncing:
			if (!Bounce())
				SetState(State.Displaying, 0f);
			break;
		case State.SlideOut:
			MoveAnchor((offScreenY - onScreenY) * (1f - remaining) + onScreenY);
			if (remaining == 0f)
			{
				SetState(State.Hidden, 0f);
				RunHideCallback();
			}
			break;
		}
	}
	
	/// <summary>
	/// Overshoots the rest position a little and settles back; true while the bounce lasts.
	/// </summary>
	protected bool Bounce()
	{
		float remaining = stateTimerMax > 0f ? stateTimer / stateTimerMax : 0f;
		MoveAnchor(onScreenY - (offScreenY - onScreenY) * 0.05f * Mathf.Sin(remaining * Mathf.PI));
		return stateTimer > 0f;
	}
	
	public virtual void Show()
	{
		if (!IsActive())
			SetState(State.SlideIn, stateTimerInMax);
	}
	
	/// <summary>
	/// cb runs once the panel has slid out; at once when nothing is shown.
	/// </summary>
	public virtual void Hide(HideCompleteCallback cb)
	{
		hideCb += cb;
		if (!IsActive())
			RunHideCallback();
		else if (state != State.SlideOut)
			SetState(State.SlideOut, stateTimerOutMax);
	}
	
	public bool IsActive()
	{
		return state != State.Hidden;
	}
	
	private void RunHideCallback()
	{
		HideCompleteCallback cb = hideCb;
		hideCb = null;
		if (cb != null)
			cb();
	}
	
	private void MoveAnchor(float pos)
	{
		if (anchor == null || !isAnimating)
			return;
		if (useX)
			anchor.x = pos;
		else
			anchor.y = pos;
		anchor.CalculatePosition();
		UIManager.Instance.RecalculateUI();
	}
}
