/*
 * Turns requests on AssetManager's shared queue into loaded objects delivered through callbacks.
 * Each frame Update passes queued requests to LoadAsset. LoadAsset either starts the
 * DownloadAssetBundle coroutine for a matching bundle entry, or loads from Resources and calls
 * back at once. The coroutine waits for the cache, reuses a stored entry or downloads the bundle
 * by version, loads the named asset, unloads the bundle and calls back. loadingAssets links both
 * sides: a name stays in it from download start until just before its callback, and Update leaves
 * requests for that name queued meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
public class AssetManagerComponent : MonoBehaviour
{
    private List<LoadedAssetBundle> unloadingAssetBundles = new List<LoadedAssetBundle>();
    /// <summary>
    /// Earlier download entries that DownloadAssetBundle searches for reuse; within this class only
    /// ClearLoadedAssetBundles removes them.
    /// </summary>
    private List<LoadedAssetBundle> loadedAssetBundles = new List<LoadedAssetBundle>();
    private List<AssetBundleAsset> loadingAssets = new List<AssetBundleAsset>();
    private List<AssetBundleQueueObj> assetBundlesToRemove = new List<AssetBundleQueueObj>();
    private void Start()
    {
    }

    /// <summary>
    /// Matches names only, so two queued paths that end in the same name wait on each other.
    /// </summary>
    private bool IsLoading( string name ) 
    {
        foreach ( AssetBundleAsset aba in loadingAssets )
        {
            if ( aba.name == name )
                return true;
        }
        return false;
    }

    private void Update()
    {
        if ( AssetManager.Instance.assetBundleQueue.Count > 0 )
        {
            // The loop walks a copy, so it is not disturbed if the shared queue changes while
            // callbacks run; removals from the queue wait until after the loop.
            AssetBundleQueueObj[] _assets = new AssetBundleQueueObj[AssetManager.Instance.assetBundleQueue.Count];
            AssetManager.Instance.assetBundleQueue.CopyTo( 0, _assets, 0, AssetManager.Instance.assetBundleQueue.Count );
            foreach ( AssetBundleQueueObj abqo in _assets )
            {
                try
                {
                    // The last path segment is the asset name, e.g. "Props/Trees/oak" gives "oak".
                    string[] path = abqo.assetPathAndName.Split( '/' );
                    string name = path[ path.Length - 1 ];
                    // Skipped requests are not marked for removal, so they are tried again next
                    // frame.
                    if ( IsLoading( name ) )
                        continue;
                    LoadAsset( abqo.assetPathAndName, abqo.cb, abqo.identifier );
                    assetBundlesToRemove.Add( abqo );
      
                }
                catch ( Exception ex )
                {
                    // A request that throws here also stays queued and is retried each frame;
                    // exceptions raised later inside the coroutine do not reach this catch.
                    Debug.LogError( "error loading " + abqo.assetPathAndName + "\n Error message: " + ex.Message );
                }
            }

            _assets = null;
        }
        if ( assetBundlesToRemove.Count > 0 )
        {
            foreach ( AssetBundleQueueObj abqo in assetBundlesToRemove )
            {
                AssetManager.Instance.assetBundleQueue.Remove( abqo );
            }
            assetBundlesToRemove.Clear();
        }
    }

    public void UnloadBundle( LoadedAssetBundle lab )
    {
        unloadingAssetBundles.Add( lab );
    }

    /// <summary>
    /// The identifier "LoadBundle" marks a preload. DownloadAssetBundle then skips storing an
    /// asynchronously loaded object and unloads the bundle's objects, so an async preload calls
    /// back with null.
    /// </summary>
    public void LoadBundle( AssetBundleAsset aba, AssetManager.AssetDownloadedCallback cb )
    {
        StartCoroutine( DownloadAssetBundle<UnityEngine.Object>( aba, cb, "LoadBundle" ) );
    }

    private void LoadAsset( string assetPathAndName, AssetManager.AssetDownloadedCallback cb, string identifier )
    {
        // Without bundles, or when no AssetBundleAsset has this name, the object comes from
        // Resources and the callback runs before LoadAsset returns.
        if ( TuneMenu.Instance.useAssetBundles )
        {
            string[] path = assetPathAndName.Split( '/' );
            string name = path[ path.Length - 1 ];
            foreach ( AssetBundleAsset aba in AssetManager.Instance.assets )
            {
                if ( name == aba.name )
                {
                    StartCoroutine( DownloadAssetBundle<UnityEngine.Object>( aba, cb, identifier ) );
                    return;
                }
            }
            cb( Resources.Load( assetPathAndName ), identifier );
        }
        else
        {
            cb( Resources.Load( assetPathAndName ), identifier );
        }
    }

    public bool IsCached( AssetBundleAsset aba )
    {
        // Uses the same path rule as DownloadAssetBundle, e.g. bundleURL + "ui" + ".unity3d", so
        // it answers for the path and version a download would use.
        string url = AssetManager.Instance.bundleURL;
        string path = url + aba.bundle + ".unity3d";
        return UnityEngine.Caching.IsVersionCached( path, aba.version );
    }

    /// <summary>
    /// Callbacks run inside this coroutine; a failed download passes null to cb before the
    /// exception ends the coroutine.
    /// </summary>
    public IEnumerator DownloadAssetBundle<T>( AssetBundleAsset aba, AssetManager.AssetDownloadedCallback cb, string identifier )
    {
        string url = AssetManager.Instance.bundleURL;
        // Added before the first yield so Update treats the name as loading for the whole
        // download; each path below that calls back removes it first.
        loadingAssets.Add( aba );
        // wait for the cache to get set up
        while ( !UnityEngine.Caching.ready )
        {
            yield return null;
        }

        string path = url + aba.bundle + ".unity3d";
        LoadedAssetBundle loadedAssetBundle = null;

        bool found = false;
        foreach ( LoadedAssetBundle lab in loadedAssetBundles )
        {
            // A bundle is reused only when path, version and asset name match and its object is
            // still there, so a newer version, another asset of the bundle or an object a preload
            // did not keep is loaded again.
            if ( lab.path == path && lab.version == aba.version && lab.name == aba.name && lab.obj != null )
            {   
                loadingAssets.Remove( aba );
                loadedAssetBundle = lab;

                // On reuse the callback gets the object stored by the earlier load of aba.name.
                cb( loadedAssetBundle.obj, identifier );

                found = true;
                break;
            }
        }

        if ( loadedAssetBundle == null )
        {
            // Takes the cached copy when this path and version are cached, otherwise downloads it;
            // a new version number means a new download.
            using ( WWW www = WWW.LoadFromCacheOrDownload( path, aba.version ) )
            {
                yield return www;
                if ( www.error != null )
                {
                    foreach ( LoadedAssetBundle other in loadedAssetBundles )
                    {
                        other.Print();
                    }
                    aba.Print();
                    loadingAssets.Remove( aba );
                    cb( null, identifier );
                    throw new Exception( "WWW download: " + www.error );
                }

                LoadedAssetBundle lab = new LoadedAssetBundle();
                lab.path = path;
                lab.name = aba.name;
                lab.version = aba.version;
                lab.assetBundle = www.assetBundle;

                loadedAssetBundles.Add( lab );
                loadedAssetBundle = lab;
            }
        }

        // found excludes the reuse case, whose callback already ran, so only a freshly downloaded
        // entry gets here.
        if ( loadedAssetBundle != null && !found )
        {
            // An empty name asks for the bundle's main asset; this branch stores it as obj but does
            // not unload the bundle.
            if ( aba.name == string.Empty ) {
                loadingAssets.Remove( aba );
                loadedAssetBundle.obj = loadedAssetBundle.assetBundle.mainAsset;
                cb( loadedAssetBundle.obj, identifier );
            }
            else
            {
                if ( aba.async ) 
                {
                    // Both calls in this class pass UnityEngine.Object for T, so any asset of that
                    // name passes the type filter.
                    AssetBundleRequest request = loadedAssetBundle.assetBundle.LoadAsync( aba.name, typeof( T ) );
                    yield return request;

                    // For a preload obj stays null, so the callback gets null and the reuse check
                    // never matches this entry.
                    if ( identifier != "LoadBundle" )
                    {
                        // Exact type test: a Texture2D is kept as loaded; anything else,
                        // subclasses included, is cloned, and a cloned GameObject is moved to (0,
                        // 50, 0).
                        if ( request.asset.GetType() == typeof( Texture2D ) )
                        {
                            loadedAssetBundle.obj = request.asset;
                        }
                        else
                        {
                            loadedAssetBundle.obj = GameObject.Instantiate( request.asset );
                        }

                        if ( loadedAssetBundle.obj.GetType() == typeof( GameObject ) )
                        {
                            GameObject go = loadedAssetBundle.obj as GameObject;
                            go.transform.position = new Vector3( 0, 50, 0 );
                        }
                    }
                }
                else
                {
                    // The synchronous path stores the asset itself, without cloning or moving it,
                    // and does so for preloads too.
                    loadedAssetBundle.obj = loadedAssetBundle.assetBundle.Load( aba.name, typeof( T ) );
                }
                // After this the bundle's AssetBundle is null, yet the entry stays in
                // loadedAssetBundles so later requests for aba.name are served from obj alone; for
                // a preload, objects loaded from the bundle are also unloaded, so they load again.
                loadedAssetBundle.Unload( identifier == "LoadBundle" );
                loadingAssets.Remove( aba );
                cb( loadedAssetBundle.obj, identifier );
            }
        }
    }

    /// <summary>
    /// Entries are dropped without Unload, so later requests download again or read from the cache.
    /// </summary>
    public void ClearLoadedAssetBundles()
    {
        loadedAssetBundles.Clear();
    }

    public void DownloadAssetFile()
    {
        StartCoroutine( GetAssetFile() );
    }

    private IEnumerator GetAssetFile()
    {
        string url = AssetManager.Instance.bundleURL;
        using ( WWW www = new WWW( url + "assetbundles.unity3d" ) )
        {
            yield return www;
            if ( www.error != null )
            {
                Debug.Log( www.error );
                AssetManager.Instance.GetAssetFileFailed();
            }
            else
            {
                AssetBundle bundle = www.assetBundle;
                TextAsset xml = ( TextAsset )bundle.mainAsset;
                AssetManager.Instance.GetAssetFileSuccess( xml.text );
                // false frees the bundle but keeps objects already loaded from it; the text was
                // read before this.
                bundle.Unload( false );
            }
        }
    }
}
