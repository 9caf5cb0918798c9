/*
 * One level_experience row: a level and the experience value LevelExperienceDB returns for it.
 */
namespace SelroVan.GameData {
    public class LevelExperienceData : AbstractData {
        [DataAttribute(code = (byte)1, name = "level")]
        public readonly int level;

        [DataAttribute(code = (byte)2, name = "experience")]
        public readonly int experience;
    }
}
