using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Wraps a save manager so restored data can be passed to it and completion checked.
/// </summary>
public class AssetXMLRestorer
{
    private SerializableSingletonManager manager;
    private bool complete = false;

    public AssetXMLRestorer( SerializableSingletonManager _manager )
    {
        manager = _manager;
        complete = false;
    }

    public void RestoreData( string data )
    {
        if ( manager != null && data != null )
        {
            manager.RestoreData( data );
        }
        // Set even when there is no manager or no data (a failed load, which leaves the manager's
        // data as it was), so waiting code does not stall on either.
        complete = true;
    }

    public bool Complete {
        get { return complete; }
    }

    /// <summary>
    /// Without a manager a fixed marker string is returned instead of null.
    /// </summary>
    public string identifier
    {
        get 
        {
            if ( manager != null )
                return manager.GetFileName();
            else
                return "manager dne!";
        }
    }

    public string originalPath
    {
        get
        {
            if ( manager != null )
                return manager.GetOriginalPath();
            else
                return "manager dne!";
        }
    }
}
