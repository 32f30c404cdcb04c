// Stand-in for the NGUI plug-in's UILabel and the NGUIText alignment it uses.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow
    {
        ShrinkContent,
        ClampContent,
        ResizeFreely,
        ResizeHeight
    }

    public string text = string.Empty;
    public Overflow overflowMethod;
    public NGUIText.Alignment alignment;
    public int fontSize = 16;
    public FontStyle fontStyle;
}

public static class NGUIText
{
    public enum Alignment
    {
        Automatic,
        Left,
        Center,
        Right,
        Justified
    }
}
