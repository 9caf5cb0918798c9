/*
 * Manages a unit's HUD: a highlight object turned toward the main camera and a UnitStatsUI panel
 * spawned under the scene's GameUI. Awake needs a Unit on the same object, otherwise the component
 * disables itself and creates nothing. Enabling and disabling the component shows and hides the
 * panel, and destroying it destroys the panel. The Update methods forward to the panel and do
 * nothing when no panel was created.
 */
using UnityEngine;

public class UnitHUD : MonoBehaviour
{
    public GameObject highlight;

    public UnitStatsUI statsUiPrefab;
    public UnitStatsUI statsUiPrefabSmallScreeen;

    public Vector3 statsOffset;

    private UnitStatsUI _statsInstance;
    private Unit _owner;

    private void Awake()
    {
        _owner = GetComponent<Unit>();
        if (_owner == null)
        {
            enabled = false;
            return;
        }

        SetHighlightVisible(false);

        // On small screens the alternate prefab replaces statsUiPrefab for this instance, if one
        // is assigned.
        if (ApplicationWrapper.IsSmallScreen && statsUiPrefabSmallScreeen != null)
        {
            statsUiPrefab = statsUiPrefabSmallScreeen;
        }

        GameUI gameUI = (GameUI)FindObjectOfType(typeof(GameUI));

        if (statsUiPrefab != null && gameUI != null)
        {
            _statsInstance = ((GameObject)Instantiate(statsUiPrefab.gameObject)).GetComponent<UnitStatsUI>();
            _statsInstance.SetOwner(_owner);
            _statsInstance.offset = statsOffset;

            // The panel lives under GameUI rather than under the unit, which is why OnDestroy
            // destroys it explicitly.
            Utils.ParentTo(_statsInstance.gameObject, gameUI.transform);
        }

        // Moves the highlight material from queue 3000 to 3001 so it draws after objects still at
        // 3000; because the material is shared, only the first unit changes it and later ones see
        // 3001 and skip.
        if (highlight != null && highlight.renderer.sharedMaterial.renderQueue == 3000)
        {
            highlight.renderer.sharedMaterial.renderQueue += 1;
        }
    }

    private void OnDestroy()
    {
        if (_statsInstance != null)
        {
            Destroy(_statsInstance.gameObject);
        }
    }

    private void Update()
    {
        // Without a highlight or camera the component turns itself off, which also hides the stats
        // panel through OnDisable.
        if (highlight == null || Camera.main == null)
        {
            enabled = false;
            return;
        }

        Vector3 camPos = Camera.main.transform.position;
        Quaternion rot = Utils.GetRotation(highlight.transform, camPos);
        highlight.transform.rotation = rot;
    }

    private void OnEnable()
    {
        SetStatsVisible(true);
    }

    private void OnDisable()
    {
        SetStatsVisible(false);
    }

    public void SetHighlightVisible(bool visible)
    {
        if (highlight == null)
        {
            return;
        }

        // Chooses the enemy or ally highlight material when MaterialManager exists; otherwise the
        // current material stays and only visibility changes.
        if (SingletonOneScene<MaterialManager>.IsExists() && _owner != null)
        {
            Material highlightMaterial = _owner.IsEnemy()
                ? SingletonOneScene<MaterialManager>.Instance().highlightEnemy
                : SingletonOneScene<MaterialManager>.Instance().highlightAlly;

            if (highlightMaterial != null)
            {
                highlight.renderer.sharedMaterial = highlightMaterial;
            }
            else
            {
                Log.Error("Missing material for highlight current unit!");
            }
        }

        highlight.renderer.enabled = visible;
    }

    public void SetIsCurrentUnit(bool val)
    {
        if (_statsInstance == null)
        {
            return;
        }

        _statsInstance.SetIsCurrentUnit(val);
    }

    public void SetStatsVisible(bool visible)
    {
        if (_owner == null)
        {
            return;
        }

        if (_statsInstance != null)
        {
            _statsInstance.SetVisible(visible);
        }
    }

    public UnitStatsUI GetStatsInstance()
    {
        return _statsInstance;
    }

    ///Обновляем всё ХУДа
    public void UpdateAll()
    {
        UpdateIsEnemy();
        UpdateHealth();
        UpdateEffort();
        UpdateCards();
        UpdateDefence();
        UpdateEffects();
    }

    ///Обновляем енергию в ХУД
    public void UpdateEffort()
    {
        if (_statsInstance == null)
        {
            return;
        }

        _statsInstance.UpdateEffort();
    }

    ///Обновляем здоровье в ХУД
    public void UpdateHealth()
    {
        if (_statsInstance == null)
        {
            return;
        }

        _statsInstance.UpdateHealth();
    }

    ///Обновляем карты в ХУД
    public void UpdateCards()
    {
        if (_statsInstance == null)
        {
            return;
        }

        _statsInstance.UpdateCards();
    }

    ///Обновляем счетчик защиты в ХУД
    public void UpdateDefence()
    {
        if (_statsInstance == null)
        {
            return;
        }

        _statsInstance.UpdateDefence();
    }

    ///Обновляем эффекты
    public void UpdateEffects()
    {
        if (_statsInstance == null)
        {
            return;
        }

        _statsInstance.UpdateEffects();
    }

    ///Обновляем флаг силуета
    private void UpdateIsEnemy()
    {
        if (_statsInstance == null && _owner != null)
        {
            return;
        }

        _statsInstance.SetIsEnemy(_owner.IsEnemy());
    }

    /// <summary>
    /// Можно ли двигать юнита
    /// </summary>
    private bool IsOwnerMovable()
    {
        return _owner != null ? _owner.IsMovable() : false;
    }
}
