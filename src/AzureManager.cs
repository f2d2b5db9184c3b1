/*
 * Forwards Azure requests to AzureAndroidBinding and turns AzureAndroidManager's events into its
 * own. Each request method subscribes the matching handlers, then calls the binding. Each handler
 * removes every handler of its operation before raising the outer event. As a result one reply
 * ends that subscription, and a later reply with no pending request is not forwarded.
 */
using UnityEngine;

public class AzureManager
{
    public static event System.Action initializeSucceededEvent;
    public static event System.Action<string> initializeFailedEvent;
    public static event System.Action<string> initializeCancelledEvent;

    public static event System.Action insertFileSucceededEvent;
    public static event System.Action<string> insertFileFailedEvent;

    public static event System.Action getFileSucceededEvent;
    public static event System.Action<string> getFileFailedEvent;
    
    
    /// <summary>
    /// Handlers are added per call after removing any still pending, so overlapping calls stay
    /// subscribed once and the first reply fires the outer event once.
    /// </summary>
    public static void Initialize( string appURL, string appKey )
    {
        AzureAndroidManager.initializeSucceededEvent -= initializeSucceeded;
        AzureAndroidManager.initializeFailedEvent -= initializeFailed;
        AzureAndroidManager.initializeCancelledEvent -= initializeCancelled;

        AzureAndroidManager.initializeSucceededEvent += initializeSucceeded;
        AzureAndroidManager.initializeFailedEvent += initializeFailed;
        AzureAndroidManager.initializeCancelledEvent += initializeCancelled;

        AzureAndroidBinding.Initialize(appURL, appKey);
    }

    public static void SendFileToAzure(string table, string filePath )
    {
        AzureAndroidManager.insertFileSucceededEvent -= insertFileSucceeded;
        AzureAndroidManager.insertFileFailedEvent -= insertFileFailed;
        AzureAndroidManager.insertFileSucceededEvent += insertFileSucceeded;
        AzureAndroidManager.insertFileFailedEvent += insertFileFailed;

        AzureAndroidBinding.InsertFileToTable( table, filePath );
    }

    public static void GetFileFromAzure( string table, string filePath )
    {
        AzureAndroidManager.getFileSucceededEvent -= getFileSucceeded;
        AzureAndroidManager.getFileFailedEvent -= getFileFailed;
        AzureAndroidManager.getFileSucceededEvent += getFileSucceeded;
        AzureAndroidManager.getFileFailedEvent += getFileFailed;
    
        AzureAndroidBinding.GetFileFromTable( table, filePath );
    }
    
    /// <summary>
    /// True only when the last initialize reply stored exactly "true"; before any Initialize call
    /// the string is null, giving false.
    /// </summary>
    public static bool IsInitialized()
    {
        return AzureAndroidBinding.IsInitialized();
    }
    

    /// <summary>
    /// Unsubscribing before raising matters: if a subscriber calls Initialize again from this
    /// event, its fresh subscription is kept. Removing afterwards would drop it and leave the new
    /// call's reply unforwarded.
    /// </summary>
    public static void initializeSucceeded()
    {
        AzureAndroidManager.initializeSucceededEvent -= initializeSucceeded;
        AzureAndroidManager.initializeFailedEvent -= initializeFailed;
        AzureAndroidManager.initializeCancelledEvent -= initializeCancelled;

        if( initializeSucceededEvent != null )
            initializeSucceededEvent();
    }
    
    /// <summary>
    /// Same cleanup as initializeSucceeded, so a failure ends the pending initialize just as a
    /// success does.
    /// </summary>
    public static void initializeFailed( string error )
    {
        AzureAndroidManager.initializeSucceededEvent -= initializeSucceeded;
        AzureAndroidManager.initializeFailedEvent -= initializeFailed;
        AzureAndroidManager.initializeCancelledEvent -= initializeCancelled;

        if( initializeFailedEvent != null )
            initializeFailedEvent( error );
    }
    
    public static void initializeCancelled( string error )
    {
        AzureAndroidManager.initializeSucceededEvent -= initializeSucceeded;
        AzureAndroidManager.initializeFailedEvent -= initializeFailed;
        AzureAndroidManager.initializeCancelledEvent -= initializeCancelled;

        if( initializeCancelledEvent != null )
            initializeCancelledEvent( error );
    }
    
    
    /// <summary>
    /// Clears only the insert handlers, so a pending initialize or get request keeps its
    /// subscription.
    /// </summary>
    public static void insertFileSucceeded()
    {
        AzureAndroidManager.insertFileSucceededEvent -= insertFileSucceeded;
        AzureAndroidManager.insertFileFailedEvent -= insertFileFailed;

        if( insertFileSucceededEvent != null )
            insertFileSucceededEvent();
    }
    
    public static void insertFileFailed( string error )
    {
        AzureAndroidManager.insertFileSucceededEvent -= insertFileSucceeded;
        AzureAndroidManager.insertFileFailedEvent -= insertFileFailed;

        if( insertFileFailedEvent != null )
            insertFileFailedEvent( error );
    }

    /// <summary>
    /// AzureAndroidManager has already passed the data to SaveSystem.RestoreData before raising the
    /// event this handles, so subscribers see restored data.
    /// </summary>
    public static void getFileSucceeded()
    {
        AzureAndroidManager.getFileSucceededEvent -= getFileSucceeded;
        AzureAndroidManager.getFileFailedEvent -= getFileFailed;

        if( getFileSucceededEvent != null )
            getFileSucceededEvent();
    }

    public static void getFileFailed( string error )
    {
        AzureAndroidManager.getFileSucceededEvent -= getFileSucceeded;
        AzureAndroidManager.getFileFailedEvent -= getFileFailed;

        if( getFileFailedEvent != null )
            getFileFailedEvent( error );
    }
}
