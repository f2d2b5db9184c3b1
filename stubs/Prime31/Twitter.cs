// Stands in for the Prime31 Twitter plugin for Android (TwitterAndroid, TwitterManager; global
// namespace as the game uses them): a local sign-in as the machine's user, and status updates that
// are accepted when signed in and within 140 characters. Replies come on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class TwitterManager
{
	public static event Action<string> loginSucceededEvent;
	public static event Action<string> loginFailedEvent;
	public static event Action<object> requestDidFinishEvent;
	public static event Action<string> requestDidFailEvent;

	internal static void LoginDone(string user, string error)
	{
		if (error == null) { if (loginSucceededEvent != null) loginSucceededEvent(user); }
		else if (loginFailedEvent != null) loginFailedEvent(error);
	}

	internal static void RequestDone(object result, string error)
	{
		if (error == null) { if (requestDidFinishEvent != null) requestDidFinishEvent(result); }
		else if (requestDidFailEvent != null) requestDidFailEvent(error);
	}
}

public static class TwitterAndroid
{
	private static bool initialized;
	private static string user;

	public static void init(string consumerKey, string consumerSecret)
	{
		initialized = !string.IsNullOrEmpty(consumerKey) && !string.IsNullOrEmpty(consumerSecret);
	}

	public static void showLoginDialog()
	{
		NativeCallbacks.Later(() =>
		{
			if (!initialized) { TwitterManager.LoginDone(null, "Twitter is not initialized"); return; }
			user = Environment.UserName;
			TwitterManager.LoginDone(user, null);
		});
	}

	public static void logout()
	{
		user = null;
	}

	public static bool isLoggedIn()
	{
		return user != null;
	}

	public static void postStatusUpdate(string status)
	{
		NativeCallbacks.Later(() =>
		{
			if (user == null) { TwitterManager.RequestDone(null, "Not logged in to Twitter"); return; }
			if (string.IsNullOrEmpty(status) || status.Length > 140) { TwitterManager.RequestDone(null, "A status must have 1 to 140 characters"); return; }
			Debug.Log("Twitter stand-in: @" + user + " tweeted: " + status);
			Dictionary<string, object> result = new Dictionary<string, object>();
			result["text"] = status;
			result["user"] = user;
			TwitterManager.RequestDone(result, null);
		});
	}
}
