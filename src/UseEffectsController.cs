/*
 * Coordinates the visible effects of one unit's action on target units or cells. An Init overload
 * records the attacker, targets, hit mode and a one-shot action callback, and makes the animators
 * keep animating. Hit events then reach OnHitEvent, which runs the callback once, switches the
 * targets' health to manual damage spawning, and plays animation, hit effect, damage and sound for
 * each target. In bullet mode, OnHitEvent only spawns a bullet and queues its countdown, and
 * Update delivers the hits when that countdown expires. Clear restores culling and automatic
 * damage so the controller can take the next Init.
 */
using UnityEngine;
using System.Collections.Generic;

public class UseEffectsController
{
    private Type _type;
    private Unit _unit;
    private List<Unit> _targets;
    private List<Cell> _targetCells;
    /// <summary>
    /// Targets whose damage queue was found empty; Hit skips them from then on.
    /// </summary>
    private List<Unit> _finishedTargets;
    private bool _xRay;
    /// <summary>
    /// Invoked at most once per Init by CheckAndUseActionIfNeed, which nulls it afterwards.
    /// </summary>
    private System.Action _useActionFunction;

    /// <summary>
    /// True from a successful Init until Clear; while true, any further Init is ignored.
    /// </summary>
    public bool isPrepared { get; private set; }

    /// <summary>
    /// One countdown per spawned bullet, ticked by Update in BulletsHit mode.
    /// </summary>
    private List<BulletTimer> _bulletTimers;

    public UseEffectsController()
    {
        _finishedTargets = new List<Unit>();

        _bulletTimers = new List<BulletTimer>();
        _targets = new List<Unit>();
        _targetCells = new List<Cell>();
    }

    /// <summary>
    /// Returns silently if already prepared or if any argument is null or empty. Targets are
    /// appended to the existing list, so Clear must run before reuse.
    /// </summary>
    public void Init(Type type, Unit unit, List<Unit> targets, System.Action useActionFunction, bool xRay = false)
    {
        if (isPrepared || unit == null || targets == null || targets.Count == 0 || useActionFunction == null)
        {
            return;
        }
        _type = type;
        _unit = unit;
        _useActionFunction = useActionFunction;
        _xRay = xRay;

        _targets.AddRange(targets);

        isPrepared = true;

        SetAnimationCulling(false);
    }

    /// <summary>
    /// With cells, _targets stays empty, so the per-target hit loops do nothing. Only BulletsHit
    /// uses the cells, aiming at the first one.
    /// </summary>
    public void Init(Type type, Unit unit, List<Cell> targetCells, System.Action useActionFunction, bool xRay = false)
    {
        if (isPrepared || unit == null || targetCells == null || targetCells.Count == 0 || useActionFunction == null)
        {
            return;
        }
        _type = type;
        _unit = unit;
        _useActionFunction = useActionFunction;
        _xRay = xRay;

        _targetCells.AddRange(targetCells);

        isPrepared = true;

        SetAnimationCulling(false);
    }

    /// <summary>
    /// Resets the lists, callback and flags, but keeps _type and _unit.
    /// </summary>
    public void Clear()
    {
        SetAnimationCulling(true);
        foreach (var target in _targets)
        {
            target.autoTakeDamage = true;
            if (target.GetHealth() != null)
            {
                target.GetHealth().SetDamageManualSpawn(false, _unit.id);
            }
        }

        _targets.Clear();
        _targetCells.Clear();
        _finishedTargets.Clear();
        _bulletTimers.Clear();
        _useActionFunction = null;
        _xRay = false;
        isPrepared = false;
    }

    public void SetAutoTakeDamageAnim(bool val)
    {
        foreach (var target in _targets)
        {
            target.autoTakeDamage = val;
        }
    }

    /// <summary>
    /// Does nothing outside BulletsHit mode. Every expired timer hits all targets, not only its
    /// own. For example, timers of 0.2 and 0.5 with a deltaTime of 0.3 fire the first now and leave
    /// 0.2 on the second.
    /// </summary>
    public void Update()
    {
        if (_type != Type.BulletsHit || _bulletTimers.Count == 0)
        {
            return;
        }

        foreach (var bulletTimer in _bulletTimers)
        {

            bulletTimer.timer -= Time.deltaTime;
            if (bulletTimer.timer <= 0)
            {
                CheckAndUseActionIfNeed();

                foreach (var target in _targets)
                {
                    Hit(target);
                }
            }
        }

        // Expired timers are removed after the loop, because removing items inside the foreach
        // would invalidate its enumerator.
        _bulletTimers.RemoveAll(obj => obj.timer <= 0);
    }

