using UnityEngine;

/// <summary>
/// Lazily created singleton that hands out the UI fonts, one Font asset per face and size at
/// Resources "Fonts/&lt;name&gt;_&lt;size&gt;", loaded through AssetManager.
/// </summary>
public sealed class FontManager
{
    private static volatile FontManager m_Instance;
    private static object syncLock = new object();
    public static FontManager Instance
    {
        get
        {
            lock ( syncLock )
            {
                if ( m_Instance == null )
                {
                    m_Instance = new FontManager();
                }
                return m_Instance;
            }
        }
    }

    public enum FONT_NAMES
    {
        Tahoma,
        Effloresce
    }

    public enum FONT_SIZES
    {
        Normal,
        Large,
        Header
    }

    public delegate void FontLoadedCallback( Font font );

    private FontManager()
    {
    }

    /// <summary>
    /// The callback gets the font on a later frame.
    /// </summary>
    public void GetFont( FONT_NAMES fontName, FONT_SIZES fontSize, FontLoadedCallback cb )
    {
        AssetManager.Instance.LoadAsset( "Fonts/" + fontName + "_" + fontSize, delegate( Object o, string identifier ) {
            cb( o as Font );
        }, fontName + "_" + fontSize );
    }
}
