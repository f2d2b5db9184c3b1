/*
 * Reads the slider's range and start value from UI.xml, then each GUI pass writes the dragged
 * position back into sliderValue.
 */
using System.Xml;
using UnityEngine;

// A horizontal slider between minValue and maxValue (UI.xml min/max, default 0..1).
public class UIHorizontalSlider : UIElement
{
    public float sliderValue;
    private float minValue, maxValue = 1f;

    public override bool LoadFromXML(XmlNode _node)
    {
        minValue = XML.Float(_node, "min", 0f);
        maxValue = XML.Float(_node, "max", 1f);
        // Read after min, so a missing value starts at the minimum.
        sliderValue = XML.Float(_node, "value", minValue);
        return base.LoadFromXML(_node);
    }

    public override bool Draw(Rect _rect)
    {
        sliderValue = GUI.HorizontalSlider(_rect, sliderValue, minValue, maxValue);
        return false;
    }
}
