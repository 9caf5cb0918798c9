// Stand-in for NGUI 3 (Tasharen): UITexture, a widget showing a whole texture.
using UnityEngine;

public class UITexture : UIWidget
{
    [SerializeField]
    private Texture mTexture;

    public Texture mainTexture
    {
        get
        {
            return mTexture;
        }
        set
        {
            mTexture = value;
        }
    }
}
