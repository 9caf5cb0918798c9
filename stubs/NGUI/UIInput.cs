// Stand-in for NGUI 3 (Tasharen): UIInput, a text field. The typed value is shown on its label; an
// empty, unselected field shows the default text (the label's text when the field first ran).
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public static UIInput selection;

    public UILabel label;

    [SerializeField]
    private string mValue = "";

    [System.NonSerialized]
    private string mDefaultText;

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        if (mDefaultText == null && label != null)
        {
            mDefaultText = label.text;
        }
    }

    public string defaultText
    {
        get
        {
            Init();
            return mDefaultText ?? "";
        }
        set
        {
            Init();
            mDefaultText = value;
            UpdateLabel();
        }
    }

    public string value
    {
        get
        {
            return mValue;
        }
        // Unlike NGUI's UIInput, this setter neither validates the text nor runs onChange
        // handlers: it only stores the value, with null becoming empty, and refreshes the label.
        set
        {
            Init();
            mValue = value ?? "";
            UpdateLabel();
        }
    }

    public bool isSelected
    {
        get
        {
            return selection == this;
        }
        set
        {
            Init();
            if (value)
            {
                selection = this;
            }
            else if (selection == this)
            {
                selection = null;
            }
            UpdateLabel();
        }
    }

    private void OnDisable()
    {
        if (selection == this)
        {
            selection = null;
            UpdateLabel();
        }
    }

    public void UpdateLabel()
    {
        if (label == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(mValue))
        {
            label.text = isSelected ? "" : defaultText;
        }
        else
        {
            label.text = mValue;
        }
    }
}
