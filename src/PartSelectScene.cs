// The older part-selection panel type (UI.xml type="PartSelect"): a plain scene whose elements are
// recalculated with it.
public class PartSelectScene : UIScene
{
    public void CalculateBoundingBox()
    {
        foreach (UIElement e in elements)
        {
            e.CalculateBoundingBox();
        }
    }
}
