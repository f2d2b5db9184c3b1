using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Lazily created singleton that queues asset requests for its AssetManagerComponent, which serves
/// them on a later frame from Resources or, with TuneMenu.useAssetBundles, from the bundles named
/// in the asset list. With bundles on, requests wait until the asset list has arrived or failed.
/// </summary>
public sealed class AssetManager
{
    private static volatile AssetManager m_Instance;
    private static object syncLock = new object();
    public static AssetManager Instance
    {
        get
        {
            lock ( syncLock )
            {
                if ( m_Instance == null )
                {
                    m_Instance = new AssetManager();
                }
                return m_Instance;
            }
        }
    }

    public delegate void AssetDownloadedCallback( UnityEngine.Object o, string identifier );

    public List<AssetBundleQueueObj> assetBundleQueue = new List<AssetBundleQueueObj>();
    public List<AssetBundleAsset> assets = new List<AssetBundleAsset>();
    // Set from the asset list; stays null while bundles are off.
    public string version;
    // The folder the bundles are read from (setting ASSET_BUNDLE_URL, a file:// URL).
    public string bundleURL;

    private GameObject assetManagerObject;
    private AssetManagerComponent amc;
    private bool assetFileRequested = false;
    private bool assetFileDone = false;
    private List<AssetBundleQueueObj> waitingForAssetFile = new List<AssetBundleQueueObj>();
    private List<AssetXMLRestorer> restorers = new List<AssetXMLRestorer>();

    private AssetManager()
    {
        bundleURL = Environment.GetEnvironmentVariable( "ASSET_BUNDLE_URL" );
        if ( string.IsNullOrEmpty( bundleURL ) )
            bundleURL = new Uri( System.IO.Path.Combine( Application.persistentDataPath, "asset-bundles-android" ) ).AbsoluteUri;
        if ( !bundleURL.EndsWith( "/" ) )
            bundleURL += "/";
        assetManagerObject = new GameObject( "AssetManager" );
        amc = assetManagerObject.AddComponent<AssetManagerComponent>();
        GameObject.DontDestroyOnLoad( assetManagerObject );
    }

    public void LoadAsset( string assetPathAndName, AssetDownloadedCallback cb, string identifier )
    {
        AssetBundleQueueObj abqo = new AssetBundleQueueObj( assetPathAndName, cb, identifier );
        if ( TuneMenu.Instance.useAssetBundles && !assetFileDone )
        {
            waitingForAssetFile.Add( abqo );
            RequestAssetFile();
        }
        else
        {
            assetBundleQueue.Add( abqo );
        }
    }

    /// <summary>Asks once for the asset list (LoadAsset does so too while bundles are on).</summary>
    public void RequestAssetFile()
    {
        if ( !assetFileRequested )
        {
            assetFileRequested = true;
            amc.DownloadAssetFile();
        }
    }

    /// <summary>
    /// True once the asset list has been answered (or has failed) and every data file it names
    /// has been restored into its manager: the first scene waits for this before the map.
    /// </summary>
    public bool DataReady
    {
        get { return assetFileDone && restorers.TrueForAll( r => r.Complete ); }
    }

    public void UnloadBundle( LoadedAssetBundle lab )
    {
        amc.UnloadBundle( lab );
    }

    public void ClearLoadedAssetBundles()
    {
        amc.ClearLoadedAssetBundles();
    }

    /// <summary>
    /// Reads the asset list, &lt;assetBundles version=".."&gt;&lt;asset name bundle version async/&gt;...,
    /// then restores each XML-backed manager whose file the list names from its bundle.
    /// </summary>
    public void GetAssetFileSuccess( string xml )
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml( xml );
        version = doc.DocumentElement.GetAttribute( "version" );
        XmlSerializer serializer = new XmlSerializer( typeof( AssetBundleAsset ) );
        assets.Clear();
        foreach ( XmlNode node in doc.DocumentElement.SelectNodes( "asset" ) )
        {
            assets.Add( ( AssetBundleAsset )serializer.Deserialize( new XmlNodeReader( node ) ) );
        }
        AssetFileDone();
        foreach ( SerializableSingletonManager manager in SerializableSingletonManager.managers )
        {
            RestoreFromBundle( manager );
        }
    }

    /// <summary>
    /// A manager whose data file the asset list names gets it from its bundle; a manager created
    /// after the list arrived asks for it from SerializableSingletonManager.LoadData.
    /// </summary>
    public static void RestoreFromBundle( SerializableSingletonManager manager )
    {
        if ( m_Instance != null && m_Instance.assets.Exists( a => a.name == manager.GetFileName() ) )
        {
            AssetXMLRestorer restorer = new AssetXMLRestorer( manager );
            m_Instance.restorers.Add( restorer );
            m_Instance.LoadAsset( restorer.originalPath, delegate( UnityEngine.Object o, string identifier ) {
                TextAsset text = o as TextAsset;
                if ( text != null )
                    restorer.RestoreData( text.text );
                else
                    restorer.RestoreData( null );
            }, restorer.identifier );
        }
    }

    /// <summary>
    /// Without the list every request is served from Resources.
    /// </summary>
    public void GetAssetFileFailed()
    {
        Debug.LogWarning( "asset list not loaded from " + bundleURL + "; loading from Resources" );
        AssetFileDone();
    }

    private void AssetFileDone()
    {
        assetFileDone = true;
        assetBundleQueue.AddRange( waitingForAssetFile );
        waitingForAssetFile.Clear();
    }
}
