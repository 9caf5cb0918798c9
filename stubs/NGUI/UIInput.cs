// Stand-in for NGUI 3 (Tasharen): UIInput, a text field. The typed value is shown on its label; an
// empty, unselected field shows the default text (the label's text when the field first ran).
using UnityEngine;

public class UIInput : MonoBehaviour
{
    /// <summary>The field that has the keyboard focus.</summary>
    public static UIInput selection;

    /// <summary>Label the value is shown on.</summary>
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

    /// <summary>Text shown while the field is empty.</summary>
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

    /// <summary>The text typed into the field.</summary>
    public string value
    {
        get
        {
            return mValue;
        }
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

    /// <summary>Shows the value on the label (the default text when empty and not selected).</summary>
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
