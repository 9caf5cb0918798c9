/*
 * Holds a unit's hit points and sends damage and heal amounts as floating text to a
 * DamageTextSpawner on the same object, refreshing the UnitHUD health display. When a spawner
 * exists, Damage leaves the HUD refresh to OnSpawnText, the listener method registered in Awake,
 * so the number changes when its text appears; Heal, Restore and SetHealth refresh at once.
 * LastHealth and LastDamage keep the state before the latest damage, and BugHealthCheck compares
 * them against the text held by a UnitStatsUI in the scene.
 */
using SelroVan;
using SelroVan.GameData;
using UnityEngine;

public class Health : MonoBehaviour, DamageTextSpawner.IListener
{
    // Hit points of unit
    [HideInInspector]
    public int health;

    [HideInInspector]
    public int LastHealth;

    [HideInInspector]
    public int LastDamage;

    [HideInInspector]
    public bool BugHealth;

    [HideInInspector]
    public int maxHealth;

    //hp reduction
    [HideInInspector]
    public int defence;

    private DamageTextSpawner _damageSpawner;
    private UnitHUD _hud;

    private void Awake()
    {
        _damageSpawner = GetComponent<DamageTextSpawner>();
        _hud = GetComponent<UnitHUD>();

        if (_damageSpawner != null)
        {
            _damageSpawner.SetListener(this);
        }
    }

    private void Start()
    {
        if (_damageSpawner != null)
        {
            // The spawner is enabled only at Start, after Awake has registered this object as its
            // listener.
            _damageSpawner.enabled = true;
        }
        UpdateHealthText();

        BugHealthCheck();
    }

    public void SetHealth(int maxHealth, int currentHealth)
    {
        this.maxHealth = maxHealth;
        this.health = currentHealth;

        UpdateHealthText();
    }

    public void Damage(int damage, ServerUnit user, CardData card)
    {
        if (_damageSpawner != null)
        {
            DamageTextSpawner.SpawnText.IconType type = DamageTextSpawner.SpawnText.IconType.Damage;
            // Fire weapon damage shows the flame icon instead of the damage icon; a null user is
            // sent as id -1.
            if(card != null && card.weapon != null && card.weapon.damageType == WeaponData.DamageType.Fire)
            {
                type = DamageTextSpawner.SpawnText.IconType.Flame;
            }
            _damageSpawner.Add(new DamageTextSpawner.SpawnText(type, damage, user != null? user.id: -1));
        }

        // A damage of int.MinValue still spawns its text but leaves health, LastHealth and
        // LastDamage untouched. Other values are subtracted without clamping, so health can go
        // below zero.
        if (damage != int.MinValue)
        {
            LastHealth = health;
            LastDamage = damage;
            health -= damage;
        }

        if (_damageSpawner == null)
        {
            UpdateHealthText();
        }
    }

    public void BugHealthCheck() 
    {
        // Sets BugHealth when no UnitStatsUI exists, or when its newHealth text differs from
        // LastHealth minus LastDamage. For example, LastHealth 10 and LastDamage 3 match only the
        // text "7".
        var damnHealth = (UnitStatsUI)FindObjectOfType(typeof(UnitStatsUI));

        if (damnHealth == null)
        {
            Utils.DebugLog("Bigg Eror. damnHealth = null. BugHealthCheck done");
            BugHealth = true;
            return;
        }

        string unitHealth = damnHealth.newHealth;
        int damage = LastDamage;
        if (unitHealth != (LastHealth - damage).ToString())
        {
            Utils.DebugLog("Da Bigg Eror");
            BugHealth = true;
        }
        else
        {
            Utils.DebugLog("No Da Eror");
            BugHealth = false;
        }


        Utils.DebugLog("BugHealthCheck done");
    }

    public void Heal(int hp)
    {
        if (_damageSpawner != null)
        {
            _damageSpawner.Add(new DamageTextSpawner.SpawnText(DamageTextSpawner.SpawnText.IconType.Heal, hp, -1));
        }

        // Unlike Damage, healing clamps: health 8, maxHealth 10 and heal 5 give 13, which is
        // clamped to 10.
        health += hp;
        health = Mathf.Clamp(health, 0, maxHealth);

        UpdateHealthText();
    }

    public void Restore()
    {
        health = maxHealth;
        UpdateHealthText();
    }

    public void SetDamageVisible(bool visible)
    {
        if (_damageSpawner != null)
        {
            _damageSpawner.SetVisible(visible);
        }
    }

    public void AddToDamageSpawner(DamageTextSpawner.SpawnText text)
    {
        if (_damageSpawner != null)
        {
            _damageSpawner.Add(text);
        }
    }

    public void SpawnText(string text)
    {
        if (_damageSpawner != null)
        {
            _damageSpawner.SpawnNormalText(text);
        }
    }

    public void SetDamageManualSpawn(bool val, int unitId = -1)
    {
        if (_damageSpawner != null)
        {
            _damageSpawner.SetManulSpawn(val, unitId);
        }
    }

    public void ManualDamageSpawn(int unitId = -1)
    {
        if (_damageSpawner != null)
        {
            _damageSpawner.ManualSpawn(unitId);
        }
    }

    public int GetDamageQueueCount()
    {
        if (_damageSpawner != null)
        {
            return _damageSpawner.GetDamageMessagesCount();
        }
        // Zero when there is no spawner.
        return 0;
    }

    public void ClearDamageQueue()
    {
        if (_damageSpawner != null)
        {
            _damageSpawner.Clear();
        }
    }

    private void UpdateHealthText()
    {
        if (_hud != null)
        {
            _hud.UpdateHealth();
        }
    }

    public void OnSpawnText()
    {
        UpdateHealthText();
    }
}
