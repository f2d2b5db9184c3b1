using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base of the managers whose data is an XML file, Resources/XML/&lt;GetFileName()&gt;.xml. A derived
/// singleton calls LoadData() in its constructor; RestoreData replaces its data with new XML text
/// (also from an asset bundle, through AssetXMLRestorer).
/// </summary>
public abstract class SerializableSingletonManager
{
    public static List<SerializableSingletonManager> managers = new List<SerializableSingletonManager>();

    public abstract string GetFileName();
    public abstract void RestoreData( string data );

    public string GetOriginalPath()
    {
        return "XML/" + GetFileName();
    }

    protected void LoadData()
    {
        TextAsset xml = Resources.Load( GetOriginalPath() ) as TextAsset;
        if ( xml != null )
            RestoreData( xml.text );
        else
            Debug.LogError( "missing data file Resources/" + GetOriginalPath() + ".xml" );
        managers.Add( this );
        AssetManager.RestoreFromBundle( this );
    }
}
