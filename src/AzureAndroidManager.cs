/*
 * Receives the string replies for the Azure Android calls, logs each one and raises the matching
 * static event. The static constructor runs on first use of the type. It creates a GameObject
 * named "AzureAndroidManager" that carries this component and survives scene loads.
 */
using UnityEngine;

public class AzureAndroidManager : MonoBehaviour
{
    public static event System.Action initializeSucceededEvent;
    public static event System.Action<string> initializeFailedEvent;
    public static event System.Action<string> initializeCancelledEvent;

    public static event System.Action insertFileSucceededEvent;
    public static event System.Action<string> insertFileFailedEvent;

    public static event System.Action getFileSucceededEvent;
    public static event System.Action<string> getFileFailedEvent;

    
    private static GameObject owner;
    private static AzureAndroidManager self;


    static AzureAndroidManager()
    {
        owner = new GameObject();
        owner.name = "AzureAndroidManager";
        self = owner.AddComponent<AzureAndroidManager>();
        DontDestroyOnLoad( owner );
    }


    public void AzureInitializeSuccess( string val )
    {
        Debug.Log( "AzureInitializeSuccess: " + val );

        // Both success and failure store the reply text, so IsInitialized depends only on whether
        // that text is exactly "true", not on which handler ran.
        AzureAndroidBinding.azureInitializedString = val;

        if( initializeSucceededEvent != null )
            initializeSucceededEvent();
    }

    public void AzureInitializeFail( string val )
    {
        Debug.Log( "AzureInitializeFail: " + val );

        AzureAndroidBinding.azureInitializedString = val;

        if( initializeFailedEvent != null )
            initializeFailedEvent(val);
    }

    public void SetSaveDataSuccess( string val )
    {
        Debug.Log( "SetSaveDataSuccess: " + val );

        if( insertFileSucceededEvent != null )
            insertFileSucceededEvent();
    }

    public void SetSaveDataFail( string val )
    {
        Debug.Log( "SetSaveDataFail: " + val );

        if( insertFileFailedEvent != null )
            insertFileFailedEvent(val);
    }

    public void GetSaveDataSuccess( string val )
    {
        Debug.Log( "GetSaveDataSuccess: " + val );
        // Restore runs before the event, so subscribers to getFileSucceededEvent already see the
        // restored data.
        SaveSystem.Instance.RestoreData( val );
        
        if( getFileSucceededEvent != null )
            getFileSucceededEvent();
    }

    public void GetSaveDataFail( string val )
    {
        Debug.Log( "GetSaveDataFail: " + val );

        if( getFileFailedEvent != null )
            getFileFailedEvent(val);
    }

	void Start ()
    {
	}
	
	void Update ()
    {
	}
}
