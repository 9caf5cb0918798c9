/*
 * A single progress dialog reached through static methods. SetInstance registers it, ShowProgress
 * shows it with a localized text, and Hide turns it off. With no registered instance, ShowProgress
 * only logs the key. A delayed show keeps the content object hidden until Update has counted
 * SHOW_DELAY down.
 */
using UnityEngine;

public class ProgressDialogUI : MonoBehaviour
{
    // a dialog asked to show with delay keeps its content hidden this long, so quick answers don't flash it
    private const float SHOW_DELAY = 1f;

    public UILabel textLabel;
    public GameObject content;

    private static ProgressDialogUI _instance;

    private float _delayLeft;

    public static void SetInstance(ProgressDialogUI instance)
    {
        _instance = instance;
    }

    public static void ShowProgress(string textKey, bool withDelay = false)
    {
        if (_instance == null)
        {
            Debug.Log("Progress: " + textKey);
            return;
        }
        _instance.Show(textKey, withDelay);
    }

    public static void Hide()
    {
        if (_instance == null)
        {
            return;
        }
        _instance._delayLeft = 0f;
        UIUtils.SetActive(_instance.gameObject, false);
    }

    void OnDestroy()
    {
        // Only the registered dialog clears the static reference, so destroying another copy
        // leaves the reference in place.
        if (_instance == this)
        {
            _instance = null;
        }
    }

    void Update()
    {
        if (_delayLeft <= 0f)
        {
            return;
        }

        _delayLeft -= Time.deltaTime;
        if (_delayLeft <= 0f)
        {
            UIUtils.SetActive(content, true);
        }
    }

    private void Show(string textKey, bool withDelay)
    {
        if (textLabel != null)
        {
            LocalizationUtils.SetLabelText(textLabel, textKey);
        }

        bool wasShown = gameObject.activeSelf && (content == null || content.activeSelf);
        UIUtils.SetActive(gameObject, true);

        // The delay applies only when the dialog isn't already fully visible, so an open dialog
        // given a new text doesn't blink off. Without a content object, the dialog shows at once.
        if (withDelay && !wasShown && content != null)
        {
            _delayLeft = SHOW_DELAY;
            UIUtils.SetActive(content, false);
        }
        else
        {
            _delayLeft = 0f;
            UIUtils.SetActive(content, true);
        }
    }
}
