// Stand-in for NGUI 3 (Tasharen), locally extended: UITiledSlicedSprite, an in-house widget drawn
// tiled and sliced whose visible part is cut at clippedWidth (used as a bar fill).
using UnityEngine;

public class UITiledSlicedSprite : UIWidget
{
    [SerializeField]
    private int mClippedWidth = -1;

    public int clippedWidth
    {
        get
        {
            return mClippedWidth >= 0 ? mClippedWidth : mWidth;
        }
        set
        {
            mClippedWidth = value;
        }
    }
}
