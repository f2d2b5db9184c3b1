/*
 * Shows queued notification keys one at a time, using its own state machine in Update instead of
 * the base one. While off screen, it waits until the scene permits notifications, then dequeues
 * the oldest key, sets the text, disables map controls and slides in. The popup then slides in,
 * bounces, holds, slides out and re-enables map controls. SetState loads the "NotificationPopup"
 * scene on SlideIn and unloads it on OffScreen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationPopupManagerComponent : BasePopupManagerComponent
{
	/// <summary>
	/// Pending notification keys in arrival order; the front item is shown next.
	/// </summary>
	private List<string> displayQueue = new List<string>();

	private void Start()
	{
		anchor = UIManager.Instance.GetUIAnchor("SlidingNotificationAnchor");
		offScreenY = -1f;
		onScreenY = 0f;
	}

	public override void Update()
	{
		// Clamped at zero so the fraction reaches exactly 0, which lets the exact equality checks
		// below detect the end of a phase.
		stateTimer = Mathf.Max(0f, stateTimer - Time.deltaTime);
		// Counts down from 1 to 0 over each phase.
		float fraction = stateTimer / stateTimerMax;
		switch (state)
		{
		case State.OffScreen:
		{
			// The character creation scene always allows notifications; elsewhere, a
			// MapLoadManager must exist and report that it is okay.
			bool okayToNotify = Application.loadedLevelName == "characterCreateScene";
			GameObject managerObject = GameObject.FindWithTag("MapLoadManager");
			MapLoadManager mapLoadManager = null;
			if (!okayToNotify && managerObject != null)
			{
				mapLoadManager = managerObject.GetComponent<MapLoadManager>();
				okayToNotify = mapLoadManager != null && mapLoadManager.isOkayToNotify;
			}
			if (okayToNotify && displayQueue.Count > 0)
			{
				string notificationKey = displayQueue[0];
				displayQueue.RemoveAt(0);
				UILabel infoLabel = UIManager.Instance.GetUILabel("NotificationInfoText");
				if (infoLabel != null)
				{
					// The remote string for the key is used, with the localized string for the
					// same key as the fallback argument.
					infoLabel.content.text = SwrveComponent.Instance.GetStringResource(notificationKey, "Text", StringLibrary.Instance.GetLocalizedString(notificationKey));
				}
				if (mapLoadManager != null)
				{
					// Map controls are turned off while a notification is on screen and turned
					// back on at the end of SlideOut.
					mapLoadManager.SetMapControls(false);
				}
				SetState(State.SlideIn, stateTimerInMax);
			}
			break;
		}
		case State.SlideIn:
			// For example, fraction 1 gives y -1 (off screen), 0.5 gives -0.5, and 0 gives 0 (on
			// screen).
			anchor.y = (offScreenY - onScreenY) * fraction + onScreenY;
			anchor.CalculatePosition();
			UIManager.Instance.RecalculateUI();
			if (fraction == 0f)
			{
				SetState(State.Bouncing, stateTimerBounceMax);
			}
			break;
		case State.Bouncing:
			// Stays in Bouncing until Bounce reports that it has finished, then holds for
			// stateTimerHoldMax.
			if (!Bounce())
			{
				SetState(State.Displaying, stateTimerHoldMax);
			}
			break;
		case State.Displaying:
			if (fraction == 0f)
			{
				SetState(State.SlideOut, stateTimerOutMax);
			}
			break;
		case State.SlideOut:
			// The reverse of SlideIn: fraction 1 gives y 0 and fraction 0 gives y -1.
			anchor.y = (offScreenY - onScreenY) * (1f - fraction) + onScreenY;
			anchor.CalculatePosition();
			UIManager.Instance.RecalculateUI();
			if (fraction == 0f)
			{
				GameObject managerObject = GameObject.FindWithTag("MapLoadManager");
				if (managerObject != null)
				{
					MapLoadManager mapLoadManager = managerObject.GetComponent<MapLoadManager>();
					mapLoadManager.SetMapControls(true);
				}
				// Returning to OffScreen lets the next queued key be picked up on a later frame.
				SetState(State.OffScreen, 1f);
			}
			break;
		}
	}

	protected override void SetState(State newState, float timer)
	{
		base.SetState(newState, timer);
		if (state == State.OffScreen)
		{
			UIManager.Instance.UnloadScene("NotificationPopup");
		}
		if (state == State.SlideIn)
		{
			UIManager.Instance.LoadScene("NotificationPopup");
		}
	}

	public void AddNotificationToDisplayQueue(string notificationKey)
	{
		// Inserting at Count appends, so the queue stays first-in, first-out.
		displayQueue.Insert(displayQueue.Count, notificationKey);
	}

	public bool HasNotifications
	{
		get
		{
			// True while keys wait or while a popup is still active; when the queue is empty this
			// is simply IsActive().
			return displayQueue.Count > 0 || (displayQueue.Count == 0 && IsActive());
		}
	}
}
