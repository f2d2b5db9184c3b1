/*
 * Holds the game's text in a key-to-text dictionary on a lazily created singleton; the first
 * Instance access builds it under a lock, and the constructor calls LoadData.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// The game's text by key, from Resources/XML/Strings.xml (&lt;strings&gt;&lt;string key=".."&gt;text&lt;/string&gt;...).
/// A key that is not there is shown as it is.
/// </summary>
public sealed class StringLibrary : SerializableSingletonManager
{
    private static volatile StringLibrary m_Instance;
    private static object syncLock = new object();
    public static StringLibrary Instance
    {
        get
        {
            lock ( syncLock )
            {
                if ( m_Instance == null )
                {
                    m_Instance = new StringLibrary();
                }
                return m_Instance;
            }
        }
    }

    private Dictionary<string, string> strings = new Dictionary<string, string>();

    private StringLibrary()
    {
        LoadData();
    }

    public override string GetFileName()
    {
        return "Strings";
    }

    public override void RestoreData( string data )
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml( data );
        // Clearing first makes a repeated restore drop keys missing from the new data, and the
        // indexer lets a later duplicate key overwrite an earlier one.
        strings.Clear();
        foreach ( XmlElement node in doc.DocumentElement.SelectNodes( "string" ) )
        {
            strings[ node.GetAttribute( "key" ) ] = node.InnerText;
        }
    }

    public string GetLocalizedString( string key )
    {
        string text;
        // A null key returns null without ever reaching TryGetValue.
        if ( key != null && strings.TryGetValue( key, out text ) )
            return text;
        return key;
    }
}
