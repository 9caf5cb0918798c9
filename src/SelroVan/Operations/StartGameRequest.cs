/*
 * Start-game operation carrying the mission, the PvP flag, an optional set of mates and the chosen
 * armor, each tagged with a DataAttribute code from 0 to 3.
 */
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class StartGameRequest : AbstractOperation
    {
        // -1 for PvP: the server picks the mission
        [DataAttribute(code = 0)]
        public int missionId;
        [DataAttribute(code = 1)]
        public bool isPvp;
        [DataAttribute(code = 2, isOptional = true)]
        public AccountData.PlayerUnits[] selectedMates;
        [DataAttribute(code = 3)]
        public AccountData.ArmorType selectedArmor;

        public StartGameRequest() : base(OperationCodes.StartGame)
        {
        }
    }
}
