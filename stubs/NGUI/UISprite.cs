// Stand-in for the NGUI plug-in's UISprite.
public class UISprite : UIWidget
{
    public string spriteName = string.Empty;
    public float fillAmount = 1f;

    // Without the atlas the sprite's own size is unknown, so the widget keeps the size it has.
    public void MakePixelPerfect()
    {
    }
}
