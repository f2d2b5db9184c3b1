/*
 * Wraps the Prime31 Facebook Android plugin in a lazily created singleton that tracks a two-step
 * login: read permissions first, then publish permissions. UpdateStatus refreshes a cached status
 * from the native session, and Login and Logout act on that cached value. Plugin events reach the
 * instance only after OnEnable attaches its handlers; those handlers refresh the status, continue
 * the login chain, and report outward through somethingHappenedCallback and the static events.
 * Both post methods route their outcome through completionHandler.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Prime31;


public class BJFacebookManager
{
	/// <summary>
	/// volatile makes the unlocked first check in Instance see a fully constructed object when
	/// another thread created it.
	/// </summary>
	private static volatile BJFacebookManager m_Instance;

	public enum FacebookLoginStatus
	{
		LoggedOut,
		LoggedInWithReadPermissions,
		LoggedInWithReadAndWritePermissions,
		Unavailable
	}

	/// <summary>
	/// Cached result of the last UpdateStatus call. It starts as LoggedOut, the enum's first value,
	/// and Login and Logout read it without refreshing it first.
	/// </summary>
	private BJFacebookManager.FacebookLoginStatus facebookStatus;

	/// <summary>
	/// Invoked, when set, after each status change handled here and when Login finds publish rights
	/// already granted. As a public field, any caller can reassign it and drop every earlier
	/// listener.
	/// </summary>
	public static Action somethingHappenedCallback;

    private BJFacebookManager()
    {
        // Runs once, on the first Instance access, so the plugin is initialised before any other
        // call in this class.
        FacebookAndroid.init(true);
    }
    
	private static readonly object syncLock = new object();
    
    public static BJFacebookManager Instance
    {
		get
		{
			// The second check inside the lock stops two threads that both passed the first check
			// from each creating an instance.
			if (m_Instance == null) {
				lock(syncLock) {
					if (m_Instance == null) {
						m_Instance = new BJFacebookManager();
					}
				}
			}
			
			return m_Instance;
		}
	}

	/// <summary>
	/// Shared result callback for both post methods: a non-null error raises requestFailedEvent
	/// with that text; otherwise the result is logged and requestSucceededEvent raised. Either
	/// event may have no subscribers.
	/// </summary>
	private void completionHandler( string error, object result )
	{
		Debug.Log("REQUEST COMPLETED MAYBE?");
		if( error != null )
		{
			if( requestFailedEvent != null )
			{
				requestFailedEvent(error);
			}
		}
		else
		{
			Utils.logObject( result );
			if( requestSucceededEvent != null )
			{
				requestSucceededEvent();
			}
		}
	}

    public void Login()
    {
		Debug.Log("BJFacebookManager Login status " + facebookStatus);

		// Acts on the cached status. LoggedOut starts the read login; read rights request publish
		// rights; full rights only notify. sessionOpenedEvent refreshes status and calls Login
		// again, chaining the read login into the publish request. Unavailable does nothing.
		switch (facebookStatus)
		{
		case FacebookLoginStatus.LoggedOut:
			FacebookAndroid.loginWithReadPermissions( new string[] { "email", "user_birthday" } );
			break;
		case FacebookLoginStatus.LoggedInWithReadPermissions:
			FacebookSessionDefaultAudience audience = FacebookSessionDefaultAudience.Everyone;
			FacebookAndroid.reauthorizeWithPublishPermissions( new string[] { "publish_actions", "manage_friendlists"}, audience);
			break;
		case FacebookLoginStatus.LoggedInWithReadAndWritePermissions:
			if (somethingHappenedCallback != null)
			{
				somethingHappenedCallback();
			}
			break;
		default:
			break;
		}
    }

    public void Logout()
    {
		// Only a logged-in cached status leads to logout. Status is refreshed before the
		// notifications, so listeners see the new state.
		switch (facebookStatus)
		{
		case FacebookLoginStatus.LoggedInWithReadPermissions:
		case FacebookLoginStatus.LoggedInWithReadAndWritePermissions:
			FacebookAndroid.logout();
			this.UpdateStatus();
			if (somethingHappenedCallback != null)
			{
				somethingHappenedCallback();
			}
			if (logoutSucceededEvent != null)
			{
				logoutSucceededEvent();
			}
			break;
		default:
			break;
		}
    }


    public FacebookLoginStatus UpdateStatus()
    {
		// Example: a valid session listing three or more permissions counts as read and write; one
		// or two count as read only. The count decides, not the permission names.
		if (!FacebookAndroid.isSessionValid()) {
			facebookStatus = FacebookLoginStatus.LoggedOut;
		}
		else 
		{
			List<object> permissions = FacebookAndroid.getSessionPermissions();
			foreach (object perm in permissions)
			{
				UnityEngine.Debug.Log(perm);
			}
			if (permissions.Count > 2) {
				facebookStatus = FacebookLoginStatus.LoggedInWithReadAndWritePermissions;			
			}
			else 
			{
				facebookStatus = FacebookLoginStatus.LoggedInWithReadPermissions;			
			}
		}
		return facebookStatus;
    }

    public bool IsSessionValid()
    {
		// True only with publish rights; it also refreshes the cached status as a side effect.
		return (UpdateStatus() == FacebookLoginStatus.LoggedInWithReadAndWritePermissions);
    }


    public void PostScreenShot(string comment)
    {
		// Posts without checking the session first; the outcome arrives through completionHandler.
		Facebook.instance.postImage(ScreenShotManager.Instance.GetBytes(), comment, completionHandler);
    }

    public void PostToWall(string comment)
    {
		// Without a valid session nothing is posted and neither request event is raised.
		if (FacebookAndroid.isSessionValid())
		{
			Facebook.instance.postMessageWithLinkAndLinkToImage(comment, "https://www.facebook.com/examplecardgame", StringLibrary.Instance.GetLocalizedString("BJ_Title_FB"), "http://assets.example/misc/newIcon96.png", StringLibrary.Instance.GetLocalizedString("BJ_Caption_FB"), completionHandler);
		}
    }
    
	/// <summary>
	/// Raised from the instance handlers and from completionHandler; each is null-checked before it
	/// is raised, so having no subscribers is allowed.
	/// </summary>
	public static event Action requestSucceededEvent;
	public static event Action<string>requestFailedEvent;
	public static event Action loginSucceededEvent;
	public static event Action<string>fbLoginFailedEvent;
	public static event Action logoutSucceededEvent;

    #region Event Listeners
    /// <summary>
    /// BJFacebookManager is not a MonoBehaviour, so OnEnable and OnDisable run only when other code
    /// calls them. Each OnEnable adds every handler again, so it must be balanced by OnDisable, or
    /// handlers run more than once per event.
    /// </summary>
    public void OnEnable()
    {
        // Listen to some core events
        FacebookManager.sessionOpenedEvent += sessionOpenedEvent;
        FacebookManager.loginFailedEvent += loginFailedEvent;
        FacebookManager.dialogCompletedWithUrlEvent += dialogCompletedEvent;
        FacebookManager.dialogFailedEvent += dialogFailedEvent;
        FacebookManager.graphRequestCompletedEvent += graphRequestCompletedEvent;
		FacebookManager.graphRequestFailedEvent += facebookCustomRequestFailed;
        FacebookManager.facebookComposerCompletedEvent += facebookComposerCompletedEvent;

		FacebookManager.reauthorizationFailedEvent += reauthorizationFailedEvent;
        FacebookManager.reauthorizationSucceededEvent += reauthorizationSucceededEvent;
        FacebookManager.preLoginSucceededEvent += preLoginSucceededEvent;
        FacebookManager.shareDialogFailedEvent += shareDialogFailedEvent;
	}


    /// <summary>
    /// Removes exactly the handlers OnEnable adds, matched pair by pair.
    /// </summary>
    public void OnDisable()
    {
        // Remove all event handlers
        FacebookManager.sessionOpenedEvent -= sessionOpenedEvent;
        FacebookManager.loginFailedEvent -= loginFailedEvent;
        FacebookManager.dialogCompletedWithUrlEvent -= dialogCompletedEvent;
        FacebookManager.dialogFailedEvent -= dialogFailedEvent;
        FacebookManager.graphRequestCompletedEvent -= graphRequestCompletedEvent;
		FacebookManager.graphRequestFailedEvent -= facebookCustomRequestFailed;
        FacebookManager.facebookComposerCompletedEvent -= facebookComposerCompletedEvent;

	    FacebookManager.reauthorizationFailedEvent -= reauthorizationFailedEvent;
        FacebookManager.reauthorizationSucceededEvent -= reauthorizationSucceededEvent;
        FacebookManager.preLoginSucceededEvent -= preLoginSucceededEvent;
        FacebookManager.shareDialogFailedEvent -= shareDialogFailedEvent;
	}


    /// <summary>
    /// The refresh must come before Login: the new read-permission status sends Login into the
    /// publish request instead of a second read login.
    /// </summary>
    void sessionOpenedEvent()
    {
		Debug.Log("Successfully logged in to Facebook");
		UpdateStatus();
		Login();
		if (somethingHappenedCallback != null)
		{
			somethingHappenedCallback();
		}
		if (loginSucceededEvent != null)
		{
			loginSucceededEvent();
		}
    }


    /// <summary>
    /// Status is refreshed so listeners see whatever session the plugin still holds. error must be
    /// non-null, because ToString is called on it.
    /// </summary>
    void loginFailedEvent( P31Error error )
    {
        Debug.Log("Facebook login failed: " + error);
		UpdateStatus();
		if (somethingHappenedCallback != null)
		{
			somethingHappenedCallback();
		}
		if (fbLoginFailedEvent != null)
		{
			fbLoginFailedEvent(error.ToString());
		}
    }


    /// <summary>
    /// The dialog, graph, composer, pre-login and share handlers only log and change no status.
    /// </summary>
    void dialogCompletedEvent( string url )
    {
		Debug.Log("dialogCompletedEvent: " + url);
    }


    void dialogFailedEvent( P31Error error )
    {
		Debug.Log("dialogFailedEvent: " + error);
    }

    private void facebookDialogCompleted()
    {
		Debug.Log("facebookDialogCompleted");
    }


    void dialogDidNotCompleteEvent()
    {
		Debug.Log("facebookDialogDidntComplete");
    }


    void graphRequestCompletedEvent( object obj )
    {
        Debug.Log("graphRequestCompletedEvent");
        Utils.logObject(obj);
    }

	void facebookCustomRequestFailed( P31Error error )
	{
		Debug.Log("facebookCustomRequestFailed failed: " + error);
	}

    void facebookComposerCompletedEvent( bool didSucceed )
    {
		Debug.Log("facebookComposerCompletedEvent did succeed: " + didSucceed);
    }

    /// <summary>
    /// The refresh moves the cached status to read and write once the session lists more than two
    /// permissions.
    /// </summary>
    void reauthorizationSucceededEvent()
    {
        Debug.Log("reauthorizationSucceededEvent");
		UpdateStatus();

		if (somethingHappenedCallback != null)
		{
			somethingHappenedCallback();
		}
    }
    
    void preLoginSucceededEvent()
    {
        Debug.Log("preLoginSucceededEvent");
    }
    
    void shareDialogFailedEvent( P31Error error )
    {
        Debug.Log("shareDialogFailedEvent: " + error);
    }


    /// <summary>
    /// A refused publish request is not asked again here: the player keeps read permissions, and
    /// the next Login asks once more.
    /// </summary>
    void reauthorizationFailedEvent( P31Error error ) 
    {
        Debug.Log("reauthorizationFailedEvent: " + error);
		// The refresh keeps the cached status matching the session the plugin still holds after
		// the refusal.
		this.UpdateStatus();
		if (somethingHappenedCallback != null)
		{
			somethingHappenedCallback();
		}
    }

	/// <summary>
	/// Lets other code raise somethingHappenedCallback without touching the field; nothing else is
	/// done.
	/// </summary>
	public void SomethingHappened() 
	{
		Debug.Log("SomethingHappened");
		if (somethingHappenedCallback != null)
		{
			somethingHappenedCallback();
		}
	}
    
    #endregion

}
