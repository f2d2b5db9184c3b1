// Stands in for the way the native plugins call back into Unity (UnitySendMessage from the Java or
// Objective-C side): every SDK stand-in queues its reply here, and a hidden persistent GameObject
// runs it on a later frame than the call, as a native reply would arrive.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NativeCallbacks : MonoBehaviour
{
	private static readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();
	private static NativeCallbacks host;

	public static void Later(Action reply)
	{
		if (host == null)
		{
			// No host: none yet, or the engine was reset and the replies pending there went with it.
			queue.Clear();
			GameObject go = new GameObject("NativeCallbacks");
			go.hideFlags = HideFlags.HideInHierarchy;
			DontDestroyOnLoad(go);
			host = go.AddComponent<NativeCallbacks>();
		}
		queue.Add(new KeyValuePair<int, Action>(Time.frameCount, reply));
	}

	void Update()
	{
		int frame = Time.frameCount;
		List<KeyValuePair<int, Action>> due = queue.FindAll(p => p.Key < frame);
		queue.RemoveAll(p => p.Key < frame);
		foreach (KeyValuePair<int, Action> p in due)
		{
			try { p.Value(); }
			catch (Exception e) { Debug.LogException(e); }
		}
	}
}
