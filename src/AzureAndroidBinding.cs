/*
 * Calls into an Android Java class through raw JNI. Each public method looks up the current Unity
 * activity and builds a new Java helper object with it. It wraps that object in a global
 * reference, calls one method (InitializeAzure, SetSaveData with the save system's text, or
 * GetSaveData) and deletes the reference. azureInitializedString is shared with
 * AzureAndroidManager, which overwrites it with the initialize reply; IsInitialized reads it.
 */
using UnityEngine;

public class AzureAndroidBinding
{
    public static string azureInitializedString;

    public static void Initialize( string appURL, string appKey )
    {
        Debug.Log("AzureAndroidBinding Initialize");
        // Reset before the Java call so IsInitialized reports false until AzureAndroidManager
        // stores a reply, even after an earlier success.
        azureInitializedString = "false";

        // JNI calls need the calling thread attached to the Java VM; it is attached again just
        // before the method call below.
        JavaVM.AttachCurrentThread();

        // Reads UnityPlayer's static currentActivity field, because the helper's constructor takes
        // that Activity.
        System.IntPtr actClassPtr = JNI.FindClass("com/unity3d/player/UnityPlayer");
        int actClassId = JNI.GetStaticFieldID( actClassPtr, "currentActivity", "Landroid/app/Activity;" );
        System.IntPtr obj_Activity = JNI.GetStaticObjectField( actClassPtr, actClassId );
        Debug.Log( "obj_Activity = " + obj_Activity );

        System.IntPtr ptr = JNI.FindClass( "com/example/com/telbetra/testing/JavaClass" );
        int id = JNI.GetMethodID( ptr, "<init>", "(Landroid/app/Activity;)V" );
        System.IntPtr obj = JNI.NewObject( ptr, id, obj_Activity );
        Debug.Log( "JavaClass object = " + obj );

        // A global reference keeps the Java object alive for the call; it is deleted once the
        // call returns, as nothing here uses the object again.
        System.IntPtr _obj = JNI.NewGlobalRef( obj );

        JavaVM.AttachCurrentThread();

        JNI.CallObjectMethod(_obj, JNI.GetMethodID(ptr, "InitializeAzure", "()V"));
        JNI.DeleteGlobalRef( _obj );
    }

    public static bool IsInitialized()
    {
        // Exact, case-sensitive match: "True" or a null string both give false.
        return azureInitializedString == "true";
    }

    public static void InsertFileToTable(string tableName, string filepath)
    {
        System.IntPtr actClassPtr = JNI.FindClass("com/unity3d/player/UnityPlayer");
        int actClassId = JNI.GetStaticFieldID( actClassPtr, "currentActivity", "Landroid/app/Activity;" );
        System.IntPtr obj_Activity = JNI.GetStaticObjectField( actClassPtr, actClassId );
        Debug.Log( "obj_Activity = " + obj_Activity );
        
        System.IntPtr ptr = JNI.FindClass("com/example/com/telbetra/testing/JavaClass");
        int id = JNI.GetMethodID( ptr, "<init>", "(Landroid/app/Activity;)V" );
        System.IntPtr obj = JNI.NewObject( ptr, id, obj_Activity );
        Debug.Log("JavaClass object = " + obj);
        
        System.IntPtr _obj = JNI.NewGlobalRef(obj);
        
        JavaVM.AttachCurrentThread();

        // The data sent is SaveSystem.Instance.ToString(), converted to a Java string.
        System.IntPtr strObj = JNI.NewStringUTF( SaveSystem.Instance.ToString() );
        System.IntPtr strChrs = JNI.GetStringUTFChars( strObj, 0 );
        
        JNI.CallObjectMethod( _obj, JNI.GetMethodID( ptr, "SetSaveData", "(Ljava/lang/String;)V" ), strObj );

        // The UTF chars fetched above are handed back so the JVM can free them.
        JNI.ReleaseStringUTFChars( strObj, strChrs );
        JNI.DeleteGlobalRef( _obj );
    }
    
    public static void GetFileFromTable(string tableName, string filepath)
    {
        System.IntPtr actClassPtr = JNI.FindClass("com/unity3d/player/UnityPlayer");
        int actClassId = JNI.GetStaticFieldID( actClassPtr, "currentActivity", "Landroid/app/Activity;" );
        System.IntPtr obj_Activity = JNI.GetStaticObjectField( actClassPtr, actClassId );
        Debug.Log( "obj_Activity = " + obj_Activity );
        
        System.IntPtr ptr = JNI.FindClass("com/example/com/telbetra/testing/JavaClass");
        int id = JNI.GetMethodID( ptr, "<init>", "(Landroid/app/Activity;)V" );
        System.IntPtr obj = JNI.NewObject( ptr, id, obj_Activity );
        Debug.Log( "JavaClass object = " + obj );
        
        System.IntPtr _obj = JNI.NewGlobalRef(obj);
        
        JavaVM.AttachCurrentThread();
        
        JNI.CallObjectMethod( _obj, JNI.GetMethodID( ptr, "GetSaveData", "()V" ) );
        JNI.DeleteGlobalRef( _obj );
    }
}
