/*
 * Floats a unit's health, effort, hand-size and defence numbers over the unit in the UI layer, and
 * fills a clipped health bar. Awake records each child widget's original alpha, finds the UI
 * camera and the health bar's full clipped width, dims the widgets, and adds four SmoothValue
 * components. Each SmoothValue is given one of the On...ValueChange callbacks, which write the
 * labels. The Update* methods read the owner and pass new targets to them. LateUpdate repositions
 * and rescales the panel every frame while an owner and both cameras exist; otherwise it disables
 * the component, and SetOwner turns it back on.
 */
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Statuses;

public class UnitStatsUI : MonoBehaviour
{
    public Color allyColor;
    public Color enemyColor;

    public Color healthColor;

    public UILabel health;
    public string newHealth;
    public UILabel effort;
    public UILabel cards;
    public UILabel defence;

    public UITiledSlicedSprite healthBar;

    public UILabel unitId;

    /// <summary>
    /// Copied into each SmoothValue only in Awake, so changing it afterwards does not affect
    /// running components.
    /// </summary>
    public float valueChangeDuration = 0.5f;

    /// <summary>
    /// Multiplier applied to each widget's original alpha while this is not the current unit.
    /// </summary>
    public float disabledAlpha = 0.3f;
    public float minScale = 0.5f;
    public float maxScale = 1.2f;
    /// <summary>
    /// Multiplies both minScale and maxScale when DeviceInfo.NeedIncreaseUiSize returns true.
    /// </summary>
    public float highDpiScaleMul = 1.0f;

    [HideInInspector]
    public Vector3 offset;

    private Unit _owner;

    private Camera _uiCamera;

    private UIWidget[] _widgets;
    /// <summary>
    /// Original alpha of each widget, at the same index as _widgets; SetIsCurrentUnit multiplies
    /// from these, so repeated calls never compound the dimming.
    /// </summary>
    private float[] _widgetsAlpha;

    /// <summary>
    /// Full-health width of the bar, used as the 100% reference when clipping.
    /// </summary>
    private int _initClipWidth;

    private SmoothValue _healthSmoothValue;
    private SmoothValue _effortSmoothValue;
    private SmoothValue _cardsSmoothValue;
    private SmoothValue _defenceSmoothValue;

    /// <summary>
    /// Alpha multiplier for the current unit; SetIsEnemy lowers it to 0.9 for enemies, and it takes
    /// effect at the next SetIsCurrentUnit(true).
    /// </summary>
    private float _enabledAlpha = 1.0f;

    void Awake()
    {
        _widgets = GetComponentsInChildren<UIWidget>();
        _widgetsAlpha = new float[_widgets.Length];
        for (int i = 0; i < _widgets.Length; i++)
        {
            _widgetsAlpha[i] = _widgets[i].color.a;
        }

        UICamera uiCamera = (UICamera)FindObjectOfType(typeof(UICamera));
        if (uiCamera != null)
        {
            _uiCamera = uiCamera.gameObject.GetComponent<Camera>();
        }

        if (healthBar != null)
        {
            _initClipWidth = healthBar.clippedWidth;
        }

        // Must run after the alpha cache is filled, since it reads _widgetsAlpha; the panel starts
        // dimmed.
        SetIsCurrentUnit(false);

        _healthSmoothValue = gameObject.AddComponent<SmoothValue>();
        _healthSmoothValue.Init(OnHealthValueChange);

        _effortSmoothValue = gameObject.AddComponent<SmoothValue>();
        _effortSmoothValue.Init(OnEffortValueChange);

        _cardsSmoothValue = gameObject.AddComponent<SmoothValue>();
        _cardsSmoothValue.Init(OnCardsValueChange);

        _defenceSmoothValue = gameObject.AddComponent<SmoothValue>();
        _defenceSmoothValue.Init(OnDefenceValueChange);

        _healthSmoothValue.duration = valueChangeDuration;
        _effortSmoothValue.duration = valueChangeDuration;
        _cardsSmoothValue.duration = valueChangeDuration;
        _defenceSmoothValue.duration = valueChangeDuration;
    }

