/*
 * Holds a weapon's effect and sound settings. It pools effect prefabs and plays muzzle effects at
 * effectPoint or at a supplied root. It picks bullet spawn points, chooses hit effects per unit
 * type, and plays shot, additional and hit sounds through SoundManager. Unit and Target are set
 * from outside and are used to aim the most recent direction-aware effect. ClearEffects sends
 * everything parented under effectPoint back to the pool.
 */
using UnityEngine;

public class WeaponFxHolder : MonoBehaviour
{
    [System.Serializable]
    public class HitEffect
    {
        public EffectsManager.UnitType type;
        public GameObject effect;
    }

    public Transform point;
    public Transform[] points;

    public bool playEffectsInRoot = false;
    public Transform effectPoint;
    public GameObject[] effects;

    public bool playHitInRoot = false;
    public HitEffect[] hitEffects;
    public GameObject defaultHitEffect;

    public string[] shotSoundsId;

    public string[] additionalSoundsId;

    public SoundManager.WeaponType hitSoundType;

    public bool attachEffects = true;
    public bool randomizeHitEffect = true;
    public bool rotateHitEffect = true;

    [HideInInspector] public Unit Target;
    [HideInInspector] public Unit Unit;

    IFXUseTargetDirection lastIDirection;

    string lastRnd;

    void Awake()
    {
        // Pools five instances per muzzle effect, per hit effect and for the default hit effect,
        // and only when the spawn manager exists.
        if (SingletonOneScene<SpawnObjectManager>.IsExists())
        {
            foreach (GameObject obj in effects)
            {
                SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(obj, 5);
            }

            foreach (HitEffect hit in hitEffects)
            {
                SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(hit.effect, 5);
            }

            SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(defaultHitEffect, 5);
        }
    }

    void OnDestroy()
    {
        ClearEffects();
    }

    public void ClearEffects()
    {
        if (effectPoint == null)
        {
            return;
        }

        if (SingletonOneScene<SpawnObjectManager>.IsExists())
        {
            // Enumerating a Transform visits its direct children, which are the effects attached
            // by PlayEffect.
            foreach (Transform point in effectPoint)
            {
                SingletonOneScene<SpawnObjectManager>.Instance().DestroyObject(point.gameObject);
            }
        }
    }

    public void PlayEffect(int index, Transform root = null)
    {
        // Skips the effect when it is out of range, when there is no effectPoint and root mode is
        // off, or when root mode is on and no root is given.
        if ((effectPoint == null && !playEffectsInRoot)
            || ((root == null && playEffectsInRoot)
            || (index < 0 || index >= effects.Length)))
        {
            return;
        }

        Transform parent = (playEffectsInRoot && root != null) ? root : effectPoint;

        GameObject effect = effects[index];

        // An entry that has fxBaseAnimation is played directly on the referenced object instead of
        // being spawned. Its direction component is remembered, but it is not aimed here.
        fxBaseAnimation anim = effect.GetComponent<fxBaseAnimation>();

        if (anim != null)
        {
            IFXUseTargetDirection iTDirection = effect.GetComponent(typeof(IFXUseTargetDirection)) as IFXUseTargetDirection;

            if (iTDirection != null)
            {
                lastIDirection = iTDirection;
            }

            anim.Play();
        }
        else
        {
            // Any other entry is spawned from the pool at the parent's position and rotation and
            // aimed straight away.
            GameObject newEffect = SingletonOneScene<SpawnObjectManager>.Instance().Spawn(
                effect, parent.position, parent.rotation);

            IFXUseTargetDirection iTDirection = newEffect.GetComponent(typeof(IFXUseTargetDirection)) as IFXUseTargetDirection;

            if (iTDirection != null)
            {
                lastIDirection = iTDirection;
                UpdateDistanceToTarget();
            }

            // Attaching makes the effect follow the weapon; when the parent is effectPoint, a
            // later ClearEffects will also collect it.
            if (attachEffects)
            {
                Utils.ParentTo(newEffect, parent);
            }
        }

    }

    public void UpdateDistanceToTarget()
    {
        // Only the last direction-aware effect is updated, and only while both Unit and Target are
        // set.
        if (lastIDirection != null && Unit != null && Target != null)
        {
            lastIDirection.SetTargetDirection(Utils.GetTargetDirection(Unit, Target));
        }
    }

    public void PlayShotSound()
    {
        if (shotSoundsId == null || shotSoundsId.Length == 0)
        {
            return;
        }

        PlayRandomSound(shotSoundsId, Vector3.zero, false);
    }

    public void PlayAdditionalSound(int index)
    {
        if (index < 0 || index >= additionalSoundsId.Length)
        {
            return;
        }

        SingletonOneScene<SoundManager>.Instance().PlayOneShotSoundAtPosition(additionalSoundsId[index], transform.position);
    }

    public void StopAdditionalSound(int index)
    {
        if (index < 0 || index >= additionalSoundsId.Length)
        {
            return;
        }

        SingletonOneScene<SoundManager>.Instance().StopOneShotSound(additionalSoundsId[index]);
    }

    public void PlayHitSound(Unit target)
    {
        if (target == null || hitSoundType == SoundManager.WeaponType.None)
        {
            return;
        }

        SingletonOneScene<SoundManager>.Instance().PlayHitSound(target, hitSoundType);
    }

    public Transform GetSpawnBulletPoint()
    {
        Transform result = point;

        // A single fixed point wins; without one, one of points is chosen at random.
        if (result == null)
        {
            result = points[Random.Range(0, points.Length)];
        }

        return result;
    }

    public GameObject GetOnHitEffect(EffectsManager.UnitType type)
    {
        // The first entry with a matching unit type is used; with no match, defaultHitEffect is
        // used.
        HitEffect result = System.Array.Find(hitEffects, obj => obj.type == type);

        return (result != null) ? result.effect : defaultHitEffect;
    }

    void PlayRandomSound(string[] sounds, Vector3 position, bool atPosition = false)
    {
        if (sounds == null)
        {
            return;
        }

        string sound = getRandom(sounds);

        if (sound == null)
        {
            Debug.LogWarning("Missing sound weapon: " + name);
            return;
        }

        // With atPosition false the position argument is ignored and the sound plays at this
        // object.
        if (atPosition)
        {
            SingletonOneScene<SoundManager>.Instance().PlayOneShotSoundAtPosition(sound, position);
        }
        else
        {
            SingletonOneScene<SoundManager>.Instance().PlayOneShotSoundAtPosition(sound, transform.position);
        }
    }

    /// <summary>
    /// Avoids playing the same string twice in a row by moving to a neighbouring entry. With three
    /// sounds and a previous pick at index 1, rolling 1 again yields index 2, and rolling the last
    /// index yields the one before it. lastRnd is shared by every array passed in.
    /// </summary>
    string getRandom(string[] strArray)
    {
        int index = Random.Range(0, strArray.Length);
        string result = strArray[index];
        if (lastRnd == result && strArray.Length > 1)
        {
            if (index == strArray.Length - 1)
            {
                index--;
            }
            else
            {
                index++;
            }

            result = strArray[index];
        }

        lastRnd = result;

        return result;
    }
}
