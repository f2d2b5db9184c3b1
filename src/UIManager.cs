using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class UIManager
{
    private static volatile UIManager m_Instance;

    // Parent gameobject of the component we ultimately attach
    private GameObject UIManagerObj;

    private UIManagerComponent uiManagerComponent;

    // Used as the "source of truth" for all UIElement's width calculations
    // Weapon Workshop uses yHeight-based, Character Create uses xWidth-based
    public static bool xWidthBased;
    public static bool yHeightBased;

    public static List<UIScene> scenes; // All scenes
    public static UIScene currentScene; // Currently loaded scene

    public static List<UIElement> elements; // All elements currently loaded (across all scenes)

    public static List<UIAnchor> anchors; // 9 Anchors

    public static float screenWidth; // Base screen width to scale from 
    public static float screenHeight;// Base screen height to scale from 

    public static float halfScreenWidth; // Half width for 9-anchors
    public static float halfScreenHeight; // Half height of current screen size

    public static float scaleX;
    public static float scaleY;

    private bool initialized;

    private UIManager()
    {
        // Get a hold on its containing object
        UIManagerObj = new GameObject("UIManagerObj");

        // The Unity3D guides suggest this should be done from the Awake function, but we're not using it anyway
        // Also, this allows us to destroy ALL ObjectManager instances by intance destroying just UIManagerObj
        UnityEngine.Object.DontDestroyOnLoad(UIManagerObj);

        // Attach ourselves to it, so we can get Update() function callbacks (for timing references, etc)
        uiManagerComponent = UIManagerObj.AddComponent<UIManagerComponent>();
    }

    private static object syncLock = new System.Object();

    // Properties
    public static UIManager Instance
    {
        get
        {
            // Get function: 
            // Only allow one thread to execute at any given time
            // This is likely unecessary, but who can be sure if more threads will be added later on (by us or plugins)
            lock (syncLock)
            {
                // Does the singleton exist? If not, create it
                if (m_Instance == null)
                {
                    // Initialize runs inside the lock, so the first caller of Instance sees a
                    // fully loaded manager. Calling UIManager.Instance from code that Initialize
                    // reaches would see m_Instance already set; C# locks are reentrant, so it
                    // would not deadlock.
                    m_Instance = new UIManager();
                    m_Instance.Initialize();
                }

                // Return singleton to caller
                return m_Instance;
            }
        }
    }





    // *********** FUNCTION HANDLERS ***************** //
    public void Initialize()
    {
        // Load UI information from UI.xml file
        initialized = false;
        scenes = new List<UIScene>();
        currentScene = null;
        elements = new List<UIElement>();
        anchors = new List<UIAnchor>();

        // Get Screen information
        // Divide all values by half so origin is at screen's center
        screenWidth = Screen.width;
        screenHeight = Screen.height;
        halfScreenWidth = screenWidth * 0.5f;
        halfScreenHeight = screenHeight * 0.5f;

        // Height vs width - which one do we scale by? Define a default here, and read the xml file later to see file formatted setting
        xWidthBased = true; // use xWidth to scale all UIElements calculations
        yHeightBased = true; // Use yHeight to scale all UIElement calculations

        // Load the XML and see which they prefer
        LoadFromXML();
    }

    public void Update()
    {
        // Screen size is polled here every frame. RecalculateUI runs only when width or height
        // differs from the cached value, so a steady screen costs just the two comparisons.
        if (screenWidth != Screen.width || screenHeight != Screen.height)
        {
            // Handle screen size changes
            screenWidth = Screen.width;
            screenHeight = Screen.height;
            halfScreenWidth = screenWidth * 0.5f;
            halfScreenHeight = screenHeight * 0.5f;
            RecalculateUI();
        }
    }

    /// <summary>
    /// The scale flags choose which screen axis each scale follows. With both flags true on a
    /// 1920x1080 screen, scaleX is 1920 and scaleY is 1080. With both false, the axes swap: scaleX
    /// is 1080 and scaleY is 1920. Anchors are recalculated before elements and scenes, so that
    /// pass must keep that order.
    /// </summary>
    public void RecalculateUI()
    {
        // Recalulate UIElementScaling
        // Height vs width - which one do we scale by? 
        if (xWidthBased)
        {
            scaleX = screenWidth;
        }
        else
        {
            scaleX = screenHeight;
        }

        if (yHeightBased)
        {
            scaleY = screenHeight;
        }
        else
        {
            scaleY = screenWidth;
        }

        if (anchors != null)
        {
            // Recalculate all anchors
            foreach (UIAnchor a in anchors)
            {
                a.CalculatePosition();
            }
        }

        if (elements != null)
        {
            // Recalculate all elements
            foreach (UIElement uie in elements)
            {
                uie.CalculateBoundingBox();
            }
        }

        if (scenes != null)
        {
            // Recalculate any scenes that need recalculation (ie: scrollbars!)
            foreach (UIScene uis in scenes)
            {
                // Only ScrollView and PartSelect scenes are recalculated here. The casts assume
                // the type field matches the runtime class, which UIScene.Create is relied on to
                // ensure.
                switch (uis.type)
                {
                    case UISceneType.ScrollView:
                        ((UIScrollViewScene)uis).CalculateBoundingBox();
                        break;
                    case UISceneType.PartSelect:
                        ((PartSelectScene)uis).CalculateBoundingBox();
                        break;
                }
            }

        }
    }


    public void AddUIElement(UIElement _element)
    {
        // Models are created outside of UIManager - no need to check against null models
        // UIElement is created directly - no loading/parsing from xml file (easy to forget to add to the UIManager on creation)
        if (_element == null)
        {
            // Early exit
            return;
        }

        // Do not duplicate
        if (FindElement(_element.name) != null)
        {
            return;
        }

        // Add to main list
        elements.Add(_element);
    }

    public UIScene LoadScene(string _sceneName)
    {
        // Get scene
        currentScene = null;
        // No break is used, so if two scenes share a name, the last match becomes current.
        foreach (UIScene uis in scenes)
        {
            if (uis.name.Equals(_sceneName))
            {
                currentScene = uis;
            }
        }

        // Invalid scene? Just create one
        if (currentScene == null)
        {
            // An unknown name never fails. It creates and registers an empty Normal scene under
            // that name, so later lookups find it.
            currentScene = UIScene.Create(UISceneType.Normal);
            currentScene.name = _sceneName;
            currentScene.Initialize();
            scenes.Add(currentScene);
        }

        // Fill scene with elements
        currentScene.Load();
        currentScene.hidden = false;

        // SceneLoaded goes through ProcessEvent after currentScene is set, so the new scene sees
        // the event before the manager component does.
        ProcessEvent("SceneLoaded", _sceneName);

        return currentScene;
    }

    public void UnloadScene(string _sceneName)
    {
        // Get Scene
        UIScene _scene = null;
        // If names repeat, the last match is the one unloaded. An unknown name does nothing.
        foreach (UIScene uis in scenes)
        {
            if (uis.name.Equals(_sceneName))
            {
                // Found it
                _scene = uis;
            }
        }

        if (_scene == null) { return; }

        // Call scene's unload function
        _scene.Unload();

        // Hide scene
        _scene.hidden = true;
    }

    // Draws the shown scenes, deepest first (the first scene in UI.xml lowest), each element through
    // IMGUI after GUI.SetNextControlName(element name). Only the topmost button under the pointer
    // can be pressed; its events go through ProcessEvent once everything is drawn.
    public void DisplayScenes()
    {
        List<UIScene> shown = scenes.FindAll(s => !s.hidden);
        shown.Sort((a, b) => b.sceneDepth.CompareTo(a.sceneDepth));
        Vector2 pointer = Event.current.mousePosition;
        UIButton top = null, pressed = null;
        foreach (UIScene uis in shown)
        {
            top = uis.Prepare(pointer) ?? top;
        }
        foreach (UIScene uis in shown)
        {
            pressed = uis.Display(top, pointer) ?? pressed;
        }

        if (pressed != null)
        {
            foreach (UIEvent evt in pressed.pressEvents.ToArray())
            {
                ProcessEvent(evt.name, evt.value);
            }
        }
    }

    // Gets a UIButton with the given _name if it exists
    public UIButton GetUIButton(string _name)
    {
        UIButton _butt = null;
        foreach (UIScene uis in scenes)
        {
            _butt = uis.GetUIButton(_name);
            if (_butt != null)
            {
                return _butt;
            }
        }
        return null;
    }

    // Gets a UILabel with the given _name if it exists
    public UILabel GetUILabel(string _name)
    {
        UILabel _lbl = null;
        foreach (UIScene uis in scenes)
        {
            _lbl = uis.GetUILabel(_name);
            if (_lbl != null)
            {
                return _lbl;
            }
        }
        return null;
    }

    public UITextField GetUITextField(string _name)
    {
        UITextField _tf = null;
        foreach (UIScene uis in scenes)
        {
            _tf = uis.GetUITextField(_name);
            if (_tf != null)
            {
                return _tf;
            }
        }
        return null;
    }

    // Get UIHorizontalSlider by name, if it exists
    public UIHorizontalSlider GetUIHorizontalSlider(string _name)
    {
        UIHorizontalSlider _hs = null;
        foreach (UIScene uis in scenes)
        {
            _hs = uis.GetUIHorizontalSlider(_name);
            if (_hs != null)
            {
                return _hs;
            }
        }
        return null;
    }

    // Searches all anchors looking for the given UIAnchor
    public UIAnchor GetUIAnchor(string _name)
    {
        foreach (UIAnchor anchor in anchors)
        {
            if (anchor.name == _name)
            {
                return anchor;
            }
        }

        return null;
    }

    public UIScene GetUIScene(string _name)
    {
        foreach (UIScene uis in scenes)
        {
            if (uis.name == _name)
            {
                return uis;
            }
        }

        return null;
    }

    public int GetNumLoadedElements()
    {
        int _num = 0;
        foreach (UIScene uis in scenes)
        {
            // This sums per-scene element counts. An element in more than one scene is counted
            // each time, and the global elements list is not counted.
            _num = _num + uis.elements.Count;
        }

        return _num;
    }

    // Processes the specified event - If it affects the entire UI or leaves the current scene (ie.. Cancel button), keep handling here
    // Decent amount of coupling between UIManager and UIScene here 
    public bool ProcessEvent(string _eventName, string _value = null)
    {
        // Determine who is processing - the scene or the UIManager
        switch (_eventName)
        {
            default:
                // Returns True if the current scene processed the event
                if (currentScene != null)
                {
                    if (currentScene.ProcessEvent(_eventName, _value))
                    {
                        return true;
                    }
                }

                // Catch UI Manager level events (if any)
                return uiManagerComponent.ProcessEvent(_eventName, _value);
        }
    }

    // ADD all created UIElements here as they're created
    public void AddCreatedUIElement(UIElement _element)
    {
        // Unlike AddUIElement, this skips the duplicate-name check, so two elements can share a
        // name. FindElement then returns the first one.
        if (_element != null)
        {
            // Non-loaded from XML created elements are NOT added to the elements list, which 
            // can (possibly) cause performance in calculations, as it loops through all these elements in a set of scenes
            // Add it here so it's calculates when the scene does, but not shown (not added to any scenes list)
            elements.Add(_element);
        }
    }

    // Since UIElements may not directly remove themselves from the UIManager or any UIScene
    // force the from here
    public void RemoveUIElement(UIElement _element)
    {

        // Remove from the list of elements
        if (elements.Contains(_element))
        {
            elements.Remove(_element);
        }
    }

    // Returns matches UIAnchor with given name, and doesn't select _ignore
    public UIAnchor FindAnchor(string _name, UIAnchor _ignore = null)
    {
        if (anchors == null)
        {
            // Early exit
            return null;
        }

        // Loop through all Anchors
        foreach (UIAnchor uia in anchors)
        {
            // Ignore possible matches
            if (uia == _ignore)
            {
                continue;
            }

            // The _ignore argument lets a caller look for another anchor with the same name, for
            // example to detect duplicates.
            if (uia.name.Equals(_name))
            {
                // Found the anchor
                return uia;
            }
        }

        // If not found
        return null;
    }

    // Returns matches element with given name, and doesn't select _ignore
    public UIElement FindElement(string _name, UIElement _ignoreElement = null)
    {

        if (elements == null)
        {
            // Early exit
            return null;
        }

        // Loop through all elements
        foreach (UIElement uie in elements)
        {
            // Ignore possible matches
            if (uie == _ignoreElement)
            {
                continue;
            }

            if (uie.name.Equals(_name))
            {
                return uie; // Found the element
            }
        }

        // If not found
        return null;
    }

    // Loads and Parses the UI.xml file
    public void XMLNodeLoadedCb(XmlNode node)
    {
        XmlNode UI = node;

        // Valid info?
        if (UI == null) { return; }

        // There SHOULD be 1 (root node) of UI - Load it as current scene stuff and add a few scenes!
        if (UI.Attributes["xWidthBased"] != null && UI.Attributes["yHeightBased"] != null)
        {
            xWidthBased = UI.Attributes["xWidthBased"].Value.Equals("True");
            yHeightBased = UI.Attributes["yHeightBased"].Value.Equals("True");
        }

        // Create Anchors
        foreach (XmlNode groupNode in UI.ChildNodes)
        {
            // Early exit if not an anchor node
            if (XML.InvalidXmlNode(groupNode, "UIAnchors"))
            {
                continue;
            }

            // UIAnchors contains a list of UIAnchor-types
            foreach (XmlNode anchorType in groupNode.ChildNodes)
            {
                // Early exit if it's not a UIAnchor
                if (XML.InvalidXmlNode(anchorType, "UIAnchor"))
                {
                    continue;
                }

                // Create a UIAnchor
                UIAnchor newAnchor = ScriptableObject.CreateInstance<UIAnchor>();
                if (newAnchor == null)
                {
                    continue;
                }

                // PArse UIAnchor information
                if (newAnchor.LoadFromXML(anchorType))
                {
                    // Add anchor to list of available anchors
                    anchors.Add(newAnchor);
                }
            }
        }

        // Create any elements that may be contained in UIElements
        foreach (XmlNode groupNode in UI.ChildNodes)
        {
            // Early exit if not an elements node
            if (XML.InvalidXmlNode(groupNode, "UIElements"))
            {
                continue;
            }

            // UIElements contains a list of UIElement-types
            foreach (XmlNode element in groupNode.ChildNodes)
            {
                // Early exit if it's not a UIElement
                if (XML.InvalidXmlNode(element, "UIElement"))
                {
                    continue;
                }

                // Determine type of UIElement
                if (element.Attributes["type"] == null) { continue; }

                // Create new element of given type
                string _type = element.Attributes["type"].Value;
                UIElementType _elementType = UIElementType.Invalid;
                switch (element.Attributes["type"].Value)
                {
                    case "Button":
                        _elementType = UIElementType.Button;
                        break;
                    case "Label":
                        _elementType = UIElementType.Label;
                        break;
                    case "TextField":
                        _elementType = UIElementType.TextField;
                        break;
                    case "HorizontalSlider":
                        _elementType = UIElementType.HorizontalSlider;
                        break;
                    default: // Ignore invalid UIElement types
                        Debug.LogWarning("Unable to load UIElement " + _type + " - invalid type");
                        continue;
                }

                // Create UIElement of type given, parse from xml node
                UIElement ui = UIElement.Create(_elementType);
                // An element that fails to parse is dropped without a warning. Only elements that
                // parsed are initialized and listed.
                if (ui != null && ui.LoadFromXML(element))
                {
                    ui.Initialize();
                    // Add to elements
                    elements.Add(ui);
                }
            }
        }

        // Create the UIScenes
        foreach (XmlNode groupNode in UI.ChildNodes)
        {
            // Early exit if not a scenes node
            if (XML.InvalidXmlNode(groupNode, "UIScenes"))
            {
                continue;
            }

            // UIScenes contains a list of UIScene-types
            foreach (XmlNode sceneType in groupNode.ChildNodes)
            {
                // Early exit if it's not a UIScene
                if (XML.InvalidXmlNode(sceneType, "UIScene"))
                {
                    continue;
                }

                // Determine type of UIScene
                if (sceneType.Attributes["type"] == null) { continue; }

                // Create new scene of given type
                string _sceneTypeName = sceneType.Attributes["type"].Value;
                UISceneType _sceneType = UISceneType.Invalid;
                switch (_sceneTypeName)
                {
                    case "Normal":
                        _sceneType = UISceneType.Normal;
                        break;
                    case "ScrollView":
                        _sceneType = UISceneType.ScrollView;
                        break;
                    case "PartSelect":
                        _sceneType = UISceneType.PartSelect;
                        break;
                    default: // Ignore invalid UIScene types
                        Debug.LogWarning("Unable to load UIScene " + _sceneTypeName + " - invalid type");
                        continue;
                }

                // Create UIScene of type given, parse from xml node
                UIScene us = UIScene.Create(_sceneType);
                // A scene that fails to parse is dropped without a warning, just as elements are.
                if (us != null && us.LoadFromXML(sceneType))
                {
                    us.Initialize();
                    scenes.Add(us);
                }
            }
        }

        // Done
        initialized = true;


        // Draw order: First scene added to UIManager = highest depth number
        int _drawOrder = scenes.Count;
        foreach (UIScene s in scenes)
        {
            s.sceneDepth = _drawOrder--; // Decrement draw order as we go
        }

        // All set up now calculate all anchor positions on screen given current screen size
        RecalculateUI();
    }

    public bool IsInitialized()
    {
        return initialized;
    }

    public void Init()
    {

    }

    // hard file paths at this time
    public void LoadFromXML()
    {
        // Load all UI info from XML file
        XML.LoadRootXmlNode("XML/UI", "UI", XMLNodeLoadedCb);
    }

    // Creates a temporary label rendering into a render texture
    public UIScene.SceneElementInformation CreateTemporaryLabelRTT(string sceneName, string labelName, float x, float y, float w, float h, float xOffset, float yOffset, out RenderTexture myRenderTexture)
    {
        // Create new label with given x,y
        UILabel _lbl = UIElement.Create(labelName, UIElementType.Label, x + xOffset, y + yOffset, w, h, UIManager.Instance.GetUIAnchor("CharacterCreateAnchor")) as UILabel;

        myRenderTexture = null;

        if (_lbl == null)
        {
            return null;
        }

        _lbl.isTemporary = true;
        _lbl.hasImage = true;
        // The render texture size is fixed at 1000 by 1000, whatever w and h are. The caller
        // receives it through the out parameter and can keep it.
        myRenderTexture = _lbl.SetupRTT(1000f, 1000f);

        _lbl.CalculateBoundingBox();

        UIScene _scene = UIManager.Instance.GetUIScene(sceneName);

        // This assumes sceneName exists. GetUIScene returns null for an unknown name, and this
        // call would then throw.
        return _scene.AddElement(_lbl, false);
    }

    // Creates a temporary label in the given scene
    public UIScene.SceneElementInformation CreateTemporaryLabel(string sceneName, string labelName, float x, float y, float w, float h, float xOffset, float yOffset, string imagePath, string text, TextAnchor alignment, FontManager.FONT_NAMES fontName, FontManager.FONT_SIZES fontSize, Color? fontColor = null, UIElement.ScreenAlignment screenAlignment = UIElement.ScreenAlignment.None, float screenAlignmentXOffset = 0f, string anchor = "")
    {
        // Create new label with given x,y
        UILabel _lbl = UIElement.Create(labelName, UIElementType.Label, x + xOffset, y + yOffset, w, h, UIManager.Instance.GetUIAnchor("CharacterCreateAnchor")) as UILabel;

        if (_lbl == null)
        {
            return null;
        }

        _lbl.isTemporary = true;

        _lbl.screenAlignment = screenAlignment;
        _lbl.screenAlignmentOffset = screenAlignmentXOffset;

        // An empty string keeps the default anchor. A name that is not found sets the anchor to
        // null.
        if (anchor != string.Empty)
        {
            _lbl.anchor = GetUIAnchor(anchor);
        }

        // Load Extra Labels's Image (optional)
        if (imagePath != string.Empty)
        {
            _lbl.hasImage = true;
            // The background arrives through a callback, so the label may draw without it for a
            // while after this method returns.
            AssetManager.Instance.LoadAsset(imagePath, _lbl.BkgLoadedCb, "normal");
        }

        // Extra Label - optional
        if (text != string.Empty)
        {
            _lbl.style.normal.textColor = fontColor ?? Color.black;
            _lbl.hasText = true;
            _lbl.content.text = text;
            _lbl.style.wordWrap = true;
            _lbl.style.alignment = alignment;
            _lbl.selectedFont = fontName;
            _lbl.selectedFontSize = fontSize;
            FontManager.Instance.GetFont(fontName, fontSize, _lbl.FontLoadedCb);
        }

        // The bounding box is calculated once, now. Asset and font callbacks that finish later do
        // not recalculate it here.
        _lbl.CalculateBoundingBox();

        UIScene _scene = UIManager.Instance.GetUIScene(sceneName);

        return _scene.AddElement(_lbl, false);
    }

    // Creates a temporary label in the given scene
    public UIScene.SceneElementInformation CreateTemporaryLabel(string sceneName, string labelName, float x, float y, float w, float h, float xOffset, float yOffset, Texture2D image, string text, TextAnchor alignment, FontManager.FONT_NAMES fontName, FontManager.FONT_SIZES fontSize, Color? fontColor = null)
    {
        // Create new label with given x,y
        UILabel _lbl = UIElement.Create(labelName, UIElementType.Label, x + xOffset, y + yOffset, w, h, UIManager.Instance.GetUIAnchor("CharacterCreateAnchor")) as UILabel;

        if (_lbl == null)
        {
            return null;
        }

        _lbl.isTemporary = true;

        // Load Extra Labels's Image (optional)
        if (image != null)
        {
            _lbl.hasImage = true;
            _lbl.style.normal.background = image;
        }

        // Extra Label - optional
        if (text != string.Empty)
        {
            _lbl.style.normal.textColor = fontColor ?? Color.black;
            _lbl.hasText = true;
            _lbl.content.text = text;
            _lbl.style.wordWrap = true;
            _lbl.style.alignment = alignment;
            _lbl.selectedFont = fontName;
            _lbl.selectedFontSize = fontSize;
            FontManager.Instance.GetFont(fontName, fontSize, _lbl.FontLoadedCb);
        }

        _lbl.CalculateBoundingBox();

        UIScene _scene = UIManager.Instance.GetUIScene(sceneName);

        return _scene.AddElement(_lbl, false);
    }

    // Creates a temporary button in the given scene
    public UIScene.SceneElementInformation CreateTemporaryButton(string sceneName, string buttonName, float x, float y, float w, float h, float xOffset, float yOffset, string imagePath, string pressedImagePath, string text, TextAnchor alignment, FontManager.FONT_NAMES fontName, FontManager.FONT_SIZES fontSize, string pressEventName, string pressEventValue, Color? fontColor = null, UIElement.ScreenAlignment screenAlignment = UIElement.ScreenAlignment.None, float screenAlignmentXOffset = 0f, string anchor = "")
    {
        // Create new button with given x,y
        UIButton _butt = UIElement.Create(buttonName, UIElementType.Button, x + xOffset, y + yOffset, w, h, UIManager.Instance.GetUIAnchor("CharacterCreateAnchor")) as UIButton;

        if (_butt == null)
        {
            return null;
        }

        _butt.isTemporary = true;

        _butt.screenAlignment = screenAlignment;
        _butt.screenAlignmentOffset = screenAlignmentXOffset;

        if (anchor != string.Empty)
        {
            _butt.anchor = GetUIAnchor(anchor);
        }

        // Load button's images (optional)
        if (imagePath != string.Empty)
        {
            _butt.hasImage = true;
            AssetManager.Instance.LoadAsset(imagePath, _butt.BkgLoadedCb, "normal");
            // The pressed image is used for both the active and hover states. It loads only when
            // the normal image path is given.
            AssetManager.Instance.LoadAsset(pressedImagePath, _butt.BkgLoadedCb, "active");
            AssetManager.Instance.LoadAsset(pressedImagePath, _butt.BkgLoadedCb, "hover");
        }

        // Button text - optional
        if (text != string.Empty)
        {
            _butt.hasText = true;
            _butt.style.normal.textColor = fontColor ?? Color.black;
            _butt.style.hover.textColor = fontColor ?? Color.black;
            _butt.style.active.textColor = fontColor ?? Color.black;
            _butt.content.text = text;
            _butt.style.wordWrap = true;
            _butt.style.alignment = alignment;
            _butt.selectedFont = fontName;
            _butt.selectedFontSize = fontSize;
            FontManager.Instance.GetFont(fontName, fontSize, _butt.FontLoadedCb);
        }

        // Exactly one press event is attached, even when pressEventName is empty or null.
        UIEvent evt = new UIEvent(pressEventName, pressEventValue);
        _butt.pressEvents.Add(evt);

        _butt.CalculateBoundingBox();

        UIScene _scene = UIManager.Instance.GetUIScene(sceneName);

        return _scene.AddElement(_butt, false);
    }
}