    void LateUpdate()
    {
        if (!HasOwner() || Camera.main == null || _uiCamera == null)
        {
            enabled = false;
            return;
        }

        Transform cameraTransform = Camera.main.transform;
        Vector3 pos = _owner.GetTransform().position;
        pos += cameraTransform.rotation * offset;

        Vector3 viewPortPos = Camera.main.WorldToViewportPoint(pos);
        Vector3 uiTargetPosition = _uiCamera.ViewportToWorldPoint(viewPortPos);
        Vector3 screenPosition = _uiCamera.ViewportToScreenPoint(viewPortPos);

        // Scale depends on the screen height at the label's position. With minScale 0.5 and
        // maxScale 1.2, y at half height gives 1.2 - 0.5*0.5 = 0.95, the top gives 0.7 and the
        // bottom 1.2, so labels lower on screen are drawn larger.
        float scale = (screenPosition.y / Screen.height);
        float minS = minScale;
        float maxS = maxScale;
        if (DeviceInfo.NeedIncreaseUiSize())
        {
            minS *= highDpiScaleMul;
            maxS *= highDpiScaleMul;
        }

        scale *= minS;
        scale = maxS - scale;

        Vector3 localScale = transform.localScale;
        localScale.x = scale;
        localScale.y = scale;
        transform.localScale = localScale;

        transform.position = uiTargetPosition;

        // Local x and y are rounded to whole units and z is zeroed, so the panel sits on the UI
        // plane.
        Vector3 localPos = transform.localPosition;
        localPos.x = Mathf.RoundToInt(localPos.x);
        localPos.y = Mathf.RoundToInt(localPos.y);
        localPos.z = 0;
        transform.localPosition = localPos;
    }

    public void SetOwner(Unit owner)
    {
        _owner = owner;
        if (HasOwner())
        {
            enabled = true;
        }
    }

    public void SetIsCurrentUnit(bool val)
    {
        float mul = val ? _enabledAlpha : disabledAlpha;
        for (int i = 0; i < _widgets.Length; i++)
        {
            Color col = _widgets[i].color;
            col.a = _widgetsAlpha[i] * mul;
            _widgets[i].color = col;
        }
    }

    public void SetIsEnemy(bool val)
    {
        // Only RGB is overwritten on each widget, so the alpha set by SetIsCurrentUnit is kept.
        Color syncColor = val ? enemyColor : allyColor;
        for (int i = 0; i < _widgets.Length; i++)
        {
            Color col = _widgets[i].color;
            col.r = syncColor.r;
            col.g = syncColor.g;
            col.b = syncColor.b;
            _widgets[i].color = col;
        }

        // Set after the loop so the health label gets its own tint, overriding the plain side
        // colour just given to it.
        health.color = healthColor * syncColor;

        _enabledAlpha = val ? 0.9f : 1.0f;
    }

    public void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);

        if (visible)
        {
            // Positions the panel at once, without waiting for the frame's LateUpdate; with no
            // owner this also disables the component.
            LateUpdate();
        }
    }

    public void UpdateHealth()
    {
        if (!HasOwner() || health == null || _owner.GetHealth() == null)
        {
            return;
        }

        Health hp = _owner.GetHealth();
        _healthSmoothValue.SetTargetValue(hp.health);

        // Health changes also refresh the effect display, which here only hides the unit id label.
        UpdateEffects();
    }

    public void UpdateEffort()
    {
        if (!HasOwner())
        {
            return;
        }

        _effortSmoothValue.SetTargetValue(_owner.GetEffort());
    }

    public void UpdateCards()
    {
        _cardsSmoothValue.SetTargetValue(_owner.GetHandSize());
    }
    
    public void UpdateDefence()
    {
        _defenceSmoothValue.SetTargetValue(_owner.defencePoints);
    }

    public void UpdateEffects()
    {
        if (unitId == null || !HasOwner())
        {
            return;
        }

        unitId.enabled = false;
    }

    private bool HasOwner()
    {
        return _owner != null;
    }

    private void OnHealthValueChange(float val)
    {
        Health hp = _owner.GetHealth();

        int intVal = (int) val;
        health.text = intVal.ToString();

        if (healthBar != null)
        {
            // The bar width follows the displayed integer value: 30 of 120 max with a 200 full
            // width gives 0.25 * 200 = 50; negative health clamps the width to 0.
            float perc = intVal/(float) hp.maxHealth;
            int clipWidth = (int) (_initClipWidth*perc);
            if (clipWidth < 0)
            {
                clipWidth = 0;
            }

            healthBar.clippedWidth = clipWidth;
        }
        
        // Mirrors the label text as a public string after each step.
        newHealth = health.text;
    }

    private void OnEffortValueChange(float val)
    {
        effort.text = ((int) val).ToString();
    }

    private void OnCardsValueChange(float val)
    {
        if (cards != null)
        {
            cards.text = ((int) val).ToString();
        }
    }
    
    private void OnDefenceValueChange(float val)
    {
        if (defence != null)
        {
            defence.text = ((int) val).ToString();
        }
    }

}
