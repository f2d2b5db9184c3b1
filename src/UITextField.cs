using System.Xml;
using UnityEngine;

// An editable one-line text; text holds what is shown and typed, maxLength limits it (0: no limit).
public class UITextField : UIElement
{
    public int maxLength;

    public override bool LoadFromXML(XmlNode _node)
    {
        maxLength = (int)XML.Float(_node, "maxLength", 0f);
        return base.LoadFromXML(_node);
    }

    public string GetInputText()
    {
        return text;
    }

    public override bool Draw(Rect _rect)
    {
        text = maxLength > 0 ? GUI.TextField(_rect, text ?? string.Empty, maxLength, style) : GUI.TextField(_rect, text ?? string.Empty, style);
        return false;
    }
}
