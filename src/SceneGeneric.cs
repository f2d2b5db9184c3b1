/// <summary>
/// Base of the overlay scenes SceneManager shows and hides by type.
/// </summary>
public abstract class SceneGeneric
{
    private SceneTypes mType;

    protected SceneGeneric (SceneTypes type)
    {
        mType = type;
    }

    public SceneTypes Type
    {
        get
        {
            return mType;
        }
    }

    public virtual void Initialize ()
    {
    }

    public virtual void Dispose ()
    {
    }
}
