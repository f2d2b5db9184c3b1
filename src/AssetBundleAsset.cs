using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// One entry of the asset list: the asset called name (the last segment of a LoadAsset path; empty
/// for the main asset) lives in bundle "&lt;bundle&gt;.unity3d" at version.
/// </summary>
[XmlRoot( "asset" )]
public class AssetBundleAsset
{
    [XmlAttribute( "name" )]
    public string name = string.Empty;
    [XmlAttribute( "bundle" )]
    public string bundle;
    [XmlAttribute( "version" )]
    public int version;
    [XmlAttribute( "async" )]
    public bool async;

    public void Print()
    {
        Debug.Log( "ABA: name: " + name + " bundle: " + bundle + " v. " + version + " async: " + async );
    }
}
