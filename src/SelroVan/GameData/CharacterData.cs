/*
 * A character record with four coded columns: name, description, portrait, and the int id of its
 * default unit prefab.
 */
namespace SelroVan.GameData
{
    public class CharacterData : AbstractData
    {
        [DataAttribute(code = 1, name = "name")] public string name;
        [DataAttribute(code = 2, name = "description")] public string description;
        [DataAttribute(code = 3, name = "portrait")] public string portrait;
        [DataAttribute(code = 4, name = "default_unit_prefab_id")] public int defaultUnitPrefabId;
    }
}
