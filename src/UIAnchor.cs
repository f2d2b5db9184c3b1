using System.Xml;
using UnityEngine;

// A named point on the screen that UIElements are placed from. x and y are offsets from the screen
// centre in screen units (UIManager.scaleX / scaleY), y pointing up: popups slide an anchor one
// screen off (y = -1 below, +1 above) and back to 0. CalculatePosition turns them into the IMGUI
// pixel point (top-left origin) px, py.
public class UIAnchor : ScriptableObject
{
    public float x;
    public float y;
    public float px;
    public float py;

    // <UIAnchor name="..." x="0" y="0"/>
    public bool LoadFromXML(XmlNode _node)
    {
        name = XML.Attr(_node, "name", null);
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        x = XML.Float(_node, "x", 0f);
        y = XML.Float(_node, "y", 0f);
        return true;
    }

    public void CalculatePosition()
    {
        px = UIManager.halfScreenWidth + x * UIManager.scaleX;
        py = UIManager.halfScreenHeight - y * UIManager.scaleY;
    }
}
