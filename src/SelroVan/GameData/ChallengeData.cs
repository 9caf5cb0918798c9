/*
 * A challenge record read from two coded columns: its scene id and its name.
 */
namespace SelroVan.GameData
{
    public class ChallengeData : AbstractData
    {
        [DataAttribute(code = 1, name = "scene_id")] public int sceneId;
        [DataAttribute(code = 2, name = "name")] public string name;
    }
}
