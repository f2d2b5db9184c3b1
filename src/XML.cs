using System.Globalization;
using System.Xml;
using UnityEngine;

// Small helpers for the XML data files kept as TextAssets under Resources.
public static class XML
{
    // Loads Resources/<_resourcePath> (a TextAsset), and hands its root node to _cb when it is named
    // _rootNodeName; otherwise _cb gets null. Runs synchronously.
    public static void LoadRootXmlNode(string _resourcePath, string _rootNodeName, System.Action<XmlNode> _cb)
    {
        TextAsset asset = Resources.Load(_resourcePath, typeof(TextAsset)) as TextAsset;
        XmlNode root = null;
        if (asset != null)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(asset.text);
            root = doc.DocumentElement;
        }
        if (root == null || root.Name != _rootNodeName)
        {
            Debug.LogWarning("XML: no root node " + _rootNodeName + " in " + _resourcePath);
            root = null;
        }
        _cb(root);
    }

    // True when _node is not an element named _expectedName (comments, text and other nodes are skipped)
    public static bool InvalidXmlNode(XmlNode _node, string _expectedName)
    {
        return _node == null || _node.NodeType != XmlNodeType.Element || _node.Name != _expectedName;
    }

    public static string Attr(XmlNode _node, string _name, string _default)
    {
        XmlAttribute a = _node.Attributes == null ? null : _node.Attributes[_name];
        return a != null ? a.Value : _default;
    }

    public static float Float(XmlNode _node, string _name, float _default)
    {
        string s = Attr(_node, _name, null);
        return s != null ? float.Parse(s, CultureInfo.InvariantCulture) : _default;
    }
}
