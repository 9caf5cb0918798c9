/*
 * Defines craft group records with a name and a bot-availability value, and the table class that
 * loads them from "craft_groups".
 */
namespace SelroVan.GameData
{
    public class CraftGroupData : AbstractData
    {
        [DataAttribute(code = 1, name = "name")] public readonly string name;
        [DataAttribute(code = 2, name = "available_for_bot")] public readonly int availableForBot;

        public bool IsAvailableForBot()
        {
            // Any positive value counts as available. Zero and negative values do not.
            return availableForBot > 0;
        }
    }

    public class CraftGroupsDB : AbstractDB<CraftGroupsDB, CraftGroupData>
    {
        public override int GetVersion()
        {
            return 1;
        }

        public override string GetTableName()
        {
            return "craft_groups";
        }
    }
}