    public void OnHitEvent(GameLogic.Events eventId, Unit target = null)
    {
        if (!isPrepared)
        {
            return;
        }
        // Accepts only the matching event: BulletHit for BulletsHit, Hit for Hit, and either
        // collider event for ColliderHit.
        if (_type == Type.BulletsHit && eventId != GameLogic.Events.BulletHit ||
            _type == Type.Hit && eventId != GameLogic.Events.Hit ||
            _type == Type.ColliderHit && eventId != GameLogic.Events.HitCollider && eventId != GameLogic.Events.HitColliderInUnit)
        {
            return;
        }

        // In bullet mode the callback waits until a bullet arrives in Update.
        if (_type != Type.BulletsHit)
        {
            CheckAndUseActionIfNeed();
        }

        switch (_type)
        {
            case Type.BulletsHit:
                {
                    var weapon = _unit.GetWeapon(true);
                    if (weapon == null)
                    {
                        return;
                    }
                    
                    var bulletTimer = new BulletTimer ();
                    // Aims at the first cell when there are no target units, otherwise at the hit
                    // point of the first target.
                    Vector3 pos = _targets.Count == 0 ? _targetCells [0].transform.position : _unit.GetHitPointPosition (_targets [0]);
                    // The value returned by SpawnBullet becomes the countdown, which Update
                    // decreases by Time.deltaTime.
                    bulletTimer.timer = weapon.SpawnBullet (pos, false);
                    if (_targets.Count != 0)
                    {
                        bulletTimer.target = _targets [0];
                    }

                    _bulletTimers.Add(bulletTimer);

                    break;
                }

            case Type.Hit:
                foreach (var t in _targets)
                {
                    Hit(t);
                }
                break;

            case Type.ColliderHit:
                {
                    // A collider event hits only the unit it reports, and only if that unit is one
                    // of this action's targets.
                    if (target != null && _targets.Contains(target))
                    {
                        Hit(target);
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// If a target has health with an empty damage queue, it is marked finished and manual spawning
    /// is switched off instead of playing effects. Units without health always get the full
    /// sequence.
    /// </summary>
    private void Hit(Unit target)
    {
        if (target == null || _finishedTargets.Contains(target))
        {
            return;
        }

        if (target.GetHealth() != null && target.GetHealth().GetDamageQueueCount() == 0)
        {
            _finishedTargets.Add(target);
            target.GetHealth().SetDamageManualSpawn(false, _unit.id);

            return;
        }

        PlayTakeDamageAnim(target);
        PlayOnHitEffect(target);
        SpawnDamage(target);
        PlayHitSound(target);
    }

    private void PlayTakeDamageAnim(Unit unit)
    {
        if (unit == null || unit.GetAnimation() == null)
        {
            return;
        }
        
        var weapon = _unit.GetWeapon(false);
        var animation = unit.GetAnimation();
        if (weapon != null)
        {
            animation.SetDamageWeapon(weapon);
        }
        // Death plays when health is zero or below.
        var death = (unit.GetHealth() != null) && !(unit.GetHealth().health > 0);
        
        animation.SetXRay(_xRay);
        animation.TakeDamage();
        if (death)
        {
            animation.Death();
        }
        SingletonOneScene<GameLogic>.Instance().SendEvent (GameLogic.Events.TakeDamage, unit);
    }

    private void PlayOnHitEffect(Unit target)
    {
        if (target == null || target.GetAnimation() == null)
        {
            return;
        }
        // Skipped when the weapon's own animation already plays its hit effects.
        if (_unit == null || _unit.GetWeapon(false) == null || _unit.GetWeapon(false).onHitEffectsInAnimation)
        {
            return;
        }
        target.GetAnimation().OnHitEffect();
    }

    private void SpawnDamage(Unit unit)
    {
        // X-ray hits animate but spawn no damage.
        if (unit == null || unit.GetHealth() == null || _xRay)
        {
            return;
        }
        unit.GetHealth().ManualDamageSpawn(_unit.id);
    }

    private void PlayHitSound(Unit target)
    {
        if (target == null)
        {
            return;
        }

        if (_unit == null || _unit.GetWeapon(false) == null || _unit.GetWeapon(false).GetWeaponFx() == null)
        {
            return;
        }
        _unit.GetWeapon(false).GetWeaponFx().PlayHitSound(target);
    }

    private void CheckAndUseActionIfNeed()
    {
        if (_useActionFunction == null)
        {
            return;
        }

        // The callback runs with automatic damage animation off. Manual spawning is enabled before
        // automatic animation is switched back on.
        SetAutoTakeDamageAnim(false);

        _useActionFunction();
        _useActionFunction = null;

        foreach (var target in _targets)
        {
            if (target.GetHealth() != null)
            {
                target.GetHealth().SetDamageManualSpawn(true, _unit.id);
            }
        }

        SetAutoTakeDamageAnim(true);
    }

    private void SetAnimationCulling(bool cull)
    {
        // Culling is turned off (AlwaysAnimate) during an action, and Clear restores
        // CullUpdateTransforms.
        var cullingMode = cull ? AnimatorCullingMode.CullUpdateTransforms : AnimatorCullingMode.AlwaysAnimate;
        if (_unit != null && _unit.GetAnimation() != null && _unit.GetAnimation().GetAnimator() != null)
        {
            _unit.GetAnimation().GetAnimator().cullingMode = cullingMode;
        }
        foreach (var target in _targets)
        {
            if (target != null && target.GetAnimation() != null && target.GetAnimation().GetAnimator() != null)
            {
                target.GetAnimation().GetAnimator().cullingMode = cullingMode;
            }
        }
    }

    #region CLASSES

    public enum Type
    {
        BulletsHit,
        Hit,
        ColliderHit
    }

    private class BulletTimer
    {
        public float timer;
        public Unit target;
    }

    #endregion
}
