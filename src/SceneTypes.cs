/// <summary>
/// Overlay scenes that SceneManager.Show puts over the map.
/// </summary>
public enum SceneTypes
{
    Store
}
