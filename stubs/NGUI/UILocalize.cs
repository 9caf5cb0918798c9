// Stand-in for NGUI 3 (Tasharen): UILocalize, which puts the localized text of `key` on its object's UILabel
// (or an input field's default text) when started, enabled and when the language changes.
using System.Collections.Generic;
using UnityEngine;

public class UILocalize : MonoBehaviour
{
    private static readonly List<UILocalize> mLive = new List<UILocalize>();

    public string key;

    public string value
    {
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            UILabel label = GetComponent<UILabel>();
            if (label != null)
            {
                UIInput input = NGUITools.FindInParents<UIInput>(gameObject);
                if (input != null && input.label == label)
                {
                    input.defaultText = value;
                }
                else
                {
                    label.text = value;
                }
                return;
            }
            // Without a label, this stub sets the default text of a UIInput on the same object,
            // while NGUI's UILocalize has no such branch and instead sets a UISprite's spriteName,
            // which is ignored here.
            UIInput own = GetComponent<UIInput>();
            if (own != null)
            {
                own.defaultText = value;
            }
        }
    }

    private void OnEnable()
    {
        if (!mLive.Contains(this))
        {
            mLive.Add(this);
        }
        OnLocalize();
    }

    private void OnDisable()
    {
        mLive.Remove(this);
    }

    private void OnDestroy()
    {
        mLive.Remove(this);
    }

    private void Start()
    {
        OnLocalize();
    }

    public void OnLocalize()
    {
        if (string.IsNullOrEmpty(key))
        {
            UILabel label = GetComponent<UILabel>();
            if (label != null)
            {
                key = label.text;
            }
        }
        if (!string.IsNullOrEmpty(key))
        {
            value = Localization.Get(key);
        }
    }

    public static void RefreshAll()
    {
        UILocalize[] live = mLive.ToArray();
        foreach (UILocalize loc in live)
        {
            if (loc != null && loc.isActiveAndEnabled)
            {
                loc.OnLocalize();
            }
        }
    }
}
