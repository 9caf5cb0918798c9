/*
 * Describes one weapon: its gameplay type, animation, camera and ammo categories, and the runtime
 * handling of its looks and its shots. Awake pools the bullet prefabs, hides the accessories and
 * gives all meshes one private copy of the first mesh's material. Setup then recolours that copy
 * from the visual database and picks which accessories show. SpawnBullet takes bullets in turn and
 * places them at the point supplied by the WeaponFxHolder. EquipOnObject and RemoveFromObject
 * switch named renderers on a character mesh, and must be called while accessory visibility is the
 * same so that removal undoes equipping.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class Weapon : MonoBehaviour
{
	public enum Type
	{
		None,
		None_0 = None,
		Bolter,
		Chainsword,
		HeavyBolter,
		ThunderHammer,
		Flamer,
		SniperRifle,
		Shield,
		Explosion,
		BoltPistol,
		PlasmaPistol,
		StormBolter,
		Meltagun,
		PlasmaGun,
		PowerAxe,
		PowerSword,
		FrostBlade,
		LasCannon,
		MultiMelta,
		PlasmaCannon,
		MissileLauncher,
		ChaosDreadnoughtClaw,
		ChaosDreadnoughtMultiMelta,
		ChaosDreadnoughtTopGun,
		BloodLetterSword,
		PowerFist,
		LightingClaw,
		AssaultCannon,
		AutoCannon,
		CombiPlasma,
		CombiMelta,
		CombiGrav,
		CombiFlamer,
		GravGun,
		HandFlamer,
		HeavyFlamer,
		CombatKnife,
		Shotgun,
		CultistAxe,
		CultistGun,
		CultistPistol,
		CultistShotgun,
		CultistSword,
		CultistBludgeon,
		CultistKnife,
		BloodLetterSword2,
		Chainfist,
		ChainAxe,
		CycloneMissile,
		PowerSpear,
		RunePriestAxe,
		IronPriestHammer,
		WolfPriestCrozius,
		FenrisWolfAttack,
		ChaosSorcererSword,
		DecreaseEffort,
		Heal,
		ChaosSorcererBeamOfSlaanesh,
		ChaosSorcererLashOfSlaanesh,
		DarkApostleCrozius,
		DarkApostleCastDamage,
		DarkApostleCastBuff,
		RunePriestCastObelisk,
		WolfPriestCastBuff,
		GaussFlyer,
		HyperPhaseSword,
		Warschyte,
		WheelOfBlades,
		CuttingEdge,
		ShieldSmash,		
		DispersionShield,
		GravPistol,
		InfernoPistol
	}

	public enum AnimationType
	{
		None,
		Bolter,
		Bolter_1 = Bolter,
		Sword,
		HeavyBolter,
		Hammer,
		Flamer,
		Rifle,
		Shield,
		Blast,
		Pistol,
		Gun,
		HeavyGun,
		MissileLauncher,
		Fist,
		Claw,
		AssaultCannon,
		AutoCannon,
		Combi,
		Granade,
		CombiFlamer,
		GravGun,
		HandFlamer,
		HeavyFlamer,
		Cyclone,
		Spear,
		Howl,
		Rage,
		AccursedCrozius,
		CastDarkApostle,
		BoltPistol,
		PowerShield,
		Buff,
		Cast2DarkApostle,
		Cast3DarkApostle,
		CastSorcerer,
		Cast2Sorcerer,
		CastRunePriest,
		CastWolfPriest,
		MineDeploy,
		LasCannon,
		GaussFlyer,
		GaussFlyerMelee,
		EnergyRay
	}

	public enum AnimationStandType
	{
		None,
		TwoHandHeavyWeapon,
		OneHandHeavyWeapon,
		OneHandWeapon,
		DarkApostle,
		HeavyBolter,
		TwoHandWeapon,
		PowerSpear,
		SniperRifle,

		MissileLauncher,
	}

	public enum AnimationDamageType
	{
		None,
		SingleShot,
		MultiShot,
		SingleKick,
		MultiKick,
		Flamer,
		Melee
	}

	public enum CameraType
	{
		None,
		RangeTarget,
		RangeMassive,
		MeleeLight,
		MeleeHeavy
	}

    public enum AttachType
    {
        None,
        RightOrLeft,
        Right,
        Left,
        Back,
		Root
    }

	public enum XRayType
	{
		None,
		Ranged
	}

	public enum AmmoType
	{
		None,
		Bolts,
		HeavyBolts,
		Flame,
		Fuel,
		GravGun,
		PowerSword_Spear_Axe_Fist,
		LightningClaws_FrostBlade_Hammer,
		SniperBullet,
		Missiles,
		Laser,
		Plasma,
		Melta,
		AutoCannon,
		AssaultCannon,
		BuffCast
	}

	public enum Hand
	{
		None,
		OneHanded,
		TwoHanded,
		DualWielding,
	}

	public Type type;
	public AnimationType animationType;
	public AnimationStandType animationStandType;
	public AnimationDamageType animationDamageType;
	public CameraType cameraType;
	public XRayType xrayType;

	public int id;
    public WeaponData.AttackRange attackRange;
    public WeaponData.DamageType damageType;
    [SerializeField]
    [EnumFlags]
		public WeaponData.Tags tags;
    public AmmoType ammoId;

	public int attackNum;
	public int[] splineAnims;

	public List<Bullet> bullets;
    public Hand handType;
    public AttachType attachType; 

    public bool inverseScaleInRightHand;

    public string[] turnOnList;
    public string[] turnOffList;
    public GameObject[] meshes;
    public GameObject accessoriesRoot;
    WeaponAccessory[] _accessories;

    public bool onHitEffectsInAnimation = true;

    public int defaultWeaponVisual = -1;
    WeaponFxHolder _weaponFx;
    Material _weaponMaterial;

    void Awake()
	{
		// Switched off at once; nothing below and none of the public methods check the enabled
		// flag.
		enabled = false;
        _weaponFx = GetComponent<WeaponFxHolder>();
		// Pools are made only when the spawn manager exists in the scene: five instances per
		// non-null bullet prefab.
		if (SingletonOneScene<SpawnObjectManager>.IsExists())
		{
			foreach (Bullet obj in bullets)
			{
				if (obj != null)
				{
					SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(obj.gameObject, 5);
				}
			}
		}

        // Runs before the Setup call at the end of Awake, so _accessories is already filled when
        // Setup sets their visibility.
        GetAndGrabAccessories();

	    if (meshes.Length > 0)
	    {
            if (meshes[0] == null)
            {
                Debug.LogError(gameObject.name + " Mesh is null!");
            }

            if (meshes[0].renderer.sharedMaterial == null)
            {
                Debug.LogError(gameObject.name + " Material is null!");
            }

            // Recolouring a copy keeps Setup from changing other weapons that share the asset
            // material; every mesh of this weapon points at the same copy.
            _weaponMaterial = new Material(meshes[0].renderer.sharedMaterial);

            foreach (var mesh in meshes)
            {
                mesh.renderer.sharedMaterial = _weaponMaterial;
            }
	    }

        // -1 means no default visual; any other id is applied as if Setup had been called with it.
        if (defaultWeaponVisual != -1)
        {
            Setup(defaultWeaponVisual);
        }
	}

    void OnDestroy()
    {
        // The copied material belongs to this component, so it is destroyed together with the
        // weapon.
        if (_weaponMaterial != null)
        {
            Destroy(_weaponMaterial);
            _weaponMaterial = null;
        }
    }

    public void Setup(CardData card)
    {
        // Returns without change when the card, its weapon or meshes is null; otherwise only
        // card.weaponId is used.
        if (card == null || card.weapon == null || meshes == null)
        {
            return;
        }


        Setup(card.weaponId);
    }

    public void Setup(int weaponId)
    {
        // Relies on Awake having made _weaponMaterial. An unknown visual id leaves the current
        // look untouched.
        if (meshes == null || meshes.Length == 0 || !WeaponsVisualDB.Contains(weaponId))
        {
            return;
        }

        WeaponVisualData visual = WeaponsVisualDB.Get(weaponId);

        bool baseColorDodge, contourColorDodge, metalClorDodge;

        // The three colour calls also collect the dodge flags that SetupColorDodge needs
        // afterwards, so they must run first.
        SetColor(_weaponMaterial, "_BaseColor", visual.baseColorId, out baseColorDodge);
        SetColor(_weaponMaterial, "_ContourColor", visual.contourColorId, out contourColorDodge);
        SetColor(_weaponMaterial, "_MetalColor", visual.metalColorId, out metalClorDodge);

        SetCubemapIntensity(_weaponMaterial, visual.baseColorId, visual.contourColorId, visual.metalColorId);

        SetupColorDodge(_weaponMaterial, baseColorDodge, contourColorDodge, metalClorDodge);        

        if (_accessories != null)
        {
            foreach (var accessory in _accessories)
            {
                // An accessory shows only if the visual data lists its type, cast to int.
                accessory.SetVisible(visual.HasAccessory((int)accessory.type));
            }
        }

        if (_weaponFx != null)
        {
            // Leftover effects under the effect point are returned to the pool whenever the visual
            // changes.
            _weaponFx.ClearEffects ();
        }
    }

    /// <summary>
    /// Fills the cache once; later calls return the same array, and it stays null while
    /// accessoriesRoot is null. The root is activated first because GetComponentsInChildren skips
    /// inactive objects by default. Every accessory then starts hidden until SetVisible turns it
    /// on.
    /// </summary>
    public WeaponAccessory[] GetAndGrabAccessories()
    {
        if (accessoriesRoot != null && _accessories == null)
        {
            accessoriesRoot.SetActive(true);
            _accessories = accessoriesRoot.GetComponentsInChildren<WeaponAccessory>();
            foreach (var accessory in _accessories)
            {
                accessory.gameObject.SetActive(false);
            }
        }

        return _accessories;
    }

    /// <summary>
    /// Returns whatever Bullet.Init returns for the spawned bullet, or 0 when there is no bullet to
    /// fire.
    /// </summary>
    public float SpawnBullet(Vector3 target, bool alignHeight = false)
	{
		if (bullets.Count == 0)
		{
			return 0.0f;
		}
		Bullet TempBullet = GetNextBullet();
		if (TempBullet == null)
		{
			return 0.0f;
		}
	    GameObject bullet = SingletonOneScene<SpawnObjectManager>.Instance().Spawn(TempBullet.gameObject);
        Transform spawnPoint = GetSpawnBulletPoint();
	    bullet.transform.position = spawnPoint.position;
	    bullet.transform.rotation = spawnPoint.rotation;

	    // Flattens the shot: with the spawn point at y=1.5 and a target at (4,0,9), the bullet
	    // aims at (4,1.5,9).
	    if (alignHeight)
	    {
            target.y = spawnPoint.position.y;
	    }
		return bullet.GetComponent<Bullet>().Init(target);
    }

    public Transform GetSpawnBulletPoint()
    {
        // Falls back to the weapon's own transform when no WeaponFxHolder is on the object.
        return _weaponFx == null ? transform : _weaponFx.GetSpawnBulletPoint();
    }

	public int GetRndSplineAnim()
	{
		// -1 signals that no spline animation exists; otherwise an entry is picked at random,
		// since the int Random.Range excludes its upper bound.
		if (splineAnims == null || splineAnims.Length <= 0)
		{
			return -1;
		}
		return splineAnims[Random.Range(0, splineAnims.Length)];
	}

	/// <summary>
	/// Round-robin: with [A,B,C] it returns A and leaves [B,C,A], so the next call returns B. A
	/// single bullet is returned and the list is left as it is.
	/// </summary>
	Bullet GetNextBullet()
	{
        if (bullets.Count == 0)
        {
            return null;
        }

	    Bullet bullet = bullets[0];

        if (bullets.Count == 1)
        {
            return bullet;
        }

        bullets.RemoveAt(0);

        bullets.Add(bullet);

        return bullet;
	}

    /// <summary>
    /// Names that are missing, children that are inactive and children without a renderer are all
    /// skipped.
    /// </summary>
    void SetRendererVisible(Transform root, string[] names, bool visible)
    {
        if (root == null || names == null)
        {
            return;
        }

        Transform child = null;

        foreach (string name in names)
        {
            child = root.FindChild(name);
            if (child != null && child.gameObject.activeSelf && child.renderer != null)
            {
                child.renderer.enabled = visible;
            }
        }
    }

    void SetColor(Material material, string propertyName, int colorId, out bool colorDodge)
    {        
        // The flag stays false for an unknown colour id. For a known id it is set before the
        // material check, so it holds even when the material is null.
        colorDodge = false;

        if (!ColorsDB.Contains(colorId))
        {
            return;
        }

        ColorData color = ColorsDB.Get(colorId);

        colorDodge = color.colorDodge;

        if (material == null)
        {
            Debug.LogError("Material is null");
            return;
        }

        if (material.HasProperty(propertyName))
        {
            material.SetColor(propertyName, color.GetColor());
        }                
    }

    void SetCubemapIntensity(Material material, int baseColorId, int conoturColorId, int metalColorId)
    {
        // Puts the per-slot cubemap intensity into x, y and z (base, contour, metal); w is 0, and
        // an unknown colour id gives 0.
        Vector4 intensity = new Vector4
        (
            GetCubemapIntensity(baseColorId),
            GetCubemapIntensity(conoturColorId),
            GetCubemapIntensity(metalColorId),
            0.0f
        );

        if (material.HasProperty("_CubeMask"))
        {
            material.SetVector("_CubeMask", intensity);
        }
    }

    float GetCubemapIntensity(int colorId)
    {
        if (ColorsDB.Contains(colorId))
        {
            return ColorsDB.Get(colorId).GetCubemapIntensity();
        }

        return 0.0f;
    }

    /// <summary>
    /// A dodge slot gets the _OFF keyword, otherwise _ON. Dodge only on the base slot gives
    /// {BASE_COLOR_MUL_OFF, CONTOUR_COLOR_MUL_ON, METAL_COLOR_MUL_ON}. Assigning shaderKeywords
    /// replaces every keyword already on the material.
    /// </summary>
    void SetupColorDodge(Material material, bool baseDodge, bool contourDodge, bool metalDodge)
    {        
        string[] keywords = new string[]{
            baseDodge ? "BASE_COLOR_MUL_OFF" : "BASE_COLOR_MUL_ON",
            contourDodge ? "CONTOUR_COLOR_MUL_OFF" : "CONTOUR_COLOR_MUL_ON",
            metalDodge ? "METAL_COLOR_MUL_OFF" : "METAL_COLOR_MUL_ON"
        };

        material.shaderKeywords = keywords;
    }

    public WeaponFxHolder GetWeaponFx()
    {
        return _weaponFx;
    }

	public bool HasAnimationType()
	{
		return (animationType != AnimationType.None);
	}

	public bool HasAnimationStandType()
	{
		return (animationStandType != AnimationStandType.None);
	}

	public bool HasAnimationDamageType()
	{
		return (animationDamageType != AnimationDamageType.None);
	}

    public bool IsSupportXRay()
    {
        return (xrayType != XRayType.None);
    }

    public bool IsDualWielding()
    {
        return handType == Hand.DualWielding;
    }

    /// <summary>
    /// Acts only when inverseScaleInRightHand is set. The left hand gets scale (1,1,1) and the
    /// right hand gets (-1,1,1), mirroring on x; any earlier scale is overwritten.
    /// </summary>
    public void AttachedToHand(bool left)
    {
        if (!inverseScaleInRightHand)
        {
            return;
        }

        Vector3 scale = Vector3.one;

        if (!left)
        {
            scale.x = -scale.x;
        }

        transform.localScale = scale;
    }

	public void EquipOnObject(GameObject mesh)
	{
        if (mesh == null || mesh.transform == null)
        {
            return;
        }

        Transform root = mesh.transform;

        // Hiding comes before showing, so a name found in both lists ends up visible.
        SetRendererVisible(root, turnOffList, false);
        SetRendererVisible(root, turnOnList, true);

        // Only accessories visible at this moment change the mesh, so Setup should have run before
        // equipping.
        if (_accessories != null)
        {
            foreach (var accessory in _accessories)
            {
                if (!accessory.IsVisible())
                {
                    continue;
                }

                SetRendererVisible(root, accessory.turnOffMesh, false);
                SetRendererVisible(root, accessory.turnOnMesh, true);
            }
        }
	}

    public void RemoveFromObject(GameObject mesh)
    {
        if (mesh == null || mesh.transform == null)
        {
            return;
        }

        Transform root = mesh.transform;

        // Undoes EquipOnObject in reverse order, accessories first, with every list flipped; a
        // name found in both weapon lists ends up hidden.
        if (_accessories != null)
        {
            foreach (var accessory in _accessories)
            {
                if (!accessory.IsVisible())
                {
                    continue;
                }

                SetRendererVisible(root, accessory.turnOffMesh, true);
                SetRendererVisible(root, accessory.turnOnMesh, false);
            }
        }

        SetRendererVisible(root, turnOffList, true);
        SetRendererVisible(root, turnOnList, false);
    }

}
