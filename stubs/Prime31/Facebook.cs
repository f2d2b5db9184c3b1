// Stands in for the Prime31 Facebook plugin for Android (FacebookAndroid, Facebook, FacebookManager,
// P31Error): a local sign-in that opens a session with the permissions asked for (the player may
// decline a publish prompt: declinePublishPrompts), and wall posts that are accepted while the
// session holds a publish permission. Replies come on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public enum FacebookSessionDefaultAudience { None, OnlyMe, Friends, Everyone }

	public class P31Error
	{
		public string message;

		public P31Error(string message)
		{
			this.message = message;
		}

		public override string ToString()
		{
			return message;
		}
	}

	public static class FacebookManager
	{
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<string> dialogCompletedWithUrlEvent;
		public static event Action<P31Error> dialogFailedEvent;
		public static event Action<object> graphRequestCompletedEvent;
		public static event Action<P31Error> graphRequestFailedEvent;
		public static event Action<bool> facebookComposerCompletedEvent;
		public static event Action<P31Error> reauthorizationFailedEvent;
		public static event Action reauthorizationSucceededEvent;
		public static event Action preLoginSucceededEvent;
		public static event Action<P31Error> shareDialogFailedEvent;

		internal static void SessionOpened() { if (sessionOpenedEvent != null) sessionOpenedEvent(); }
		internal static void ReauthorizationSucceeded() { if (reauthorizationSucceededEvent != null) reauthorizationSucceededEvent(); }
		internal static void ReauthorizationFailed(P31Error e) { if (reauthorizationFailedEvent != null) reauthorizationFailedEvent(e); }
	}

	public static class FacebookAndroid
	{
		private static bool sessionOpen;
		private static readonly List<object> permissions = new List<object>();

		// How many of the next publish prompts the player declines; each one declined answers
		// reauthorizationFailedEvent, as the plugin does.
		public static int declinePublishPrompts;

		/// <summary>
		/// Unlike the plugin, no login dialog is shown: the session always opens on the next frame
		/// with exactly the permissions given, so loginFailedEvent is never raised.
		/// </summary>
		public static void init(bool printDebug)
		{
		}

		public static void loginWithReadPermissions(string[] perms)
		{
			NativeCallbacks.Later(() =>
			{
				sessionOpen = true;
				permissions.Clear();
				permissions.AddRange(perms);
				FacebookManager.SessionOpened();
			});
		}

		public static void reauthorizeWithPublishPermissions(string[] perms, FacebookSessionDefaultAudience audience)
		{
			NativeCallbacks.Later(() =>
			{
				if (!sessionOpen)
				{
					FacebookManager.ReauthorizationFailed(new P31Error("No open Facebook session to reauthorize"));
					return;
				}
				if (declinePublishPrompts > 0)
				{
					declinePublishPrompts--;
					FacebookManager.ReauthorizationFailed(new P31Error("The player declined the publish permissions"));
					return;
				}
				foreach (string p in perms)
					if (!permissions.Contains(p)) permissions.Add(p);
				FacebookManager.ReauthorizationSucceeded();
			});
		}

		public static void logout()
		{
			sessionOpen = false;
			permissions.Clear();
		}

		public static bool isSessionValid()
		{
			return sessionOpen;
		}

		public static List<object> getSessionPermissions()
		{
			return new List<object>(permissions);
		}

		internal static bool CanPublish()
		{
			return sessionOpen && permissions.Contains("publish_actions");
		}
	}

	public class Facebook
	{
		public static readonly Facebook instance = new Facebook();
		private int lastPostId;

		public void postImage(byte[] image, string message, Action<string, object> completionHandler)
		{
			Post(image == null || image.Length == 0 ? "No image to post" : null, message, completionHandler);
		}

		public void postMessageWithLinkAndLinkToImage(string message, string link, string linkName, string linkToImage, string caption, Action<string, object> completionHandler)
		{
			Post(string.IsNullOrEmpty(link) ? "No link to post" : null, message, completionHandler);
		}

		/// <summary>
		/// Nothing is sent to Facebook as the plugin does: a post that passes its checks is only
		/// logged and answered with a local numbered id and the message.
		/// </summary>
		private void Post(string error, string message, Action<string, object> completionHandler)
		{
			NativeCallbacks.Later(() =>
			{
				if (error == null && !FacebookAndroid.CanPublish())
					error = "The session lacks the publish_actions permission";
				Dictionary<string, object> result = null;
				if (error == null)
				{
					result = new Dictionary<string, object>();
					result["id"] = (++lastPostId).ToString();
					result["message"] = message;
					Debug.Log("Facebook stand-in: posted to the wall: " + message);
				}
				if (completionHandler != null)
					completionHandler(error, result);
			});
		}
	}

	public static class Utils
	{
		public static void logObject(object obj)
		{
			Debug.Log(Describe(obj));
		}

		private static string Describe(object obj)
		{
			System.Collections.IDictionary dict = obj as System.Collections.IDictionary;
			if (dict != null)
			{
				List<string> parts = new List<string>();
				foreach (System.Collections.DictionaryEntry e in dict)
					parts.Add(e.Key + ": " + Describe(e.Value));
				return "{ " + string.Join(", ", parts.ToArray()) + " }";
			}
			System.Collections.IEnumerable list = obj as System.Collections.IEnumerable;
			if (list != null && !(obj is string))
			{
				List<string> parts = new List<string>();
				foreach (object o in list)
					parts.Add(Describe(o));
				return "[ " + string.Join(", ", parts.ToArray()) + " ]";
			}
			return obj == null ? "null" : obj.ToString();
		}
	}
}
