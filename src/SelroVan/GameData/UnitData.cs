/*
 * Keeps every unit definition in a static map keyed by unit id. A UnitData is built either from a
 * database row, with its deck entries appended row by row in AddItem, or from the binary form that
 * Save writes and Load reads. The binary layout is a version byte, a unit count, and each unit as
 * written by Write. Write must keep the same field order as the reader constructor. Get logs an
 * error and returns null for an unknown id.
 */
using System.Collections.Generic;
using static SelroVan.AI.Brain;

namespace SelroVan.GameData
{
	public class UnitData 
	{
		/// <summary>
		/// Reads fields in the order Write emits them: the scalars, then a deck count followed by a
		/// level, deck and AI difficulty for each entry, then the two coefficients, the behavior
		/// type and the second card.
		/// </summary>
		public UnitData(System.IO.BinaryReader reader) {
			id = reader.ReadInt32();
			type = (ServerUnit.UnitType)reader.ReadByte();
			health = reader.ReadInt32();
			movePoints = reader.ReadInt32();
			deathCard = reader.ReadInt32();
			defencePoints = reader.ReadInt32();
			visibilityRange = reader.ReadInt32();
			name = reader.ReadString();
			playerUnitType = (AccountData.PlayerUnits)reader.ReadInt32();
			equipedCard = reader.ReadInt32();
			size = reader.ReadInt32();
			defaultPrefabId = reader.ReadInt32();
			int decksCount = reader.ReadInt32();
			levels = new int[decksCount];
			decks = new int[decksCount];
			aiDifficulties = new int[decksCount];

			for (int i = 0; i < decksCount; ++i) {
				levels[i] = reader.ReadInt32();
				decks[i] = reader.ReadInt32();
				aiDifficulties [i] = reader.ReadInt32 ();
			}

			maxHealthCoeff1 = reader.ReadSingle ();
			maxHealthCoeff2 = reader.ReadSingle ();
			agressiveBehaviorType = (AgressiveBehaviorType)reader.ReadByte ();
			equipedCard2 = reader.ReadInt32();
		}

		public readonly string name;
        public readonly int id;
        public readonly ServerUnit.UnitType type;
        public readonly int health;
        public readonly int movePoints;
        public readonly int deathCard;
        public readonly int defencePoints;
        public readonly int visibilityRange;
        public readonly AccountData.PlayerUnits playerUnitType;
		public readonly int equipedCard;
		public readonly int equipedCard2;
        public readonly int size;
        public readonly int defaultPrefabId;
        public readonly float maxHealthCoeff1;
		public readonly float maxHealthCoeff2;
		public readonly AgressiveBehaviorType agressiveBehaviorType;

		/// <summary>
		/// Kept at equal lengths: Write indexes all three arrays up to decks.Length, and AddItem
		/// always appends to all three together.
		/// </summary>
		public int[] decks = new int[ 0 ];
        public int[] levels = new int[ 0 ];
		public int[] aiDifficulties = new int[ 0 ];

		/// <summary>
		/// Builds the unit from a row and leaves the deck arrays empty. Map values are boxed, so
		/// each is unboxed to its stored type first; the coefficients are unboxed as double and
		/// then narrowed, because unboxing straight to float would throw.
		/// </summary>
		public UnitData(ValuesMap map) {
			this.id = (int)map["id"];
			this.type = (ServerUnit.UnitType)(int)map["unit_type"];
			this.health = (int)map["health"];
			this.movePoints = (int)map["move_points"];
			this.deathCard = (int)map["death_card"];
			this.defencePoints = (int)map["defence_points"];
			this.visibilityRange = (int)map["visibility_range"];
			this.name = (string)map["name"];
			this.playerUnitType = (AccountData.PlayerUnits)(int)map["player_unit_type"];
			this.equipedCard = (int)map["equiped_card"];
			this.size = (int)map["size"];
			this.defaultPrefabId = (int)map["default_prefab_id"];
			this.maxHealthCoeff1 = (float)(double)map["max_health_coeff1"];
			this.maxHealthCoeff2 = (float)(double)map["max_health_coeff2"];
			this.agressiveBehaviorType = (AgressiveBehaviorType)(int)map ["aggressive_behavior_type"];
			this.equipedCard2 = (int)map["equiped_card2"];
		}

