using UnityEngine;

/// <summary>
/// One queued load request: the asset path, the callback and the identifier echoed back to it.
/// </summary>
public class AssetBundleQueueObj
{
    public string assetPathAndName;
    public AssetManager.AssetDownloadedCallback cb;
    public string identifier;

    public AssetBundleQueueObj( string _assetPathAndName, AssetManager.AssetDownloadedCallback _cb, string _identifier )
    {
        assetPathAndName = _assetPathAndName;
        cb = _cb;
        identifier = _identifier;
    }
}
