/*
 * Gives character records table version 1 and reads them from the table named "characters_view".
 */
namespace SelroVan.GameData
{
    public class CharactersDB : AbstractDB<CharactersDB, CharacterData>
    {
        public override int GetVersion()
        {
            return 1;
        }

        public override string GetTableName()
        {
            return "characters_view";
        }
    }
}
