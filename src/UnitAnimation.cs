/*
 * Gives a unit's visual side a common base: concrete subclasses supply the animation backend,
 * while this class handles hit and death effects, sounds, weapon FX and renderer visibility.
 * Subclasses should call Prepare once, which builds the effect pools that later spawns draw from.
 * Private handlers under EVENTS each take at most one int or float argument; they forward hits,
 * jumps and deaths to GameLogic or play effects and sounds by index into effectsData and soundsId.
 * Renderer hiding goes through one shared list of turned-off renderers, so a later show restores
 * only what was hidden.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class UnitAnimation
    : MonoBehaviour
{
    public enum UnitType
    {
        Default     = 0,
        Terminator  = 1,
        ChaosDreadnought = 2,
        BloodLetter = 3,
        Raptor      = 4,
        Cultist     = 5,
        DarkApostle = 6,
        Skyclaw     = 7,
        ChaosSorcerer = 8,
        NecronWarrior = 9,
        Human = 10,
    }

    public enum TurnType
    {
        /// <summary>
        /// None is returned by GetTurnTypeAndTime when the yaw change is under 5 degrees.
        /// </summary>
        None = -1,
        Left = 0,
        Right = 1,
        Back = 2
    }

    public interface IListener
    {
        void OnStartDisappear();
        void OnStartXRay();
    }

    [System.Serializable]
    public class EffectData
    {
        public GameObject effect;
        public Transform bone;
        public bool attach;
        public bool createInstance = true;
    }

    public UnitType unitType = UnitType.Default;
    public GameObject mesh = null;

    public bool rotateHitEffectByDamageSide = false;

    public bool xRayAdditionalOnHitEffect = false;
    public bool dontDestroyAfterDeath = false;

    public bool randomizeAnimationOnStart = true;
    public bool randomizeHitEffect = true;
    public bool rotateHitEffect = true;

    public Transform hitPoint = null;
    public Transform chestPoint = null;

    public EffectsManager.UnitType unitEffectsType = EffectsManager.UnitType.None;

    public float moveSpeed = 4.5f;
    public float jumpTime = 1.3f;
    public float rotateTime = 0.45f;
    public float fullRotateTime = 0.56f;

    public GameObject onDeathEffect = null;
    public Disappear onDeathDisappearEffect = null;
    public string onDeathSoundId = string.Empty;

    /// <summary>
    /// Indexed by the int argument of OnPlayEffect and OnStopEffect; an out-of-range index is
    /// ignored.
    /// </summary>
    public List<EffectData> effectsData = null;              // effects: should be used in UnityEvents only
    /// <summary>
    /// Indexed by OnPlaySound, OnPlayLoopSound and OnStopLoopSound; an out-of-range index or null
    /// entry plays nothing.
    /// </summary>
    public List<string> soundsId = null;                     // sounds id: should be used in UnityEvents only

    public Renderer[] renderers = null;                      // renderers used by TurnOffMeshByIndex/TurnOnMeshByIndex methods

    protected Unit _unit = null;
    protected Weapon _weapon = null;
    protected Weapon _damageWeapon = null;                   // who attack me (used only for hit effect type)
    /// <summary>
    /// Vector3.zero means no damager is known, so OnHitEffect skips the facing rotation; a damager
    /// standing exactly at the origin is treated the same way.
    /// </summary>
    protected Vector3 _damagerPosition = Vector3.zero;       // used for rotate hit effect
    protected IListener _listener = null;
    protected bool _xRay = false;

    /// <summary>
    /// Each entry is a renderer that was enabled when it was hidden, so showing again re-enables
    /// only these and leaves renderers that were already off untouched.
    /// </summary>
    private List<Renderer> _turnedOffRenderers = new List<Renderer>();              // renderers turned off by TurnOffMesh(method or effect

    /// <summary>
    /// Two slots, 0 and 1, that ActivateWeaponByIndex switches _weapon between.
    /// </summary>
    protected Weapon[] _weaponsInHands = new Weapon[2];

    /// <summary>
    /// Set by OnPlayLoopSound so that OnDestroy knows to stop this object's loop sounds;
    /// OnStopLoopSound leaves it set.
    /// </summary>
    private bool _isPlayLoopSound = false;

    protected virtual void Awake()
    {
        _unit = GetComponent<Unit>();
    }

    private void OnDestroy()
    {
        if (_isPlayLoopSound && SingletonOneScene<SoundManager>.IsExists())
        {
            SingletonOneScene<SoundManager>.Instance().StopAllLoopSounds(gameObject);
            _isPlayLoopSound = false;
        }
    }

    public void SetListener(IListener listener)
    {
        _listener = listener;
    }

    // INTERFACE
    public abstract void SetWeapon(Weapon weapon, Weapon secondaryWeapon = null);
    public abstract void SetDamageWeapon(Weapon weapon);
    public abstract void SetDamageSide(Unit damager);

    public abstract Animator GetAnimator();
    public abstract AnimatorEvents GetEvents();

    public abstract void Walk(bool val);
    public abstract bool IsWalk();

    public abstract void Jump();
    public abstract bool IsJump();

    public abstract void Turn(TurnType turn);
    public abstract void EndTurn();

    public abstract void Attack();
    public abstract bool IsAttack();

    public abstract void TakeDamage();
    public abstract bool IsTakeDamage();

    public abstract bool IsDeath();
    public abstract bool IsAfterDeath();

    public abstract void Spawn();
    public abstract bool IsSpawn();

    // VIRTUAL
    public virtual void SetHealthPercent(float healthPercent)
    {
    }

    public virtual void UpdateHealthPercent()
    {
    }

    public virtual void SetAttackAngle(float angle)
    {
    }

    public virtual Weapon GetWeapon()
    {
        return _weapon;
    }

    /// <summary>
    /// Without an animation controller the death effect is spawned at once with Object.Instantiate
    /// rather than the pool, and the death card event is sent. With a controller nothing happens
    /// here.
    /// </summary>
    public virtual void Death()
    {
        if (!HasAnimationController())
        {
            if (onDeathEffect != null)
            {
                Object.Instantiate(onDeathEffect, transform.position, transform.rotation);
            }
            OnDeathCardUse();
        }
    }

    public virtual void SetXRay(bool val)
    {
        _xRay = val;
    }
    public virtual bool GetXRay()
    {
        return _xRay;
    }

    // PROTECTED
    protected abstract bool HasAnimationController();

    // PUBLIC
    public void TurnOffMesh()
    {
        SetRenderersVisible(false);
    }

    public void TurnOnMesh()
    {
        SetRenderersVisible(true);
    }

    public void TurnOffMeshByIndex(int index)
    {
        SetRendererVisibleByIndex(index, false);
    }

    public void TurnOnMeshByIndex(int index)
    {
        SetRendererVisibleByIndex(index, true);
    }

    /// <summary>
    /// Keeps _turnedOffRenderers in step: re-showing a hidden renderer removes its first entry, and
    /// hiding adds it only if it was enabled, so hiding twice adds no duplicate. Example:
    /// TurnOffMeshByIndex(2) then TurnOnMesh re-enables just renderers[2] and clears the list.
    /// </summary>
    private void SetRendererVisibleByIndex(int index, bool visible)
    {
        if (renderers == null || index < 0 || index >= renderers.Count())
        {
            return;
        }
        Renderer renderer = renderers[index];
        if (!renderer.enabled && visible)
        {
            for (int idx = 0; idx < _turnedOffRenderers.Count(); ++idx)
            {
                if (_turnedOffRenderers[idx] == renderer)
                {
                    _turnedOffRenderers.RemoveAt(idx);
                    break;
                }
            }
        }
        if (renderer.enabled && !visible)
        {
            _turnedOffRenderers.Add(renderer);
        }
        renderer.enabled = visible;
    }

    /// <summary>
    /// DeltaAngle gives the signed shortest difference in [-180, 180]; a negative value (yaw
    /// increases) selects Right, positive stays Left, magnitude over 135 selects Back. Example: old
    /// 0, new 30 gives -30, Right, time 0.45 * 30/90 = 0.15; old 0, new 180 gives Back with
    /// fullRotateTime; a change under 5 degrees gives None and 0.
    /// </summary>
    public void GetTurnTypeAndTime(Quaternion oldRotation, Quaternion newRotation, out TurnType turnType, out float time)
    {
        float oldY = oldRotation.eulerAngles.y;
        float newY = newRotation.eulerAngles.y;
        if (oldY < 0.0f)
        {
            oldY = 360 + oldY;
        }
        if (newY < 0.0f)
        {
            newY = 360 + newY;
        }

        float angle = Mathf.DeltaAngle(newY, oldY);
        float absAngle = Mathf.Abs(angle);

        if (absAngle >= 5.0f)
        {
            turnType = TurnType.Left;
            time = rotateTime;

            if (absAngle > 135.0f && absAngle < 225.0f)
            {
                turnType = TurnType.Back;
                time = fullRotateTime;
            }
            else if ((angle < 0.0f && angle > -135.0f) || (angle > 225.0f && angle < 315.0f))
            {
                turnType = TurnType.Right;
            }

            // Only turns of under 90 degrees get a shortened time, scaled linearly; 90 degrees or
            // more take the full rotateTime.
            if (turnType != TurnType.Back)
            {
                if (absAngle < 90.0f)
                {
                    // The int cast truncates, so 45.7 degrees scales as 45.
                    float angl = (int)absAngle % 90;
                    float fktime = angl / 90;
                    fktime = GameUtils.Clamp(fktime, 0f, 1f);
                    time = time * fktime;
                }
            }
        }
        else
        {
            turnType = TurnType.None;
            time = 0.0f;
        }
    }

    // PROTECTED
    protected void Prepare()
    {
        if (SingletonOneScene<EffectsManager>.IsExists())
        {
            SingletonOneScene<EffectsManager>.Instance().CreatePoolForUnit(unitEffectsType);
        }

        if (SingletonOneScene<SpawnObjectManager>.IsExists())
        {
            if (onDeathEffect != null)
            {
                SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(onDeathEffect, 5);
            }
            foreach (EffectData effect in effectsData.Where((obj) => obj.createInstance && obj.effect != null))
            {
                SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(effect.effect, 5);
            }
        }
    }

    protected virtual int GetDamageSide()
    {
        return 0;
    }

    // EVENTS
    private void OnHitSpawnBullet()
    {
        if (!SingletonOneScene<GameLogic>.IsExists())
        {
            return;
        }
        if (!SingletonOneScene<GameLogic>.Instance().LogicProcessorIsWorking() && _weapon != null)
        {
            _weapon.SpawnBullet(transform.position + transform.forward * 10.0f, true);
        }
        SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.HitSpawnBullet, _unit);
    }

    private void OnHit()
    {
        if (!SingletonOneScene<GameLogic>.IsExists())
        {
            return;
        }
        SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.Hit, _unit);
    }

    private void OnHitCollider()
    {
        if (!SingletonOneScene<GameLogic>.IsExists())
        {
            return;
        }
        SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.HitCollider, _unit);
    }

    private void OnJump()
    {
        if (!SingletonOneScene<GameLogic>.IsExists())
        {
            return;
        }
        SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.Jump, null);
    }

    /// <summary>
    /// Sends the Death event with the unit id only when the unit carries a death card.
    /// </summary>
    private void OnDeathCardUse()
    {
        if (!SingletonOneScene<GameLogic>.IsExists())
        {
            return;
        }
        Unit unit = GetComponent<Unit>();
        if (unit.deathCard != (int)Card.Type.None)
        {
            SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.Death, unit.id);
        }
    }

    /// <summary>
    /// Skipped in X-ray mode. The prefab comes from EffectsManager by unit effect type and damage
    /// weapon type (None_0 when no damage weapon is known); a weapon FX hit effect overrides it
    /// unless the unit type is XRaySkull. The same FX holder can also move the spawn point to the
    /// unit root and replace the randomize and rotate flags.
    /// </summary>
    public void OnHitEffect()
    {
        if (GetXRay())
        {
            return;
        }

        if (chestPoint == null)
        {
            Debug.LogWarning("Missing chest point");
            return;
        }
        if (EffectsManager.Instance() == null)
        {
            Debug.LogWarning("EffectsManager is null");
            return;
        }

        GameObject prefab = null;
        if (_damageWeapon == null)
        {
            prefab = EffectsManager.Instance().GetOnHitEffect(unitEffectsType, Weapon.Type.None_0);
        }
        else
        {
            prefab = EffectsManager.Instance().GetOnHitEffect(unitEffectsType, _damageWeapon.type);
            if (_damageWeapon.GetWeaponFx() != null && unitEffectsType != EffectsManager.UnitType.XRaySkull)
            {
                GameObject onHitEffect = _damageWeapon.GetWeaponFx().GetOnHitEffect(unitEffectsType);
                if (onHitEffect != null)
                {
                    prefab = onHitEffect;
                }
            }
        }

        if (prefab != null)
        {
            Transform parentPoint = chestPoint;
            bool forceRandomizeHitFx = randomizeHitEffect;
            bool forceRotateHitFx = rotateHitEffect;
            if (_damageWeapon != null && _damageWeapon.GetWeaponFx() != null && unitEffectsType != EffectsManager.UnitType.XRaySkull)
            {
                WeaponFxHolder fxHolder = _damageWeapon.GetWeaponFx();
                parentPoint = fxHolder.playHitInRoot ? transform : parentPoint;
                forceRandomizeHitFx = fxHolder.randomizeHitEffect;
                forceRotateHitFx = fxHolder.rotateHitEffect;
            }
            GameObject instance = SingletonOneScene<SpawnObjectManager>.Instance().Spawn(prefab.gameObject, parentPoint.position, parentPoint.rotation);
            // After parenting, the local position is either replaced by a random offset of 0 to
            // 0.1 on x and y, or kept as is.
            Utils.ParentTo(instance, parentPoint);

            Vector3 randomPos = new Vector3(Random.Range(0.0f, 0.1f), Random.Range(0.0f, 0.1f), 0);
            if (!forceRandomizeHitFx)
            {
                randomPos = instance.transform.localPosition;
            }
            instance.transform.localPosition = randomPos;
            if ((_damagerPosition != Vector3.zero) && forceRotateHitFx)
            {
                instance.transform.rotation = Utils.GetRotation(instance.transform, _damagerPosition);
            }
            // Applied after the facing rotation, so when enabled it replaces it with a pitch taken
            // from GetDamageSide.
            if (rotateHitEffectByDamageSide)
            {
                instance.transform.localRotation = Quaternion.Euler(new Vector3(Utils.ConvertDamageSideToAngle(GetDamageSide()), 0.0f, 0.0f));
            }
        }

        // The extra X-ray effect is placed at the chest with the parent's rotation: it is briefly
        // parented with identity local rotation, then detached, and its yaw is reduced by the
        // damage side angle.
        if (xRayAdditionalOnHitEffect && transform.parent != null && _damageWeapon != null)
        {
            prefab = EffectsManager.Instance().GetXRayAdditionalEffect(_damageWeapon.type);
            if (prefab != null)
            {
                GameObject instance = SingletonOneScene<SpawnObjectManager>.Instance().Spawn(prefab.gameObject, chestPoint.position, Quaternion.identity);
                instance.transform.parent = transform.parent;
                instance.transform.localRotation = Quaternion.identity;
                instance.transform.parent = null;

                float angle = Utils.ConvertDamageSideToAngle(GetDamageSide());
                Vector3 euler = instance.transform.rotation.eulerAngles;
                euler.y -= angle;
                instance.transform.rotation = Quaternion.Euler(euler);
            }
        }
    }

    private void OnUpdateDistanceToTarget()
    {
        WeaponFxHolder fxHolder = GetWeaponFx(_weapon);
        if (fxHolder != null)
        {
            fxHolder.UpdateDistanceToTarget();
        }
    }

    private void OnWeaponEffect()
    {
        WeaponFxHolder fxHolder = GetWeaponFx(_weapon);
        if (fxHolder != null)
        {
            fxHolder.PlayEffect(0, transform);
        }
    }

    private void OnWeaponEffectByIndex(int index)
    {
        WeaponFxHolder fxHolder = GetWeaponFx(_weapon);
        if (fxHolder != null)
        {
            fxHolder.PlayEffect(index, transform);
        }
    }

    /// <summary>
    /// Only indices 0 and 1 with a filled slot switch the active weapon; anything else leaves
    /// _weapon unchanged.
    /// </summary>
    private void ActivateWeaponByIndex(int index)
    {
        if (index == 0 && _weaponsInHands[0] != null)
        {
            _weapon = _weaponsInHands[0];
        }
        else if (index == 1 && _weaponsInHands[1] != null)
        {
            _weapon = _weaponsInHands[1];
        }
    }

    private void OnWeaponShotSound()
    {
        WeaponFxHolder fxHolder = GetWeaponFx(_weapon);
        if (fxHolder != null)
        {
            fxHolder.PlayShotSound();
        }
    }

    private void OnWeaponAdditionalSound(int index)
    {
        WeaponFxHolder fxHolder = GetWeaponFx(_weapon);
        if (fxHolder != null)
        {
            fxHolder.PlayAdditionalSound(index);
        }
    }

    private void OnWeaponStopAdditionalSound(int index)
    {
        WeaponFxHolder fxHolder = GetWeaponFx(_weapon);
        if (fxHolder != null)
        {
            fxHolder.StopAdditionalSound(index);
        }
    }

    /// <summary>
    /// A death effect carrying fxBaseAnimation is played on the referenced object itself; otherwise
    /// a pooled copy is spawned at the unit.
    /// </summary>
    private void OnDeathEffect()
    {
        if (onDeathEffect != null)
        {
            fxBaseAnimation anim = onDeathEffect.GetComponent<fxBaseAnimation>();
            if (anim != null)
            {
                anim.Play();
            }
            else
            {
                SingletonOneScene<SpawnObjectManager>.Instance().Spawn(onDeathEffect, transform.position, transform.rotation);
            }
        }
    }

    /// <summary>
    /// The main hero never starts the disappear effect; for other units the listener is told it
    /// started.
    /// </summary>
    private void OnDeathDisappearEffect()
    {
        if (onDeathDisappearEffect != null)
        {
            if (_unit == null || !_unit.IsMainHero())
            {
                onDeathDisappearEffect.StartDisappear();

                if (_listener != null)
                {
                    _listener.OnStartDisappear();
                }
            }
        }
    }

    /// <summary>
    /// UpdateHealthPercent runs even when the disappear step is skipped for the main hero.
    /// </summary>
    private void OnDisappearMeshEffect(int param)
    {
        if (onDeathDisappearEffect != null)
        {
            if (_unit == null || !_unit.IsMainHero())
            {
                onDeathDisappearEffect.StartDisappearByIndex(param);
            }
        }
        UpdateHealthPercent();
    }

    private void OnAppearMeshEffect(int param)
    {
        if (onDeathDisappearEffect != null)
        {
            if (_unit == null || !_unit.IsMainHero())
            {
                onDeathDisappearEffect.RestoreByIndex(param);
            }
        }
        UpdateHealthPercent();
    }

    private void OnHideObject()
    {
        SetRenderersVisible(false);
    }

    private void OnHideObjectWithDuration(float duration)
    {
        SetRenderersVisible(false);
        StartCoroutine(SetRenderersVisibleAfter(duration, true));
    }

    /// <summary>
    /// Animated effects play in place; instanced ones spawn from the pool at the bone, or at the
    /// root when no bone is set, and are parented only if attach is set; the rest are activated
    /// directly.
    /// </summary>
    private void OnPlayEffect(int effectIndex)
    {
        if (effectsData == null || effectIndex < 0 || effectIndex >= effectsData.Count)
        {
            return;
        }
        EffectData data = effectsData[effectIndex];
        if (data != null && data.effect != null)
        {
            fxBaseAnimation anim = data.effect.GetComponent<fxBaseAnimation>();
            if (anim != null)
            {
                anim.Play();
            }
            else
            {
                if (data.createInstance)
                {
                    Transform placement = (data.bone == null) ? transform : data.bone;
                    GameObject instance = SingletonOneScene<SpawnObjectManager>.Instance().Spawn(data.effect, placement.position, placement.rotation);
                    if (data.attach)
                    {
                        Utils.ParentTo(instance, placement);
                    }
                }
                else
                {
                    data.effect.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Only non-instanced effects can be stopped, by deactivating them; spawned instances are not
    /// tracked, so only a warning is logged.
    /// </summary>
    private void OnStopEffect(int effectIndex)
    {
        if (effectsData == null || effectIndex < 0 || effectIndex >= effectsData.Count)
        {
            return;
        }
        EffectData data = effectsData[effectIndex];
        if (data != null && data.effect != null)
        {
            if (data.createInstance)
            {
                Debug.LogWarning("Can't stop instance of effect: " + data.effect.name);
            }
            else
            {
                data.effect.SetActive(false);
            }
        }
    }

    private void OnPlaySound(int soundIndex)
    {
        if (soundsId == null || soundIndex < 0 || soundIndex >= soundsId.Count)
        {
            return;
        }
        string soundId = soundsId[soundIndex];
        if (soundId != null && SingletonOneScene<SoundManager>.IsExists())
        {
            SingletonOneScene<SoundManager>.Instance().PlayOneShotSoundAtPosition(soundId, transform.position);
        }
    }

    private void OnPlayLoopSound(int soundIndex)
    {
        if (soundsId == null || soundIndex < 0 || soundIndex >= soundsId.Count)
        {
            return;
        }
        string soundId = soundsId[soundIndex];
        if (soundId != null && SingletonOneScene<SoundManager>.IsExists())
        {
            SingletonOneScene<SoundManager>.Instance().PlayLoopSoundAtPosition(gameObject, soundId, transform.position);
            _isPlayLoopSound = true;
        }
    }

    private void OnStopLoopSound(int soundIndex)
    {
        if (soundsId == null || soundIndex < 0 || soundIndex >= soundsId.Count)
        {
            return;
        }
        string soundId = soundsId[soundIndex];
        if (soundId != null && SingletonOneScene<SoundManager>.IsExists())
        {
            SingletonOneScene<SoundManager>.Instance().StopLoopSound(gameObject, soundId);
        }
    }

    private void OnDeathSound()
    {
        SingletonOneScene<SoundManager>.Instance().PlayOneShotSoundAtPosition(onDeathSoundId, transform.position);
    }

    /// <summary>
    /// A null weapon returns null silently; a weapon without FX returns null and logs a warning
    /// unless log is false.
    /// </summary>
    private WeaponFxHolder GetWeaponFx(Weapon weapon, bool log = true)
    {
        if (weapon == null)
        {
            return null;
        }
        WeaponFxHolder fxHolder = weapon.GetWeaponFx();
        if (fxHolder == null)
        {
            if (log)
            {
                Debug.LogWarning("Weapon " + weapon.name + " doesn't contains FX");
            }
        }
        return fxHolder;
    }

    /// <summary>
    /// Showing with a non-empty list restores only the listed renderers. Hiding, or showing with an
    /// empty list, walks every child renderer; hiding records only the ones still enabled. Showing
    /// with an empty list enables every child renderer, including ones switched off elsewhere.
    /// </summary>
    private void SetRenderersVisible(bool visible)
    {
        if (visible && _turnedOffRenderers.Count != 0)
        {
            foreach (Renderer rend in _turnedOffRenderers)
            {
                rend.enabled = visible;
            }
            _turnedOffRenderers.Clear();
        }
        else
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in renderers)
            {
                if (!visible)
                {
                    if (!rend.enabled)
                    {
                        continue;
                    }
                    _turnedOffRenderers.Add(rend);
                }
                rend.enabled = visible;
            }
        }
    }

    /// <summary>
    /// Counts frame time until duration has passed, then applies visibility; a duration of zero or
    /// less applies it within the StartCoroutine call, before any yield.
    /// </summary>
    private IEnumerator SetRenderersVisibleAfter(float duration, bool visible)
    {
        float timer = 0.0f;
        while (timer < duration)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        SetRenderersVisible(visible);
    }

    public virtual void Reset()
    {
    }
}
