/*
 * Shows a hero dialog window with a character portrait, name and text. On the first message it
 * fades the background in with a TweenAlpha, and the labels stay hidden until EndAnimation or
 * OnEndAnimateBackground shows them. While active, it is subscribed to the hardware back button,
 * which hides it.
 */
using UnityEngine;

public class GameMessageUI : MonoBehaviour
{
    public UILabel nameLabel;
    public UILabel textLabel;
    public UITexture portrait;
    public UISprite portraitFrame;
    public UISprite background;
    public GameObject windowRoot;
    public float windowScaleForHighDPI = 1f;

    void Awake()
    {
        if (windowRoot != null)
        {
            // On high-DPI devices the whole window is scaled uniformly by windowScaleForHighDPI;
            // otherwise its scale is set to 1.
            var scale = DeviceInfo.IsHighDPI() ? windowScaleForHighDPI : 1f;
            windowRoot.transform.localScale = new Vector3(scale, scale, scale);
        }
    }
    
    public void SetPortrait(string portraitName)
    {
        if (portrait == null)
            return;
        var portraitTexture = GetPortrait(portraitName);
        // If loading fails, the previous portrait stays.
        if (portraitTexture != null)
        {
            portrait.mainTexture = portraitTexture;
        }        
    }

    public void SetNameAndText(string nameStr, string textStr)
    {
        LocalizationUtils.SetLabelText(nameLabel, nameStr);
        LocalizationUtils.SetLabelText(textLabel, textStr);
    }

    public void SetEnabled(bool val, bool isFirstMessage = false)
    {
        gameObject.SetActive(val);
        if(val && isFirstMessage)
        {
            nameLabel.gameObject.SetActive(false);
            textLabel.gameObject.SetActive(false);
            StartAnimateBackground();
        }
    }

    public bool IsEnabled()
    {
        return gameObject.activeSelf;
    }

    public bool IsAnimate()
    {
        // The window counts as animating only while a TweenAlpha on the background is enabled.
        var animation = background.GetComponent<TweenAlpha>();
        return (animation != null && animation.enabled == true);        
    }

    public void EndAnimation()
    {
        TweenAlpha animation = background.GetComponent<TweenAlpha>();
        if(animation)
        {
            // Jumps the tween to its end state before stopping it, so the background is left fully
            // faded in.
            animation.Sample(1, true);
            animation.enabled = false;
        }
        OnEndAnimateBackground();
    }

    public void OnEndAnimateBackground()
    {
        nameLabel.gameObject.SetActive(true);
        textLabel.gameObject.SetActive(true);
    }

    private void StartAnimateBackground()
    {
        var animation = background.GetComponent<TweenAlpha>();
        if (animation == null)
            return;
        // Restarts from the beginning, so a later first message fades in again.
        animation.ResetToBeginning();
        animation.enabled = true;
    }

    public static Texture GetPortrait(string _name)
    {
        // Loads from a Resources folder by name.
        return Resources.Load<Texture>("Textures/Message window/" + _name);
    }

    public void deactivateBackKlick()
    {
        SetEnabled(false);
    }
    
    public void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keep the back-button handler registered
        // only while the dialog is active.
        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(deactivateBackKlick);
    }

    public void OnDisable()
    {
        SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(deactivateBackKlick);
    }

}
