/*
 * Shows an x-ray view while the unit plays its take-damage animation. StartXRay swaps the listed
 * meshes to black material copies, moves renderers to the XRay layer, notifies XRayManager and
 * shows a skull model that follows three unit bones. The component stays enabled only during the
 * effect, and Update ends it once the owner's animation no longer reports taking damage, restoring
 * saved materials and the Default layer. SetDamagerAndWeapon should come before StartXRay, because
 * the skull animation receives both at start and EndXRay clears them.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitXRayController : MonoBehaviour
{
    public GameObject skullPrefab;
    public GameObject[] meshesToHide;
    public GameObject meshRoot;
    public Material blackMaterial;
    public Transform[] bones;
    public Vector3[] skullBonesLocalPositions;
    public Vector3[] skullBonesLocalRotations;

    private Unit _owner;

    private bool _isEnd;
    private List<Material> _oldMaterials = new List<Material>();
    private Transform[] _skullBones;
    private Weapon _damageWeapon;
    private Unit _damager;

    private void Awake()
    {
        _owner = GetComponent<Unit>();

        // The prefab field is replaced by its instance parented to this unit, so all later code
        // works on the spawned skull.
        skullPrefab = (GameObject)Instantiate(skullPrefab);
        skullPrefab.transform.parent = transform;

        // Three skull bones matched in order to bones[0], bones[1] and bones[2]; UpdateBones
        // copies nothing when fewer than three bones are set.
        _skullBones = new Transform[3];
        _skullBones[0] = Utils.FindChildRecursively(skullPrefab.transform, "Skull_Head");
        _skullBones[1] = Utils.FindChildRecursively(skullPrefab.transform, "Skull_Neck");
        _skullBones[2] = Utils.FindChildRecursively(skullPrefab.transform, "Skull_Spine2");

        skullPrefab.SetActive(true);
        SetSkullVisible(false);

        UnitMecanimAnimation anim = skullPrefab.GetComponent<UnitMecanimAnimation>();
        if (anim != null)
        {
            anim.SetUnit(_owner);
            anim.chestPoint = bones[0];
        }

        // Starts disabled so Update and LateUpdate run only between StartXRay and EndXRay.
        enabled = false;

        Utils.PrewarmObject(skullPrefab);
    }

    private void Update()
    {
        if (_isEnd)
        {
            enabled = false;
            return;
        }

        UpdateBones();

        if (!_owner.GetAnimation().IsTakeDamage())
        {
            EndXRay();
        }
    }

    /// <summary>
    /// Copying again after animation has moved the unit's bones keeps the skull aligned within the
    /// same frame.
    /// </summary>
    private void LateUpdate()
    {
        UpdateBones();
    }

    public void SetDamagerAndWeapon(Unit damager, Weapon damageWeapon)
    {
        _damager = damager;
        _damageWeapon = damageWeapon;
    }

    public void StartXRay()
    {
        if (_owner == null || _owner.GetAnimation() == null)
        {
            return;
        }

        SetXRayMaterials();
        SetRenderersLayer(LayerMask.NameToLayer("XRay"));
        SingletonOneScene<XRayManager>.Instance().StartXRay();

        UnitAnimation anim = skullPrefab.GetComponent<UnitAnimation>();
        if (anim != null && anim.GetEvents() != null)
        {
            anim.GetEvents().ResetEvents();
        }

        SetSkullVisible(true);
        UpdateBones();

        if (anim != null)
        {
            anim.SetDamageWeapon(_damageWeapon);
            anim.SetDamageSide(_damager);
        }

        enabled = true;
        _isEnd = false;
    }

    private void EndXRay()
    {
        RestoreMaterials();
        SetRenderersLayer(LayerMask.NameToLayer("Default"));
        SingletonOneScene<XRayManager>.Instance().EndXRay();
        SetSkullVisible(false);

        _damageWeapon = null;
        _damager = null;

        enabled = false;
        _isEnd = true;
    }

    private void SetXRayMaterials()
    {
        // A nonempty saved list means the effect is already applied; returning keeps the black
        // copies from being saved as originals.
        if (_oldMaterials.Count > 0)
        {
            Debug.LogWarning("xRay material already set");
            return;
        }

        foreach (GameObject obj in meshesToHide)
        {
            Renderer renderer = obj.renderer;
            // Originals are appended in meshesToHide order, one run per renderer, and
            // RestoreMaterials consumes them in that same order.
            _oldMaterials.AddRange(renderer.sharedMaterials);
            Material[] materials = new Material[renderer.materials.Length];
            for (int i = 0; i < renderer.materials.Length; i++)
            {
                materials[i] = (Material)Instantiate(blackMaterial);
            }

            renderer.materials = materials;
        }
    }

    private void RestoreMaterials()
    {
        if (_oldMaterials.Count <= 0)
        {
            Debug.LogWarning("Can't find materials to restore");
            return;
        }

        foreach (GameObject obj in meshesToHide)
        {
            Renderer renderer = obj.renderer;
            // Takes as many saved materials from the front as this renderer has slots, e.g.
            // renderers with 2 and 3 slots take items 0-1, then the next 3.
            Material[] materials = new Material[renderer.sharedMaterials.Length];
            _oldMaterials.CopyTo(0, materials, 0, materials.Length);
            _oldMaterials.RemoveRange(0, materials.Length);
            renderer.sharedMaterials = materials;
        }

        _oldMaterials.Clear();
    }

    private void UpdateBones()
    {
        // Each skull bone takes the world pose of its unit bone, then optional offsets are applied
        // in its own local space by Translate and Rotate.
        if (bones.Length >= _skullBones.Length)
        {
            for (int i = 0; i < _skullBones.Length; i++)
            {
                _skullBones[i].position = bones[i].position;
                _skullBones[i].rotation = bones[i].rotation;

                if (skullBonesLocalPositions != null && i < skullBonesLocalPositions.Length)
                {
                    _skullBones[i].Translate(skullBonesLocalPositions[i]);
                }

                if (skullBonesLocalRotations != null && i < skullBonesLocalRotations.Length)
                {
                    _skullBones[i].Rotate(skullBonesLocalRotations[i]);
                }
            }
        }
    }

    private void SetRenderersLayer(int layer)
    {
        // Only direct children of meshRoot that have a renderer change layer.
        foreach (Transform rendererTransform in meshRoot.transform)
        {
            if (rendererTransform.renderer != null)
            {
                rendererTransform.gameObject.layer = layer;
            }
        }
    }

    private void SetSkullVisible(bool val)
    {
        if (skullPrefab == null)
        {
            return;
        }

        // чтобы правильно отрисовались мешки
        if (val)
        {
            skullPrefab.SetActive(false);
            skullPrefab.SetActive(true);
        }

        foreach (Transform skullTransform in skullPrefab.transform)
        {
            if (skullTransform.renderer != null)
            {
                skullTransform.renderer.enabled = val;
            }
        }

        // The loop above reaches only direct children; further renderers come from RenderersList
        // when present.
        RenderersList renderers = skullPrefab.GetComponent<RenderersList>();
        if (renderers != null)
        {
            foreach (Renderer r in renderers.renderers)
            {
                r.enabled = val;
            }
        }

        Animator animator = skullPrefab.GetComponent<Animator>();
        animator.enabled = val;

        UnitAnimation anim = skullPrefab.GetComponent<UnitAnimation>();
        if (anim != null)
        {
            anim.enabled = val;
        }
    }
}
