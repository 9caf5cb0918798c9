using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

/// <summary>
/// The 3D models of the hero and the battle brothers shown in the lobby screens (squad, upgrades,
/// mission squad), made from the unit's prefab on first use and kept for the next screens. Each
/// screen shows them to its own character camera (layer).
/// </summary>
public class CharactersModelsManager : SingletonOneScene<CharactersModelsManager>
{
    [Serializable]
    public class CharacterPrefab
    {
        public int prefabId;
        public GameObject prefab;
    }

    public CharacterPrefab[] characters;
    public Transform modelsRoot;

    private readonly Dictionary<string, GameObject> _models = new Dictionary<string, GameObject>();

    /// <summary>
    /// The model of the unit (UnitsDB id) at that level (-1: any); isHero: the hero's model, which
    /// shows the armour upgrades. It is made inactive the first time; the caller shows it.
    /// </summary>
    public GameObject GetModel(int playerUnitDataId, int layer, int level = -1, bool isHero = false)
    {
        string key = GetKey(playerUnitDataId, level, isHero);
        GameObject model;
        if (_models.TryGetValue(key, out model) && model != null)
        {
            Utils.SetLayerRecursively(model, layer);
            return model;
        }

        GameObject prefab = FindPrefab(playerUnitDataId);
        if (prefab == null)
        {
            Debug.LogError("No lobby model for unit " + playerUnitDataId);
            return null;
        }

        model = (GameObject)Instantiate(prefab);
        model.name = prefab.name;
        Utils.ParentTo(model, modelsRoot != null ? modelsRoot : transform);
        model.SetActive(false);
        Utils.SetLayerRecursively(model, layer);

        if (isHero && ServerRequest.account != null)
        {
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
        return playerUnitDataId + "_" + level + "_" + isHero;
    }
}
