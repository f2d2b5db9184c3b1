using System;
using System.Xml;
using UnityEngine;

// One control of a UIScene. Position and size are in screen units (x, w times UIManager.scaleX;
// y, h times UIManager.scaleY), x/y being the top-left corner measured from the anchor's point
// with y pointing down. ScreenAlignment.Left measures x (plus screenAlignmentOffset) from the left
// screen edge instead of the anchor, Right measures it leftwards from the right edge.
public class UIElement
{
    public enum ScreenAlignment { None, Left, Right }

    public string name;
    public UIElementType type;
    public UIAnchor anchor;
    public float x, y, w, h;
    public ScreenAlignment screenAlignment = ScreenAlignment.None;
    public float screenAlignmentOffset;
    public bool isTemporary;
    public bool hasImage;
    public bool hasText;
    public bool hidden;
    public bool defaultHidden;  // hidden state from UI.xml, restored when its scene loads
    public string text;         // label: a copy of the shown text; text field: what is typed
    public string[] sceneNames = new string[0]; // UI.xml scenes this element belongs to
    public GUIStyle style = new GUIStyle();
    public GUIContent content = new GUIContent();
    public FontManager.FONT_NAMES selectedFont = FontManager.FONT_NAMES.Tahoma;
    public FontManager.FONT_SIZES selectedFontSize = FontManager.FONT_SIZES.Normal;
    public Rect boundingBox;    // IMGUI pixels, from CalculateBoundingBox
    private string imagePath = string.Empty, pressedImagePath = string.Empty;

    public static UIElement Create(UIElementType _type)
    {
        UIElement e;
        switch (_type)
        {
            case UIElementType.Button: e = new UIButton(); break;
            case UIElementType.Label: e = new UILabel(); break;
            case UIElementType.TextField: e = new UITextField(); break;
            case UIElementType.HorizontalSlider: e = new UIHorizontalSlider(); break;
            default: return null;
        }
        e.type = _type;
        e.style.wordWrap = true;
        return e;
    }

    public static UIElement Create(string _name, UIElementType _type, float _x, float _y, float _w, float _h, UIAnchor _anchor)
    {
        UIElement e = Create(_type);
        if (e != null)
        {
            e.name = _name;
            e.x = _x; e.y = _y; e.w = _w; e.h = _h;
            e.anchor = _anchor;
        }
        return e;
    }

    // <UIElement type=".." name=".." scene="A B" anchor="Center" x= y= w= h= text= font= size= align=
    //  image= pressedImage= hidden="True" screenAlign="Left" screenAlignOffset= .../>; scene and anchor
    //  default to those of the enclosing <UIElements scene=".." anchor="..">. Subclasses read more.
    public virtual bool LoadFromXML(XmlNode _node)
    {
        name = XML.Attr(_node, "name", null);
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        sceneNames = XML.Attr(_node, "scene", XML.Attr(_node.ParentNode, "scene", string.Empty)).Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        anchor = UIManager.Instance.FindAnchor(XML.Attr(_node, "anchor", XML.Attr(_node.ParentNode, "anchor", "Center")));
        x = XML.Float(_node, "x", 0f);
        y = XML.Float(_node, "y", 0f);
        w = XML.Float(_node, "w", 0f);
        h = XML.Float(_node, "h", 0f);
        content.text = text = XML.Attr(_node, "text", string.Empty);
        hasText = text.Length > 0;
        selectedFont = (FontManager.FONT_NAMES)Enum.Parse(typeof(FontManager.FONT_NAMES), XML.Attr(_node, "font", "Tahoma"));
        selectedFontSize = (FontManager.FONT_SIZES)Enum.Parse(typeof(FontManager.FONT_SIZES), XML.Attr(_node, "size", "Normal"));
        style.alignment = (TextAnchor)Enum.Parse(typeof(TextAnchor), XML.Attr(_node, "align", "MiddleCenter"));
        imagePath = XML.Attr(_node, "image", string.Empty);
        pressedImagePath = XML.Attr(_node, "pressedImage", imagePath);
        hasImage = imagePath.Length > 0;
        hidden = defaultHidden = XML.Attr(_node, "hidden", "False") == "True";
        screenAlignment = (ScreenAlignment)Enum.Parse(typeof(ScreenAlignment), XML.Attr(_node, "screenAlign", "None"));
        screenAlignmentOffset = XML.Float(_node, "screenAlignOffset", 0f);
        return true;
    }

    // Starts loading the images and font named in UI.xml
    public virtual void Initialize()
    {
        if (hasImage)
        {
            AssetManager.Instance.LoadAsset(imagePath, BkgLoadedCb, "normal");
            if (pressedImagePath.Length > 0)
            {
                AssetManager.Instance.LoadAsset(pressedImagePath, BkgLoadedCb, "active");
                AssetManager.Instance.LoadAsset(pressedImagePath, BkgLoadedCb, "hover");
            }
        }
        if (hasText)
        {
            FontManager.Instance.GetFont(selectedFont, selectedFontSize, FontLoadedCb);
        }
    }

    public void CalculateBoundingBox()
    {
        float ax = UIManager.halfScreenWidth, ay = UIManager.halfScreenHeight;
        if (anchor != null)
        {
            anchor.CalculatePosition();
            ax = anchor.px;
            ay = anchor.py;
        }
        switch (screenAlignment)
        {
            case ScreenAlignment.Left: ax = screenAlignmentOffset * UIManager.scaleX; break;
            case ScreenAlignment.Right: ax = UIManager.screenWidth - (screenAlignmentOffset + w) * UIManager.scaleX; break;
        }
        boundingBox = new Rect(ax + x * UIManager.scaleX, ay + y * UIManager.scaleY, w * UIManager.scaleX, h * UIManager.scaleY);
    }

    // AssetManager callback: the identifier names the style state that gets the texture
    public void BkgLoadedCb(UnityEngine.Object _o, string _identifier)
    {
        Texture2D tex = _o as Texture2D;
        switch (_identifier)
        {
            case "active": style.active.background = tex; break;
            case "hover": style.hover.background = tex; break;
            default: style.normal.background = tex; break;
        }
    }

    // FontManager callback
    public void FontLoadedCb(Font _font)
    {
        style.font = _font;
    }

    // Draws the element at _rect (GUI.SetNextControlName already called); true when it was pressed
    public virtual bool Draw(Rect _rect)
    {
        GUI.Label(_rect, content, style);
        return false;
    }
}
