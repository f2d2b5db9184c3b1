// Stands in for the JNI wrapper (global JNI and JavaVM classes) through which AzureAndroidBinding
// reaches Java: handles for classes, objects and strings, numbered field and method ids, and a
// dispatch of CallObjectMethod to the Java classes the game names (see AzureTableService.cs).
using System;
using System.Collections.Generic;

public static class JavaVM
{
	public static int AttachCurrentThread()
	{
		return 0;
	}
}

public static class JNI
{
	private sealed class JavaClass { public string name; }
	private sealed class JavaObject { public string className; }

	// Index i holds the thing behind handle i + 1; handle 0 is Java null.
	private static readonly List<object> handles = new List<object>();
	// Index i holds "class.name" for field or method id i + 1.
	private static readonly List<string> members = new List<string>();

	private static IntPtr Handle(object o)
	{
		handles.Add(o);
		return new IntPtr(handles.Count);
	}

	private static object Get(IntPtr h)
	{
		int i = h.ToInt32();
		return i > 0 && i <= handles.Count ? handles[i - 1] : null;
	}

	private static int MemberId(IntPtr cls, string name)
	{
		JavaClass c = Get(cls) as JavaClass;
		if (c == null) return 0;
		members.Add(c.name + "." + name);
		return members.Count;
	}

	private static string Member(int id)
	{
		return id > 0 && id <= members.Count ? members[id - 1] : string.Empty;
	}

	public static IntPtr FindClass(string name)
	{
		return Handle(new JavaClass { name = name });
	}

	public static int GetStaticFieldID(IntPtr cls, string name, string sig)
	{
		return MemberId(cls, name);
	}

	public static IntPtr GetStaticObjectField(IntPtr cls, int fieldId)
	{
		// The only static field read is UnityPlayer.currentActivity: the running activity.
		return Member(fieldId) == "com/unity3d/player/UnityPlayer.currentActivity"
			? Handle(new JavaObject { className = "android/app/Activity" }) : IntPtr.Zero;
	}

	public static int GetMethodID(IntPtr cls, string name, string sig)
	{
		return MemberId(cls, name);
	}

	public static IntPtr NewObject(IntPtr cls, int ctorId, params IntPtr[] args)
	{
		JavaClass c = Get(cls) as JavaClass;
		if (c == null || !Member(ctorId).EndsWith(".<init>")) return IntPtr.Zero;
		return Handle(new JavaObject { className = c.name });
	}

	public static IntPtr NewGlobalRef(IntPtr obj)
	{
		return obj;
	}

	public static void DeleteGlobalRef(IntPtr obj)
	{
	}

	public static IntPtr CallObjectMethod(IntPtr obj, int methodId, params IntPtr[] args)
	{
		JavaObject o = Get(obj) as JavaObject;
		string member = Member(methodId);
		if (o == null || !member.StartsWith(o.className + "."))
			throw new InvalidOperationException("JNI: no method " + member + " on this object");
		object[] a = new object[args.Length];
		for (int i = 0; i < args.Length; ++i) a[i] = Get(args[i]);
		object result = AzureTableService.Call(o.className, member.Substring(o.className.Length + 1), a);
		return result == null ? IntPtr.Zero : Handle(result);
	}

	public static IntPtr NewStringUTF(string s)
	{
		return s == null ? IntPtr.Zero : Handle(s);
	}

	public static IntPtr GetStringUTFChars(IntPtr str, int isCopy)
	{
		return Get(str) is string ? Handle(Get(str)) : IntPtr.Zero;
	}

	public static void ReleaseStringUTFChars(IntPtr str, IntPtr chars)
	{
	}
}
