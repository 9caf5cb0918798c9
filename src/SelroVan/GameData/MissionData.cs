/*
 * One mission row with its scene, prerequisite challenges, creep level bounds, chapter, lobby
 * settings and an optional forced mate and NPC. MissionsDB reads requiredChallenge and
 * isMainMission to build the mission chain.
 */
namespace SelroVan.GameData {
    public class MissionData : AbstractData {
        [DataAttribute(code = (byte)1, name = "scene_name")]
        public string sceneName;

        /// <summary>
        /// Zero means no prerequisite. MissionsDB starts chains only from main missions where this
        /// is nonzero, and it follows this challenge's scene back to the preceding mission.
        /// </summary>
        [DataAttribute(code = (byte)2, name = "required_challenge")]
        public int requiredChallenge;

        [DataAttribute(code = (byte)3, name = "required_challenge2")]
        public int requiredChallenge2;

        [DataAttribute(code = (byte)4, name = "is_main_mission")]
        public bool isMainMission;

		[DataAttribute(code = (byte)5, name = "is_key_mission")]
		public bool isKeyMission;

		[DataAttribute(code = (byte)6, name = "forced_mate_id")]
		public int forcedMateId;

		[DataAttribute(code = (byte)7, name = "min_creeps_level")]
		public int minCreepsLevel;

		[DataAttribute(code = (byte)8, name = "max_creeps_level")]
		public int maxCreepsLevel;

		[DataAttribute(code = (byte)9, name = "chapter")]
		public int chapter;

		[DataAttribute(code = (byte)10, name = "no_mates")]
		public bool noMates;

		[DataAttribute(code = (byte)11, name = "lobby_index")]
		public int lobbyIndex;

		[DataAttribute(code = (byte)12, name = "optional_npc_data_id")]
		public int optionalNpcDataId;

		/// <summary>
		/// Read from the not_available_actions_in_lobby column, not from a column named after the
		/// field.
		/// </summary>
		[DataAttribute(code = (byte)13, name = "not_available_actions_in_lobby")]
		public string lobbyDialogs;

		public enum LobbyActions : int {
			Forge = 0,
			Decks = 1,
			Squad = 2,
			Armory = 3,
			Cards = 4,
			Shop = 5,
			BuyArmor = 6,
			Boosters = 7,
			Multiplayer = 8
		}

    }
}
