/*
 * Spawns a copy of buttonPrefab as a child of this object and sets it up from the inspector
 * fields: label text, click target, size, widget depth, collider depth, highlight and disabled
 * state. The copy is made once, on Awake or on the first read of the instance property, whichever
 * comes first, and is then cached. OnEnable and OnLocalize only reapply the text to the cached
 * copy.
 */
using System;
using UnityEngine;

/// <summary>
/// Created instance of prefab in runtime.
/// </summary>
public class ButtonReference : MonoBehaviour
{
    public GameButtonUI buttonPrefab;
    public int depthOffset;
    public int colliderOffset;
    
    public string text;
    public int width;
    public int height;
    public bool isHighlight;
    public bool isDisabled;

    public GameObject target;
    public string targetFunction;

    /// <summary>
    /// Stays null while buttonPrefab is unassigned, so each later Init tries again.
    /// </summary>
    private GameButtonUI _instance;

    public GameButtonUI instance
    {
        get
        {
            // Reading the property before Awake has run still builds the button, so script
            // execution order does not matter to callers.
            Init();
            return _instance;
        }
    }

    void Awake()
	{
        Init();
	}

    private void Init()
    {
        // Awake and the getter both call Init, so this guard stops a second instantiation once a
        // button exists.
        if (_instance != null)
        {
            return;
        }
        Utils.DestroyChildren(transform);
        _instance = UpdateButton();
    }

    public void OnEnable()
    {
        UpdateText();
    }

    public void OnLocalize()
    {
        UpdateText();
    }


    /// <summary>
    /// Each direct call makes another copy without touching _instance or the existing children.
    /// </summary>
    public GameButtonUI UpdateButton()
    {
        if (buttonPrefab == null)
        {
            return null;
        }

        GameObject instance = (GameObject)Instantiate(buttonPrefab.gameObject);
        // The copy takes this object's name instead of the prefab name with the "(Clone)" suffix
        // that Instantiate adds.
        instance.name = name;
        instance.transform.parent = transform;
        // Resetting the local transform puts the button exactly on this object's pivot at unit
        // scale, whatever the prefab's own values were.
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;
        instance.transform.localScale = Vector3.one;

        GameButtonUI button = instance.GetComponent<GameButtonUI>();
        
        if (!String.IsNullOrEmpty(text))
        {
            button.SetText(text, true);
        }

        if (target != null && !String.IsNullOrEmpty(targetFunction))
        {
            button.SetTarget(target, targetFunction);
        }
        else if (button.buttonMessage != null)
        {
            string path = String.Empty;
            // Walks from this transform up to the root, without including the root, and prepends
            // each name. For Root/Panel/Ok this gives "Panel.Ok.", and it stays empty if this
            // object is the root.
            for (Transform currentTransform = transform; currentTransform != transform.root; currentTransform = currentTransform.parent)
            {
                path = currentTransform.name + "." + path;
            }

            Debug.LogError("Button reference without target: " + path);
        }

        // Zero or a negative value keeps the prefab's own width or height.
        if (width > 0)
        {
            button.SetWidth(width);
        }
        
        if (height > 0)
        {
            button.SetHeight(height);
        }

        if (depthOffset != 0)
        {
            UIUtils.IncreaseWidgetDepth(instance, depthOffset);
        }

        if (colliderOffset != 0 && button.colliderToResize != null)
        {
            // Vector3 is a struct, so the center is copied, changed and written back. For example,
            // z = 0 with colliderOffset = -2 gives z = -2.
            Vector3 center = button.colliderToResize.center;
            center.z += colliderOffset;
            button.colliderToResize.center = center;
        }
        
        if (isHighlight)
        {
            button.SetHighlight(true);
        }

        if (isDisabled)
        {
            button.SetEnabled(false);
        }

        return button;
    }

    /// <summary>
    /// Empty text leaves the prefab's own label unchanged.
    /// </summary>
    private void UpdateText()
    {
        if (_instance != null && !String.IsNullOrEmpty(text))
        {
            _instance.SetText(text, true);
        }
    }
	
}
