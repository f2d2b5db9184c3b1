using System.Xml;
using UnityEngine;

// A scene whose elements scroll inside a view rectangle. Its elements are drawn shifted by X
// (right) and Y (up), in screen units, and by -scrollPosition (pixels, as GUI.BeginScrollView's).
// A finger dragged inside the touch area set by SetupTouch scrolls the content within its extent.
// Y moves the whole panel, view included (InitY is its UI.xml value). Elements outside the view
// are not drawn. UI.xml: <UIScene type="ScrollView" name=".." x= y= w= h= X= Y=/>, x/y/w/h being the
// view rectangle as for elements from the screen centre (default the whole screen).
public class UIScrollViewScene : UIScene
{
    public Vector2 scrollPosition;
    public float Y;
    public float InitY;
    private float X;
    private float viewX = -2f, viewY = -0.5f, viewW = 4f, viewH = 1f;
    private Rect viewRect;
    private Rect touchArea;
    private float verticalScroll, horizontalScroll;
    private bool dragging;
    private Vector2 lastTouch;
    private Vector2 maxScroll;

    public override bool LoadFromXML(XmlNode _node)
    {
        viewX = XML.Float(_node, "x", viewX);
        viewY = XML.Float(_node, "y", viewY);
        viewW = XML.Float(_node, "w", viewW);
        viewH = XML.Float(_node, "h", viewH);
        X = XML.Float(_node, "X", 0f);
        InitY = Y = XML.Float(_node, "Y", 0f);
        return base.LoadFromXML(_node);
    }

    // Touch scrolling: a drag starting inside _touchArea (IMGUI pixels) scrolls the content by the
    // finger's movement times _vertical (up/down) and _horizontal (left/right); 0 turns an axis off.
    public void SetupTouch(Rect _touchArea, float _vertical, float _horizontal)
    {
        touchArea = _touchArea;
        verticalScroll = _vertical;
        horizontalScroll = _horizontal;
        dragging = false;
    }

    public void ResetScrollPosition()
    {
        scrollPosition = Vector2.zero;
    }

    // Shown again, the content starts at the top
    public override void Unload()
    {
        base.Unload();
        ResetScrollPosition();
    }

    // The view's place on screen, and how far the content may scroll
    public void CalculateBoundingBox()
    {
        viewRect = new Rect(UIManager.halfScreenWidth + viewX * UIManager.scaleX, UIManager.halfScreenHeight + (viewY - Y + InitY) * UIManager.scaleY,
            viewW * UIManager.scaleX, viewH * UIManager.scaleY);
        Vector2 offset = DrawOffset() + scrollPosition;
        maxScroll = Vector2.zero;
        foreach (UIElement e in elements)
        {
            e.CalculateBoundingBox();
            maxScroll.x = Mathf.Max(maxScroll.x, e.boundingBox.xMax + offset.x - viewRect.xMax);
            maxScroll.y = Mathf.Max(maxScroll.y, e.boundingBox.yMax + offset.y - viewRect.yMax);
        }
    }

    protected override Vector2 DrawOffset()
    {
        return new Vector2(X * UIManager.scaleX - scrollPosition.x, -Y * UIManager.scaleY - scrollPosition.y);
    }

    protected override bool IsVisible(Rect _rect)
    {
        return _rect.xMax > viewRect.xMin && _rect.xMin < viewRect.xMax && _rect.yMax > viewRect.yMin && _rect.yMin < viewRect.yMax;
    }

    // Scrolls by the finger's drag, then finds the button under _pointer
    public override UIButton Prepare(Vector2 _pointer)
    {
        CalculateBoundingBox();
        if (Input.GetMouseButton(0))
        {
            Vector2 p = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            if (dragging)
            {
                scrollPosition.x = Mathf.Clamp(scrollPosition.x - (p.x - lastTouch.x) * horizontalScroll, 0f, maxScroll.x);
                scrollPosition.y = Mathf.Clamp(scrollPosition.y - (p.y - lastTouch.y) * verticalScroll, 0f, maxScroll.y);
            }
            else
            {
                dragging = touchArea.Contains(p) && (verticalScroll != 0f || horizontalScroll != 0f);
            }
            lastTouch = p;
        }
        else
        {
            dragging = false;
        }
        return base.Prepare(_pointer);
    }
}
