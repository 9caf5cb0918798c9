/*
 * Attaches and detaches cosmetic accessories on a unit's model, driven by a serialized table of
 * Accessory entries keyed by the Type enum. Awake resets the equipped list and, when a model is
 * assigned, applies the inspector-set starting list through EquipAccessories, which first removes
 * everything currently tracked. EquipAccessory and RemoveAccessory look up the entry with
 * GetAccessory and pass the model to Accessory.Equip or Remove, recording each type in _equipped
 * so a type is attached at most once. Bone accessories are spawned as copies under a bone and
 * later found again by name, while skinned accessories switch an existing child of the model on or
 * off.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitAccessories : MonoBehaviour
{
    /// <summary>
    /// One entry says how its type is shown: Bone entries copy mesh onto bone, and symmetricMesh
    /// onto symmetricBone when Symmetric, while Skinned entries activate the child named
    /// skinnedMeshName.
    /// </summary>
    [System.Serializable]
    public class Accessory
    {
        public Type type;
        public BindType bindType;
        public EquipType equipType;
        public GameObject mesh;
        public Transform bone;
        public GameObject symmetricMesh;
        public Transform symmetricBone;
        public string skinnedMeshName;
        public Material skinnedMeshMaterial;

        /// <summary>
        /// For Bone binding obj is only null-checked and the copies go onto the serialized bones;
        /// for Skinned binding obj is the model whose child is activated.
        /// </summary>
        public void Equip(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }

            switch (bindType)
            {
                case BindType.Bone:
                    EquipOnBone(mesh, bone);
                    if (equipType == EquipType.Symmetric)
                    {
                        EquipOnBone(symmetricMesh, symmetricBone);
                    }
                    break;
                
                case BindType.Skinned:
                    SetObjectActive(obj, skinnedMeshName, true, skinnedMeshMaterial, mesh);
                    break;
            }
        }

        /// <summary>
        /// Skinned entries are only deactivated here, so the material and mesh set by Equip stay on
        /// the child.
        /// </summary>
        public void Remove(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }

            switch (bindType)
            {
                case BindType.Bone:
                    RemoveFromBone(mesh, bone);
                    if (equipType == EquipType.Symmetric)
                    {
                        RemoveFromBone(symmetricMesh, symmetricBone);
                    }
                    break;
                case BindType.Skinned:
                    SetObjectActive(obj, skinnedMeshName, false);
                    break;
            }
        }

        /// <summary>
        /// Each call spawns a new copy, so two calls would leave two copies; the owner's _equipped
        /// check keeps this from happening.
        /// </summary>
        private void EquipOnBone(GameObject obj, Transform bone)
        {
            if (bone == null || obj == null)
            {
                return;
            }

            GameObject copy = (GameObject) Instantiate(obj);
            // Restoring the source name drops the "(Clone)" suffix Instantiate adds, which lets
            // RemoveFromBone find the copy by that name.
            copy.name = obj.name;

            // Zero local position and identity rotation snap the copy onto the bone's origin and
            // axes.
            copy.transform.parent = bone;
            copy.transform.localPosition = Vector3.zero;
            copy.transform.localRotation = Quaternion.identity;
        }

        private void RemoveFromBone(GameObject obj, Transform bone)
        {
            if (bone == null || obj == null)
            {
                return;
            }

            // Transform.Find searches direct children and takes the first match, so one copy is
            // destroyed per call.
            Transform child = bone.Find(obj.name);
            if (child == null)
            {
                return;
            }

            Destroy(child.gameObject);
        }
        
        /// <summary>
        /// Acts on a direct child of obj called name; when there is no such child nothing changes.
        /// </summary>
        private void SetObjectActive(GameObject obj, string name, bool active, Material mat = null, GameObject mesh = null)
        {
            if (obj == null)
            {
                return;
            }

            Transform t = obj.transform.Find(name);
            if (t == null)
            {
                return;
            }

            t.gameObject.SetActive(active);

            if (active && mat != null)
            {
                if (t.renderer != null)
                {
                    t.renderer.sharedMaterial = mat;

                    // The child's SkinnedMeshRenderer takes the shared mesh of mesh's renderer, so
                    // one child object can display different accessory meshes.
                    if (mesh)
                    {
                        SkinnedMeshRenderer smrCurrent = t.GetComponent(typeof(SkinnedMeshRenderer)) as SkinnedMeshRenderer;
                        SkinnedMeshRenderer smrTarget = mesh.GetComponent(typeof(SkinnedMeshRenderer)) as SkinnedMeshRenderer;

                        smrCurrent.sharedMesh = smrTarget.sharedMesh;
                    }
                }
            }
        }
    }

    public GameObject mesh;
    public List<Accessory> accessoriesData;

    /// <summary>
    /// Starting list read in Awake; later edits take effect only when passed to EquipAccessories.
    /// </summary>
    public List<Type> equippedAccesories;

    /// <summary>
    /// Types currently attached; EquipAccessory refuses a type already in this list.
    /// </summary>
    private List<Type> _equipped;

    private void Awake()
    {
        _equipped = new List<Type>();

        if (mesh == null)
        {
            return;
        }

        EquipAccessories(equippedAccesories);
    }

    /// <summary>
    /// Adds VeteranAccessory only when AccountUtils.IsVeteran returns true for the given side.
    /// </summary>
    public void EquipVeteransAccessory(bool isEnemy = false)
    {
        bool isVeteran = AccountUtils.IsVeteran(isEnemy);
        if (isVeteran)
        {
            EquipAccessory(Type.VeteranAccessory);
        }
    }

    public void EquipAccessories(List<Type> accessoriesList)
    {
        // Iterates a copy because RemoveAccessory removes items from _equipped during the loop,
        // and changing a List while enumerating it throws.
        foreach (Type type in _equipped.ToArray())
        {
            RemoveAccessory(type);
        }

        // Also drops types whose removal returned early, for example when their data entry is
        // missing.
        _equipped.Clear();

        if (accessoriesList == null)
        {
            return;
        }

        foreach (Type accessory in accessoriesList)
        {
            EquipAccessory(accessory);
        }

        // The veteran accessory is added only when at least one accessory was requested, so an
        // empty list leaves the unit bare.
        if (accessoriesList.Count > 0)
        {
            EquipVeteransAccessory(false);
        }
    }

    public bool EquipAccessory(Type accessoryType)
    {
        // Returns false with no model, an already equipped type or no data entry; true only after
        // Equip ran and the type was recorded.
        if (mesh == null || _equipped.FindIndex(type => type == accessoryType) != -1)
        {
            return false;
        }

        Accessory accessory = GetAccessory(accessoryType);
        if (accessory == null)
        {
            return false;
        }

        accessory.Equip(mesh);
        _equipped.Add(accessoryType);

        return true;
    }

    /// <summary>
    /// Types not in _equipped are ignored without a message.
    /// </summary>
    public void RemoveAccessory(Type accessoryType)
    {
        if (mesh == null || _equipped.FindIndex(type => type == accessoryType) == -1)
        {
            return;
        }

        Accessory accessory = GetAccessory(accessoryType);
        if (accessory == null)
        {
            return;
        }

        accessory.Remove(mesh);
        _equipped.Remove(accessoryType);
    }

    public void RemoveAllAccessories()
    {
        // Copied for the same reason as in EquipAccessories, since each removal shrinks _equipped.
        Type[] tmpEquipped = _equipped.ToArray();
        foreach (Type type in tmpEquipped)
        {
            RemoveAccessory(type);
        }
    }

    private Accessory GetAccessory(Type accessoryType)
    {
        if (accessoriesData == null)
        {
            return null;
        }

        // With duplicate entries for one type the first wins; a miss is logged and null is
        // returned.
        Accessory accessory = accessoriesData.Find(obj => obj.type == accessoryType);

        if (accessory == null)
        {
            Debug.Log("UnitAccessories: Can't find " + accessoryType + " for object: " + gameObject.name);
        }

        return accessory;
    }

    public enum BindType
    {
        Bone,
        Skinned
    }

    public enum EquipType
    {
        Normal,
        Symmetric
    }

    public enum Type
    {
        ChestFirst,
        ChestSecond,

        ShoulderRightFirst,
        ShoulderRightSecond,

        ShoulderLeftFirst,
        ShoulderLeftSecond,

        BeltFirst,
        BeltSecond,

        WaistFirst,
        WaistSecond,

        BackFirst,
        BackSecond,

        LegRightFirst,
        LegRightSecond,

        LegLeftFirst,
        LegLeftSecond,

        RelicFirst,
        RelicSecond,
        RelicThird,

        ArmsFirst,
        ArmsSecond,

        UpperLegFirst,
        UpperLegSecond,

        VeteranAccessory,
    }
}
