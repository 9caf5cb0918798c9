/*
 * Keeps one instantiated character model per unit id, level and hero flag, so a repeated request
 * reuses the same GameObject and only has its layer reapplied. On a miss it looks up the unit's
 * defaultPrefabId in the inspector list and instantiates that prefab inactive under modelsRoot, or
 * under this object. For heroes it then applies the account's armour upgrades. DestroyModel drops
 * an entry so the next GetModel builds it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class CharactersModelsManager : SingletonOneScene<CharactersModelsManager>
{
    [Serializable]
    public class CharacterPrefab
    {
        /// <summary>
        /// Matched against UnitData.defaultPrefabId in FindPrefab, not against the unit id; if ids
        /// repeat, the first entry in the array wins.
        /// </summary>
        public int prefabId;
        public GameObject prefab;
    }

    public CharacterPrefab[] characters;
    public Transform modelsRoot;

    /// <summary>
    /// Maps GetKey strings to live instances; a level or hero flag that differs gives a separate
    /// instance of the same unit.
    /// </summary>
    private readonly Dictionary<string, GameObject> _models = new Dictionary<string, GameObject>();

    public GameObject GetModel(int playerUnitDataId, int layer, int level = -1, bool isHero = false)
    {
        string key = GetKey(playerUnitDataId, level, isHero);
        GameObject model;
        // Unity's null check also catches models destroyed outside DestroyModel; such a stale
        // entry is overwritten further down.
        if (_models.TryGetValue(key, out model) && model != null)
        {
            // The layer is reapplied on every hit because the same cached model may be requested
            // under a different layer.
            Utils.SetLayerRecursively(model, layer);
            return model;
        }

        GameObject prefab = FindPrefab(playerUnitDataId);
        if (prefab == null)
        {
            Debug.LogError("No lobby model for unit " + playerUnitDataId);
            // Nothing is cached on failure, so a later call searches again.
            return null;
        }

        model = (GameObject)Instantiate(prefab);
        // Instantiate adds a "(Clone)" suffix; this restores the prefab's name.
        model.name = prefab.name;
        Utils.ParentTo(model, modelsRoot != null ? modelsRoot : transform);
        model.SetActive(false);
        Utils.SetLayerRecursively(model, layer);

        if (isHero && ServerRequest.account != null)
        {
            // Upgrades are applied only when the model is built, never on a cache hit.
            Utils.UpdateUnitsVisualUpgrades(ServerRequest.account, model, (UpgradeData.TargetType)ServerRequest.account.selectedArmor);
        }

        _models[key] = model;
        return model;
    }

    // The model is made again next time (e.g. the hero after his armour changed).
    public void DestroyModel(int playerUnitDataId, int level, bool isHero)
    {
        string key = GetKey(playerUnitDataId, level, isHero);
        GameObject model;
        if (_models.TryGetValue(key, out model))
        {
            // The entry is removed even if its GameObject is already gone, so the key can't keep
            // pointing at a dead object.
            _models.Remove(key);
            if (model != null)
            {
                Destroy(model);
            }
        }
    }

    private GameObject FindPrefab(int playerUnitDataId)
    {
        UnitData unit = UnitsDB.Get(playerUnitDataId);
        // An unknown unit id or an unassigned list gives null, which GetModel logs as an error.
        if (unit == null || characters == null)
        {
            return null;
        }
        foreach (CharacterPrefab character in characters)
        {
            if (character != null && character.prefabId == unit.defaultPrefabId)
            {
                return character.prefab;
            }
        }
        return null;
    }

    private static string GetKey(int playerUnitDataId, int level, bool isHero)
    {
        // For example, id 12, level 3 as hero gives "12_3_True"; the separators keep id 1 with
        // level 23 apart from id 12 with level 3.
        return playerUnitDataId + "_" + level + "_" + isHero;
    }
}
