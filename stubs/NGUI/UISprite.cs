// Stand-in for NGUI 3 (Tasharen): UISprite, a widget showing one sprite of an atlas.
using UnityEngine;

public class UISprite : UIWidget
{
    [SerializeField]
    private UIAtlas mAtlas;

    [SerializeField]
    private string mSpriteName;

    [SerializeField]
    private float mFillAmount = 1f;

    public UIAtlas atlas
    {
        get
        {
            return mAtlas;
        }
        // Only stores the atlas, whereas NGUI's setter also refreshes the widget.
        set
        {
            mAtlas = value;
        }
    }

    public string spriteName
    {
        get
        {
            return mSpriteName;
        }
        set
        {
            mSpriteName = value;
        }
    }

    public float fillAmount
    {
        get
        {
            return mFillAmount;
        }
        set
        {
            mFillAmount = Mathf.Clamp01(value);
        }
    }
}
