// Stand-in for NGUI 3 (Tasharen): UILabel, a text widget. The text is kept as set (BBCode included).
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow
    {
        ShrinkContent,
        ClampContent,
        ResizeFreely,
        ResizeHeight,
    }

    [SerializeField]
    private string mText = "";

    [SerializeField]
    private Overflow mOverflow = Overflow.ShrinkContent;

    public string text
    {
        get
        {
            return mText;
        }
        // Only stores it; NGUI also marks the label changed.
        set
        {
            mText = value ?? "";
        }
    }

    public Overflow overflowMethod
    {
        get
        {
            return mOverflow;
        }
        set
        {
            mOverflow = value;
        }
    }
}
