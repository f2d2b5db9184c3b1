// Stands in for the game's Java class behind the JNI bridge (com/example/com/telbetra/testing/JavaClass)
// and the Azure mobile-service table it talks to: a small local table service that keeps the saved
// text as a file in the folder named by the setting AZURE_TABLE_PATH (an environment variable;
// default <persistentDataPath>/AzureTables). As the Java side does, it answers through
// UnitySendMessage to the GameObject "AzureAndroidManager", on a later frame.
using System;
using System.IO;
using UnityEngine;

public static class AzureTableService
{
	private const string JavaClass = "com/example/com/telbetra/testing/JavaClass";
	// The Java methods receive no table name or row key, so the one save row has a fixed file.
	private const string SaveRow = "BlackJackSave.txt";

	private static string Folder()
	{
		string path = Environment.GetEnvironmentVariable("AZURE_TABLE_PATH");
		return string.IsNullOrEmpty(path) ? Path.Combine(Application.persistentDataPath, "AzureTables") : path;
	}

	public static object Call(string className, string method, object[] args)
	{
		if (className != JavaClass)
			throw new InvalidOperationException("JNI: no Java class " + className);
		switch (method)
		{
		case "InitializeAzure":
			Reply(() => { Directory.CreateDirectory(Folder()); return "true"; }, "AzureInitializeSuccess", "AzureInitializeFail");
			break;
		case "SetSaveData":
			string text = args.Length > 0 ? args[0] as string : null;
			Reply(() => { if (text == null) throw new ArgumentException("no save data given"); Directory.CreateDirectory(Folder()); File.WriteAllText(Path.Combine(Folder(), SaveRow), text); return "true"; }, "SetSaveDataSuccess", "SetSaveDataFail");
			break;
		case "GetSaveData":
			Reply(() => { string f = Path.Combine(Folder(), SaveRow); if (!File.Exists(f)) throw new FileNotFoundException("no saved data in the table"); return File.ReadAllText(f); }, "GetSaveDataSuccess", "GetSaveDataFail");
			break;
		default:
			throw new InvalidOperationException("JNI: no method " + method + " on " + className);
		}
		return null;
	}

	// The work runs on a later frame, like the Java side's request thread, and its outcome goes
	// back by method name to the receiver object.
	private static void Reply(Func<string> work, string success, string failure)
	{
		NativeCallbacks.Later(() =>
		{
			string method = success, val;
			try { val = work(); }
			catch (Exception e) { method = failure; val = e.Message; }
			GameObject receiver = GameObject.Find("AzureAndroidManager");
			if (receiver != null) receiver.SendMessage(method, val);
		});
	}
}
