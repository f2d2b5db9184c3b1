using System;
using UnityEngine;

/// <summary>
/// A downloaded bundle entry, matched by path, version and the name of the asset loaded from it.
/// </summary>
public class LoadedAssetBundle
{
    public AssetBundle assetBundle;
    public string path;
    public string name;
    public int version;
    public float lonlinessTimer;
    public UnityEngine.Object obj;

    /// <summary>
    /// Leaves assetBundle null, so calling this twice throws.
    /// </summary>
    public void Unload( bool unloadAllLoadedObjects )
    {
        assetBundle.Unload( unloadAllLoadedObjects );
        assetBundle = null;

        AssetManager.Instance.UnloadBundle( this );
    }

    public void Print()
    {
        Debug.Log( "LAB: path: " + path + " v. " + version );
    }
}
