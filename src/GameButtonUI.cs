/*
 * Wraps a button and keeps its visual parts in step. SetEnabled toggles the click message, a
 * disable overlay, the click sound and the normal graphic, while SetHighlight swaps the highlight
 * and normal objects. _isEnabled and _isHighlight hold the remembered states. Disabling only hides
 * the highlight on screen, so re-enabling brings it back. Text is localized into every child
 * UILabel, and SetWidth and SetHeight resize child sprites, shrinking labels and the collider
 * together.
 */
using UnityEngine;

public class GameButtonUI : MonoBehaviour {

    public BoxCollider          colliderToResize;
    public UISprite             image;
    public GameObject           highlight;
    public GameObject           marker;
    public GameObject           disableOverlay;
    [Range(0.1f, 1.0f)]
    public float                textBoundsPart = 1f;
    public UIButtonMessage      buttonMessage;
    /// <summary>
    /// When set, SetEnabled leaves buttonMessage alone, so clicks still go through while the button
    /// only looks disabled.
    /// </summary>
    public bool                 leaveMessageEnabled;
    public UIPlaySound          playSound;
    public AudioClip            soundWhenDisabled;
    public string               text;
    public GameObject           normal;
    public bool                 hideNormalIfDisabled;
    /// <summary>
    /// Makes the highlight follow the press in OnPress.
    /// </summary>
    public bool                 isPressSwithButton;

    private bool                _isEnabled = true;
    /// <summary>
    /// Clip and switchSounds of playSound from before the first swap to soundWhenDisabled, restored
    /// on enable.
    /// </summary>
    private AudioClip           _originalSound;
    private bool                _isHighlight;
    private bool _originalSwitchSounds;
    
    public void Start()
    {
        // Start, OnEnable and OnLocalize all reapply text, so labels show the current language
        // after activation or a localization refresh.
        if(!string.IsNullOrEmpty(text))
            SetText(text);     
    }

    public void OnEnable()
    {
        if (!string.IsNullOrEmpty(text))
            SetText(text);
    }

    public void OnLocalize()
    {
        if (!string.IsNullOrEmpty(text))
            SetText(text);
    }

    public void SetVisible(bool isVisible)
    {
        this.gameObject.SetActive(isVisible);
    }
    
    public bool IsEnabled()
    {
        return _isEnabled;
    }

    public void SetEnabled(bool isEnabled)
    {
        if (buttonMessage != null && !leaveMessageEnabled)
            buttonMessage.enabled = isEnabled;
        if (disableOverlay != null)
            disableOverlay.SetActive(!isEnabled);
        if (_isEnabled != isEnabled && playSound != null && soundWhenDisabled != null)//если изменилось состояние и определенные звуки для этого состояния
        {
            if (_originalSound == null)//если нет запомненого оригинального звука
            {
                _originalSound = playSound.audioClip;
                _originalSwitchSounds = playSound.switchSounds;
            }
            // Enabling restores the cached clip and switch setting; disabling plays
            // soundWhenDisabled with switchSounds off.
            playSound.audioClip = isEnabled ? _originalSound : soundWhenDisabled;
            playSound.switchSounds = isEnabled ? _originalSwitchSounds : false;
        }

        var oldHighlight = _isHighlight;
        // The highlight is drawn only while enabled, then _isHighlight is restored. A highlighted
        // button that is disabled and re-enabled therefore shows its highlight again.
        SetHighlight(isEnabled && _isHighlight);
        // Runs after SetHighlight, so it overrides the state of the normal graphic set there.
        if(hideNormalIfDisabled && normal != null)
        {
            UIUtils.SetActive(normal.gameObject, isEnabled);
        }
        _isHighlight = oldHighlight;
        _isEnabled = isEnabled;
    }

    public void SetHighlight(bool isHighlight)
    {
        _isHighlight = isHighlight;
        if (highlight != null)
        {
            UIUtils.SetActive(highlight.gameObject, isHighlight);
        }
        if(normal != null)
        {
            UIUtils.SetActive(normal.gameObject, !isHighlight);
        }
    }

    public bool IsHighlight()
    {
        return _isHighlight;
    }

    public void SetImageName(string imageName)
    {
        if (image != null)
        {
            image.spriteName = imageName;
        }
    }

    public void SetText(string text, bool doLocalize = true)
    {
        // Every UILabel under the button gets the same text.
        var labels = Utils.GetComponentsInChildren<UILabel>(transform);
        foreach (var label in labels)
        {
            if (doLocalize)
            {
                LocalizationUtils.SetLabelText(label, text);
            }
            else
            {
                label.text = text;
            }
        }
    }

    public void SetWidth(int width)
    {
        var sprites = Utils.GetComponentsInChildren<UISprite>(transform);
        foreach (var aSprite in sprites)
        {
            aSprite.width = width;
        }
        var labels = Utils.GetComponentsInChildren<UILabel>(transform);
        foreach (var uiLabel in labels)
        {
            if (uiLabel.overflowMethod == UILabel.Overflow.ShrinkContent)
                uiLabel.width = (int)(width * textBoundsPart);
        }
        if (colliderToResize != null )
        {
            // Only the collider's x size changes; y and z keep their values.
            var size = colliderToResize.size;
            size.x = width;
            colliderToResize.size = size;
        }
    }

    public void SetHeight(int height)
    {
        var sprites = Utils.GetComponentsInChildren<UISprite>(transform);
        foreach (var aSprite in sprites)
        {
            aSprite.height = height;
        }
        var labels = Utils.GetComponentsInChildren<UILabel>(transform);
        foreach (var uiLabel in labels)
        {
            if (uiLabel.overflowMethod == UILabel.Overflow.ShrinkContent)
                uiLabel.height = (int)(height * textBoundsPart);
        }
        if (colliderToResize != null)
        {
            var size = colliderToResize.size;
            size.y = height;
            colliderToResize.size = size;
        }
    }

    public void SetTarget(GameObject target, string functionName)
    {
        if (buttonMessage == null)
            return;
        buttonMessage.target = target;
        buttonMessage.functionName = functionName;
    }

    public void SetMarkerVisible(bool isVisible)
    {
        UIUtils.SetActive(marker, isVisible);
    }

    public void OnPress(bool isPressed)
    {
        if (_isEnabled && isPressSwithButton)
        {
            // Shows the highlight directly without touching _isHighlight, and only while enabled.
            UIUtils.SetActive(highlight, isPressed);
        }
    }
}
