using UnityEngine;

// Static text and/or image. An image-only label is drawn with GUI.DrawTexture, one with text with
// GUI.Label (its style background being the image).
public class UILabel : UIElement
{
    public bool dynamicText;      // text changes while shown (counters)
    private RenderTexture renderTexture;

    // Makes the label show a render texture of the given pixel size, which it returns
    public RenderTexture SetupRTT(float _w, float _h)
    {
        renderTexture = new RenderTexture((int)_w, (int)_h, 24);
        return renderTexture;
    }

    public override bool Draw(Rect _rect)
    {
        Texture tex = renderTexture != null ? (Texture)renderTexture : style.normal.background;
        if (tex != null && !hasText)
        {
            GUI.DrawTexture(_rect, tex);
        }
        else
        {
            GUI.Label(_rect, content, style);
        }
        return false;
    }
}