		public void Write(System.IO.BinaryWriter output) {
			output.Write(id);
			output.Write((byte)type);
			output.Write(health);
			output.Write(movePoints);
			output.Write(deathCard);
			output.Write(defencePoints);
			output.Write(visibilityRange);
			output.Write(name);
			output.Write((int)playerUnitType);
			output.Write(equipedCard);
			output.Write(size);
			output.Write(defaultPrefabId);
			output.Write(decks.Length);
			for (int i = 0; i < decks.Length; ++i) {
				output.Write(levels[i]);
				output.Write(decks[i]);
				output.Write(aiDifficulties [i]);
			}
			output.Write(maxHealthCoeff1);
			output.Write(maxHealthCoeff2);
			output.Write((byte)agressiveBehaviorType);
			output.Write(equipedCard2);
		}
	}

	public class UnitsDB : IDatabase {
		public UnitsDB() { }

		private static readonly Dictionary<int, UnitData> _units = new Dictionary<int, UnitData>();

		string IDatabase.GetTableName() { return "units_view"; }
		void IDatabase.Clear() { _units.Clear(); }

		// use AddItem only if you Clear table
		void IDatabase.AddItem(ValuesMap map) {
			// Each row repeats a unit's columns plus one level, deck and AI difficulty triple. The
			// first row for an id creates the unit and later rows reuse it, and an all-zero triple
			// is skipped. Rows (7, 1, 3, 0) and (7, 2, 4, 1) give levels [1, 2], decks [3, 4] and
			// difficulties [0, 1]. Re-adding rows without a Clear would append their triples
			// again.
			int id = (int)map["id"];
			UnitData data;
			if (!_units.ContainsKey(id)) {
				 data = new UnitData(map);
				_units[id] = data;
			}
			else {
				data = _units[id];
			}
			int level = (int)map["unit_level"];
			int deck = (int)map["deck_id"];
			int aiDifficulty = (int)map["ai_difficulty"];
			if (level == 0 && deck == 0 && aiDifficulty == 0) return;
			GameUtils.AddToArray(level, ref data.levels);
			GameUtils.AddToArray(deck, ref data.decks);
			GameUtils.AddToArray(aiDifficulty, ref data.aiDifficulties);
		}

		/// <summary>
		/// Closing the writer also closes the given stream.
		/// </summary>
		void IDatabase.Save(System.IO.Stream stream) {
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
			writer.Write(VERSION);
			writer.Write(_units.Count);
			foreach (var unit in _units.Values) {
				unit.Write(writer);
			}
			writer.Close();
		}

		string IDatabase.GetFileName() { return "Units"; }

		public const byte VERSION = 3;

		/// <summary>
		/// Replaces the whole table with the given units; a later unit with the same id overwrites
		/// an earlier one.
		/// </summary>
		public static void SetItems(IEnumerable<UnitData> units) {
			_units.Clear();
			foreach (var unit in units) {
				_units[unit.id] = unit;
			}
		}

        public static UnitData Get(int id) {
            if (!_units.ContainsKey(id)) {
                Log.Error("Requested unit data not found: " + id);
                return null;
            }

            return _units[id];
        }

		public static IEnumerable<UnitData> Iterator() { return _units.Values; }

		/// <summary>
		/// A version other than VERSION is logged and nothing is read. Otherwise units are added
		/// over what the map already holds, replacing entries with the same id without clearing the
		/// map first.
		/// </summary>
		public void Load(System.IO.Stream input) {
			System.IO.BinaryReader reader = new System.IO.BinaryReader( input );
			byte version = reader.ReadByte();
			if (version != VERSION) {
				Log.Error("Units data has wrong version: " + version + ", expected: " + VERSION);
				return;
			}

			int count = reader.ReadInt32();
			for (int i = 0; i < count; ++i) {
				UnitData data = new UnitData(reader);
				_units[data.id] = data;
			}
		}
	}
}
