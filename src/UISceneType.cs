// Kind of a UIScene, from the "type" attribute of a <UIScene> node in UI.xml.
public enum UISceneType
{
    Invalid,
    Normal,
    ScrollView,
    PartSelect
}
