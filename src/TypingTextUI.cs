/*
 * Types a localized text into a label one symbol at a time each time the object is enabled, and
 * scrolls the label up when it outgrows the clipping panel. The first Close, or the Escape key,
 * sets speedFactor to 0 so the rest appears without delay. A Close after that, or after typing has
 * finished, hides the object.
 */
using System.Collections;
using System.Text;
using UnityEngine;

public class TypingTextUI : MonoBehaviour
{
    public string textKey;
    private string localizedText;
    [Range(0f, 1f)]
    public float speedFactor;

    public UILabel text;
    public UIPanel clippingPanel;

    public float maxSymbolDelay = 0.05f;
    public float minSymbolDelay = 0.01f;

    private Transform _textTransform;
    public Vector3 moveUpVector;

    private int _currentSymbol;
    private int _symbolsCount;

    private StringBuilder _stringBuilder;

    private Vector3 _startTextPosition;

    private bool _isClicked;

    private void Start()
    {

    }

    public void OnEnable()
    {
        _isClicked = false;
        if (_textTransform == null)
        {
            _textTransform = text.transform;
            _startTextPosition =_textTransform.localPosition;
        }
        // speedFactor scales every per-symbol delay; it is reset to 1 here, which replaces the
        // inspector value.
        speedFactor = 1;
        _currentSymbol = 0;
        localizedText = LocalizationUtils.LocalizeText(textKey);
        _symbolsCount = localizedText.Length;
        text.text = string.Empty;
        _stringBuilder = new StringBuilder();
        _textTransform.localPosition = _startTextPosition;
        StartCoroutine(PrintWithDelay());
    }

    private IEnumerator PrintWithDelay()
    {
        // Each delay is a random value between the min and max delays multiplied by speedFactor,
        // so a factor of 0 makes it zero.
        yield return new WaitForSeconds(Random.Range(minSymbolDelay, maxSymbolDelay) * speedFactor);
        char currentSymbol = localizedText[_currentSymbol];
        int delta = 1;
        // A '[' starts a tag that is copied whole so the label never shows half a tag: 3
        // characters when ']' is two ahead (e.g. "[-]"), 8 when it is seven ahead (e.g.
        // "[ff0000]"), otherwise just the '['.
        if (currentSymbol == '[')
        {
            if (_currentSymbol + 2 < _symbolsCount && localizedText[_currentSymbol + 2] == ']' )
            {
                delta = 3;
            }
            else if (_currentSymbol + 7 < _symbolsCount && localizedText[_currentSymbol + 7] == ']' )
            {
                delta = 8;
            } else{
                Debug.Log("Not closed tag [ found on position " + _currentSymbol);
            }
            string marker = localizedText.Substring(_currentSymbol, delta);
            _stringBuilder.Append(marker);
        }
        else
        {
            _stringBuilder.Append(localizedText[_currentSymbol]);
        }
        text.text = _stringBuilder.ToString();
        // When the label height plus its upward offset exceeds the panel height, the label moves
        // up by one moveUpVector step for this symbol.
        if (text.height - _textTransform.localPosition.y > clippingPanel.height)
        {
            _textTransform.localPosition += moveUpVector;
        }
        _currentSymbol += delta;
        // Each symbol starts a new coroutine instead of looping; reaching the end sets _isClicked,
        // so the next Close hides the text.
        if (_currentSymbol < _symbolsCount)
        {
            StartCoroutine(PrintWithDelay());
        }
        else
        {
            _isClicked = true;
        }
    }

    public void Close()
    {
        if (_isClicked)
        {
            UIUtils.SetActive(gameObject, false);
            StopCoroutine(PrintWithDelay());
            text.text = string.Empty;
        }
        else
        {
            _isClicked = true;
            speedFactor = 0;
        }
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Close();
            return;
        }
    }
}
