using UnityEngine;
using System;

///
public class BJTwitterManager
{
	///
	public const string TweetAppendURL = "https://social.example/cardgame";
	///
	public const string TweetAppendHashtag = "";
	///
	public const int TweetCharLimit = 140;

	#region TwitterLoginStatus
	///
	public enum TwitterLoginStatus
	{
		///
		LoggedOut = 0,
		///
		LoggedIn,
		///
		Unavailable
	}

	/// <summary>
	/// Event for tweet requests succeeding.
	/// </summary>
	public static event Action tweetRequestSucceededEvent;

	/// <summary>
	/// Event for tweet requests failing.
	/// </summary>
	public static event Action<string> tweetRequestFailedEvent;
	#endregion

	#region Singleton Simple
	private static volatile BJTwitterManager m_Instance;

	private static object syncLock = new object();

	///
	public static BJTwitterManager Instance
	{
		get
		{
			// Every access takes the lock, which keeps creation to a single instance across
			// threads.
			lock (syncLock)
			{
				if (m_Instance == null)
				{
					m_Instance = new BJTwitterManager();
				}

				return m_Instance;
			}
		}
	}

	private BJTwitterManager()
	{
	}
	#endregion

	private TwitterLoginStatus status;
	private Action loginSuccessCallback;
	private Action loginFailureCallback;

	private Action initSuccessCallback;

	///
	public void Init(Action callback)
	{
		initSuccessCallback = callback;
		TwitterAndroid.init("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET");
		// Init comes after OnEnable (UIManagerComponent.Start), so the callback is answered here.
		twitterInitializedEvent();
	}

	///
	public void Login(Action success, Action failure)
	{
		loginSuccessCallback = success;
		loginFailureCallback = failure;

		// No dialog is shown unless the recorded status is logged out; a recorded login answers
		// the success callback at once. Status changes only through UpdateStatus and a login
		// success.
		if (status != TwitterLoginStatus.LoggedOut)
		{
			if (status == TwitterLoginStatus.LoggedIn)
			{
				loginDidSucceedEvent(string.Empty);
			}
			return;
		}
		TwitterAndroid.showLoginDialog();
	}

	///
	public void Logout()
	{
		// Logout is skipped unless a logged-in state has been recorded (by UpdateStatus or a login
		// success).
		if (status != TwitterLoginStatus.LoggedIn)
		{
			return;
		}
		TwitterAndroid.logout();
		UpdateStatus();
	}

	///
	public TwitterLoginStatus UpdateStatus()
	{
		status = TwitterAndroid.isLoggedIn() ? TwitterLoginStatus.LoggedIn : TwitterLoginStatus.LoggedOut;
		return status;
	}

	///
	public void PostScreenShot(string comment)
	{
	}

	///
	public void OnEnable()
	{
		// Listen to all twitter events
		TwitterManager.loginSucceededEvent += loginDidSucceedEvent;
		TwitterManager.loginFailedEvent += loginDidFailEvent;
		// Subscriptions live on static plugin events. Pair each OnEnable with an OnDisable, or
		// handlers pile up and fire more than once.
		TwitterManager.requestDidFinishEvent += requestSucceededEvent;
		TwitterManager.requestDidFailEvent += requestFailedEvent;

		// Since our Android Activity is already running, we are initialized already.
		twitterInitializedEvent();
	}

	///
	public void OnDisable()
	{
		// Remove all delegates
		TwitterManager.loginSucceededEvent -= loginDidSucceedEvent;
		TwitterManager.loginFailedEvent -= loginDidFailEvent;
		TwitterManager.requestDidFinishEvent -= requestSucceededEvent;
		TwitterManager.requestDidFailEvent -= requestFailedEvent;
	}

	// When twitter login succeeds we know we are to move forward.
	private void loginDidSucceedEvent(string username)
	{
		Debug.Log("loginDidSucceedEvent.  username: " + username);
		UpdateStatus();

		if (loginSuccessCallback != null)
		{
			loginSuccessCallback();
		}

		// Both callbacks are cleared after either outcome, so one Login call gets at most one
		// answer.
		loginSuccessCallback = null;
		loginFailureCallback = null;
	}

	// When twitter login fails we report the failure.
	private void loginDidFailEvent(string error)
	{
		Debug.Log("loginDidFailEvent. error: " + error);
		if (loginFailureCallback != null)
		{
			loginFailureCallback();
		}

		loginSuccessCallback = null;
		loginFailureCallback = null;
	}

	private void requestSucceededEvent(object response)
	{
		if (tweetRequestSucceededEvent != null)
		{
			tweetRequestSucceededEvent();
		}
	}

	private void requestFailedEvent(string error)
	{
		if (tweetRequestFailedEvent != null)
		{
			tweetRequestFailedEvent(error);
		}
	}

	/// <summary>
	/// The init callback is one-shot. It runs at most once for each Init call.
	/// </summary>
	private void twitterInitializedEvent()
	{
		if (initSuccessCallback != null)
		{
			initSuccessCallback();
		}
		initSuccessCallback = null;
	}

	///
	public static int GetCharLimit()
	{
		// Characters reserved for the appended link and hashtag, each counted with the one space
		// that joins it to the message.
		int overage = 0;

		if (BJTwitterManager.TweetAppendURL.Length > 0)
		{
			overage += BJTwitterManager.TweetAppendURL.Length + 1;
		}
		if (BJTwitterManager.TweetAppendHashtag.Length > 0)
		{
			overage += BJTwitterManager.TweetAppendHashtag.Length + 1;
		}

		// With the 32-character link and no hashtag, 140 - 33 = 107 characters remain for the
		// message. The floor of zero keeps Substring in PostTweet from getting a negative length.
		return Mathf.Max(BJTwitterManager.TweetCharLimit - overage, 0);
	}

	///
	public void PostTweet(string message)
	{
		int charLimit = GetCharLimit();
		
		// Cutting the message to the budget first keeps the full text within TweetCharLimit after
		// the suffixes are added. A null message throws here.
		if (message.Length > charLimit)
		{
			message = message.Substring(0, charLimit);
		}

		string final = message;

		if (BJTwitterManager.TweetAppendURL.Length > 0)
		{
			final += " " + BJTwitterManager.TweetAppendURL;
		}
		if (BJTwitterManager.TweetAppendHashtag.Length > 0)
		{
			final += " " + BJTwitterManager.TweetAppendHashtag;
		}

		TwitterAndroid.postStatusUpdate(final);
	}
}
