// A named event (with an optional value) that a UIButton sends to UIManager.ProcessEvent when pressed.
public class UIEvent
{
    public string name;
    public string value;

    public UIEvent(string _name, string _value)
    {
        name = _name;
        value = _value;
    }
}
