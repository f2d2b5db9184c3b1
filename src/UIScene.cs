using System.Collections.Generic;
using System.Xml;
using UnityEngine;

// A named group of UIElements shown with UIManager.LoadScene and hidden with UnloadScene. Its
// elements are those UI.xml puts in it (an element may belong to several scenes), plus the ones
// added at run time. Elements are drawn in list order, later ones on top.
public class UIScene
{
    // What AddElement hands back, for a later RemoveUIElement
    public class SceneElementInformation
    {
        public UIElement element;

        public SceneElementInformation(UIElement _element)
        {
            element = _element;
        }
    }

    public string name;
    public UISceneType type;
    public bool hidden = true;
    public int sceneDepth;
    public List<UIElement> elements = new List<UIElement>();

    public static UIScene Create(UISceneType _type)
    {
        UIScene s;
        switch (_type)
        {
            case UISceneType.Normal: s = new UIScene(); break;
            case UISceneType.ScrollView: s = new UIScrollViewScene(); break;
            case UISceneType.PartSelect: s = new PartSelectScene(); break;
            default: return null;
        }
        s.type = _type;
        return s;
    }

    // <UIScene type="Normal" name="..."/>: takes every loaded element that names this scene
    public virtual bool LoadFromXML(XmlNode _node)
    {
        name = XML.Attr(_node, "name", null);
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        foreach (UIElement e in UIManager.elements)
        {
            if (System.Array.IndexOf(e.sceneNames, name) >= 0)
            {
                elements.Add(e);
            }
        }
        return true;
    }

    public virtual void Initialize()
    {
        hidden = true;
    }

    // Called by UIManager.LoadScene: a scene that was not shown gets its elements' UI.xml
    // visibility back and its buttons enabled; loading a shown scene again changes nothing.
    public void Load()
    {
        if (!hidden)
        {
            return;
        }
        foreach (UIElement e in elements)
        {
            if (!e.isTemporary)
            {
                e.hidden = e.defaultHidden;
                UIButton b = e as UIButton;
                if (b != null)
                {
                    b.Enable(true);
                }
            }
        }
    }

    // Called by UIManager.UnloadScene: the elements added at run time go with the scene
    public virtual void Unload()
    {
        RemoveTemporaryElements();
    }

    // The scene gets the first pick of every event while it is UIManager.currentScene; true
    // consumes it. Scenes handle none themselves.
    public virtual bool ProcessEvent(string _name, string _value)
    {
        return false;
    }

    public UIButton GetUIButton(string _name) { return Find<UIButton>(_name); }
    public UILabel GetUILabel(string _name) { return Find<UILabel>(_name); }
    public UITextField GetUITextField(string _name) { return Find<UITextField>(_name); }
    public UIHorizontalSlider GetUIHorizontalSlider(string _name) { return Find<UIHorizontalSlider>(_name); }

    // First element of that name whose class is T
    private T Find<T>(string _name) where T : UIElement
    {
        foreach (UIElement e in elements)
        {
            if (e is T && e.name == _name)
            {
                return (T)e;
            }
        }
        return null;
    }

    public SceneElementInformation AddElement(UIElement _element, bool _addToManager)
    {
        elements.Add(_element);
        if (_addToManager)
        {
            UIManager.Instance.AddCreatedUIElement(_element);
        }
        return new SceneElementInformation(_element);
    }

    public void RemoveUIElement(SceneElementInformation _info)
    {
        if (_info != null)
        {
            elements.Remove(_info.element);
            UIManager.Instance.RemoveUIElement(_info.element);
        }
    }

    public void ClearElements()
    {
        foreach (UIElement e in elements)
        {
            UIManager.Instance.RemoveUIElement(e);
        }
        elements.Clear();
    }

    public void RemoveTemporaryElements()
    {
        foreach (UIElement e in elements.FindAll(t => t.isTemporary))
        {
            elements.Remove(e);
            UIManager.Instance.RemoveUIElement(e);
        }
    }

    public void ClearTemporaryElements()
    {
        RemoveTemporaryElements();
    }

    // Offset (pixels) added to every element's bounding box when drawing
    protected virtual Vector2 DrawOffset()
    {
        return Vector2.zero;
    }

    protected virtual bool IsVisible(Rect _rect)
    {
        return true;
    }

    // Where a shown element is drawn this pass; false when it is not drawn
    private bool DrawRect(UIElement _e, out Rect _rect)
    {
        _e.CalculateBoundingBox();
        Vector2 offset = DrawOffset();
        _rect = new Rect(_e.boundingBox.x + offset.x, _e.boundingBox.y + offset.y, _e.boundingBox.width, _e.boundingBox.height);
        return !_e.hidden && IsVisible(_rect);
    }

    // Readies the scene for this GUI pass and returns its topmost drawn button under _pointer
    public virtual UIButton Prepare(Vector2 _pointer)
    {
        Rect r;
        for (int i = elements.Count - 1; i >= 0; i--)
        {
            if (elements[i] is UIButton && DrawRect(elements[i], out r) && r.Contains(_pointer))
            {
                return (UIButton)elements[i];
            }
        }
        return null;
    }

    // Draws the shown elements, each after GUI.SetNextControlName(its name). A button under
    // _pointer other than _top (the topmost one on screen) is drawn disabled, so a tap reaches only
    // the topmost button. Returns the button of this scene pressed in this pass, if any.
    public UIButton Display(UIButton _top, Vector2 _pointer)
    {
        UIButton pressed = null;
        Rect r;
        foreach (UIElement e in elements.ToArray())
        {
            if (!DrawRect(e, out r))
            {
                continue;
            }
            GUI.enabled = !(e is UIButton) || e == _top || !r.Contains(_pointer);
            GUI.SetNextControlName(e.name);
            if (e.Draw(r))
            {
                pressed = e as UIButton;
            }
            GUI.enabled = true;
        }
        return pressed;
    }
}
