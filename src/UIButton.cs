using System.Collections.Generic;
using System.Xml;
using UnityEngine;

// A pressable element (drawn disabled after Enable(false)); a press of it sends each of its pressEvents to
// UIManager.ProcessEvent (UIManager.DisplayScenes does it after drawing).
public class UIButton : UIElement
{
    public List<UIEvent> pressEvents = new List<UIEvent>();
    private bool enabled = true;

    // event="Name" value=".." and/or <UIEvent name=".." value=".."/> children
    public override bool LoadFromXML(XmlNode _node)
    {
        if (!base.LoadFromXML(_node))
        {
            return false;
        }
        string evt = XML.Attr(_node, "event", null);
        if (evt != null)
        {
            pressEvents.Add(new UIEvent(evt, XML.Attr(_node, "value", string.Empty)));
        }
        foreach (XmlNode child in _node.ChildNodes)
        {
            if (!XML.InvalidXmlNode(child, "UIEvent"))
            {
                pressEvents.Add(new UIEvent(XML.Attr(child, "name", string.Empty), XML.Attr(child, "value", string.Empty)));
            }
        }
        return true;
    }

    public void Enable(bool _enable)
    {
        enabled = _enable;
    }

    public bool IsEnabled()
    {
        return enabled;
    }

    public override bool Draw(Rect _rect)
    {
        GUI.enabled = GUI.enabled && enabled;
        return GUI.Button(_rect, content, style);
    }
}
