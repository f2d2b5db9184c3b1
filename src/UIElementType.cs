// Kind of a UIElement, from the "type" attribute of a <UIElement> node in UI.xml.
public enum UIElementType
{
    Invalid,
    Button,
    Label,
    TextField,
    HorizontalSlider
}
