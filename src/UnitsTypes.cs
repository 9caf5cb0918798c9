/*
 * Lists named kinds as an enum with explicit integer values, grouped into numeric ranges with
 * unused gaps between them. Every member carries its own number, so moving lines changes nothing,
 * but renumbering a member changes which name an int cast to DataType resolves to. No two members
 * share a value; adding one with a taken number would make the two names aliases.
 */
using UnityEngine;

/// <summary>
/// Holds only the nested DataType enum, so other code refers to it as UnitsTypes.DataType.
/// </summary>
public class UnitsTypes
{
	public enum DataType
	{
		/// <summary>
		/// Zero is default(DataType), so an unset field or a new array element of this type reads
		/// as None.
		/// </summary>
		None = 0,
		PowerArmor = 1,
		Barrel_01_red = 2,
		ChaosMarine = 3,
		Terminator = 4,
		Scout = 5,
		ChaosMarine_02 = 6,
		ChaosMarine_tutorial = 7,
		Mate4_Scout = 8,
		Mate2_Flamer = 9,
		Mate3_Grenade = 10,
		Mate1_Bolter = 11,
		Mate5_Terminator = 12,
		TutorialPowerArmor = 13,
		Video_Scout = 14,
		Video_PowerArmor = 15,
		Video_Terminator = 16,
		
		ChaosDreadnought = 17,
		
		Chest = 18,
		
		Grenade_Stun = 19,
		Mine = 20,
		Grenade = 21,
		Grenade_Burn = 22,
		
		CultistStorm = 23,
		Preview_Hero = 24,
		Preview_Terminator = 25,
		
		Bloodletter = 26,
		
		ChaosTerminator = 27,
		

		/// <summary>
		/// Values 28 and 29 are unused; casting either to DataType gives a value with no name.
		/// </summary>
		ChaosRaptor = 30,
		CultistHeavy = 31,
		

		/// <summary>
		/// Value 33 is unused between this member and the next.
		/// </summary>
		OrbitalBeacon = 32,
		
		CSMHeavy = 34,                // Chaos Space Marine
		RunePriest_1_03_AI = 35,
		IronPriest_4_03_AI_Rhino = 36,
		WolfPriest_3_07_AI = 37,
		WolfPriest_4_01_Normal = 38,
		Wolf_01 = 39,
		Rhino_Guard_01 = 40,

		DreadnoughtVictim = 41,

		Black_CyberWolf_01 = 42,
		Black_CyberWolf_02 = 43,
		Black_CyberWolf_03 = 44,
		Black_CyberWolf_04 = 45,
		Black_CyberWolf_05 = 46,
		Black_CyberWolf_06 = 47,

		Rhino_01 = 48,

		ChaosKeeperOfSecrets_No_obelisks = 49,

		PyramidObelisk = 50,

		PowerUp_Marker = 51,

		ChaosKeeperOfSecrets_1_obelisk = 52,
		ChaosKeeperOfSecrets_2_obelisks = 53,
		ChaosKeeperOfSecrets_3_obelisks = 54,
		ChaosKeeperOfSecrets_4_obelisks = 55,

		Ooze = 56,

		Barrel_01_fat = 57,

		IronPriest_4_03_AI = 58,
		RunePriest_4_04_Normal = 59,

		PU_CHAOS_PlasmaGun = 70,
		PU_CHAOS_PowerAxe = 71,
		PU_CHAOS_HeavyBolter = 72,
		PU_CHAOS_PowerSWord = 73,
		PU_CHAOS_LigthingClaws = 74,
		PU_CHAOS_Flamer = 75,
		PU_CHAOS_Melta = 76,
		PU_CHAOS_LasCannon = 77,

		Black_Maned_Wolf_01 = 88,
		Black_Maned_Wolf_02 = 89,
		Black_Maned_Wolf_03 = 90,
		Black_Maned_Wolf_04 = 91,
		Black_Maned_Wolf_05 = 92,
		Black_Maned_Wolf_06 = 93,
		
		Mate6_IronPriest = 94,

		// Necrons

		Necron_Warrior_01 = 100,
		Necron_Warrior_02 = 101,

		/// <summary>
		/// Necron members occupy 100 to 210, mostly one kind per block of ten with numbered
		/// variants at consecutive values; 149 sits at the end of the 140 block.
		/// </summary>
		Necron_Warrior_Elite_01 = 110,
		Necron_Warrior_Elite_02 = 111,


		Necron_DeathMark_01 = 120,

		Necron_DeathMark_Elite_01 = 130,


		Necron_LychGuard_01 = 140,
		Necron_LychGuard_Boss = 149,

		Necron_LychGuard_Elite_01 = 150,


		Necron_CanoptekScarab_01 = 160,

		Necron_CanoptekWraith_01 = 170,


		Necron_CanoptekWraith_Elite_01 = 180,


		Necron_Cryptek_Boss_4_07 = 190,
		Necron_Cryptek_Add_4_10 = 191,
		Necron_Lord = 200,
		Necron_Destroyer = 210,

		// + Arena ene cultists
		
		Arena_Cultist_Berserk = 300,
		/// <summary>
		/// The Arena_Cultist kinds step by ten from 300 to 350.
		/// </summary>
		Arena_Cultist_Commander = 310,
		Arena_Cultist_Shooter = 320,
		Arena_Cultist_Hulk = 330,
		Arena_Cultist_Storm = 340,
		Arena_Cultist_Support = 350,

		
		/// <summary>
		/// Tarantula entries use 400 to 485 in three weapon blocks of 30. Within each block, R
		/// starts at +0 with four variants, E at +10 with five and L at +20 with six.
		/// </summary>
		Tarantula_BOLTER_R_01 = 400,
		Tarantula_BOLTER_R_02 = 401,
		Tarantula_BOLTER_R_03 = 402,
		Tarantula_BOLTER_R_04 = 403,
		Tarantula_BOLTER_E_01 = 410,
		Tarantula_BOLTER_E_02 = 411,
		Tarantula_BOLTER_E_03 = 412,
		Tarantula_BOLTER_E_04 = 413,
		Tarantula_BOLTER_E_05 = 414,
		Tarantula_BOLTER_L_01 = 420,
		Tarantula_BOLTER_L_02 = 421,
		Tarantula_BOLTER_L_03 = 422,
		Tarantula_BOLTER_L_04 = 423,
		Tarantula_BOLTER_L_05 = 424,
		Tarantula_BOLTER_L_06 = 425,
		
		Tarantula_LAS_R_01 = 430,
		Tarantula_LAS_R_02 = 431,
		Tarantula_LAS_R_03 = 432,
		Tarantula_LAS_R_04 = 433,
		Tarantula_LAS_E_01 = 440,
		Tarantula_LAS_E_02 = 441,
		Tarantula_LAS_E_03 = 442,
		Tarantula_LAS_E_04 = 443,
		Tarantula_LAS_E_05 = 444,
		Tarantula_LAS_L_01 = 450,
		Tarantula_LAS_L_02 = 451,
		Tarantula_LAS_L_03 = 452,
		Tarantula_LAS_L_04 = 453,
		Tarantula_LAS_L_05 = 454,
		Tarantula_LAS_L_06 = 455,

		Tarantula_MELTA_R_01 = 460,
		Tarantula_MELTA_R_02 = 461,
		Tarantula_MELTA_R_03 = 462,
		Tarantula_MELTA_R_04 = 463,
		Tarantula_MELTA_E_01 = 470,
		Tarantula_MELTA_E_02 = 471,
		Tarantula_MELTA_E_03 = 472,
		Tarantula_MELTA_E_04 = 473,
		Tarantula_MELTA_E_05 = 474,
		Tarantula_MELTA_L_01 = 480,
		Tarantula_MELTA_L_02 = 481,
		Tarantula_MELTA_L_03 = 482,
		Tarantula_MELTA_L_04 = 483,
		Tarantula_MELTA_L_05 = 484,
		Tarantula_MELTA_L_06 = 485,

		/// <summary>
		/// 600 to 631 holds pairs of consecutive values, one block of ten per name prefix.
		/// </summary>
		Black_CyberWolf_07 = 600,
		Black_CyberWolf_08 = 601,
		
		Wolf_06 = 610,
		Wolf_07 = 611,
		
		White_Wolf_07 = 620,
		White_Wolf_08 = 621,
		
		Black_Maned_Wolf_07 = 630,
		Black_Maned_Wolf_08 = 631,

		/// <summary>
		/// From 1040 the values move to a sparser range, where 1041, 1043 and 1045 are unused.
		/// </summary>
		Gunnar_1 = 1040,
		Zymeltros_1_01 = 1042,

		Door_true = 1044,
		Door_false = 1046,

		Oriax_3_07 = 1047,
		
		CSMtutorial = 1048,

		ChestGolden = 1049,

		RunePriest_1_06_AI_Obelisk = 1050,

		Wolf_02 = 1052,
		Wolf_03 = 1053,
		Wolf_04 = 1054,
		Wolf_05 = 1055,

		Gunnar_final = 1057,
		Gunnar_squadmember = 1058,

		Zymeltros_2_03 = 1059,
		Powerup_effort = 1061,
		Powerup_health = 1062,
		Powerup_armor = 1064,

		Puzzle_01_hero = 1065,

		Puzzle_02_hero = 1067,
		Puzzle_02_terminator = 1068,

		Puzzle_03_hero = 1069,
		Puzzle_03_terminator = 1070,

		Puzzle_04_hero = 1072,

		Puzzle_05_hero = 1073,
		Puzzle_05_raptor = 1074,

		Puzzle_06_hero = 1075,

		Puzzle_07_hero = 1076,

		Puzzle_08_hero = 1077,

		Puzzle_09_hero = 1080,

		White_Wolf_01 = 1081,
		White_Wolf_02 = 1082,
		White_Wolf_03 = 1083,
		White_Wolf_04 = 1084,

		/// <summary>
		/// Values 1085 to 1094 are consecutive but not in suffix order: 500 comes first, then 50 up
		/// to 450.
		/// </summary>
		PowerUp_OneTime_Heal_500 = 1085,
		PowerUp_OneTime_Heal_50 = 1086,
		PowerUp_OneTime_Heal_100 = 1087,
		PowerUp_OneTime_Heal_150 = 1088,
		PowerUp_OneTime_Heal_200 = 1089,
		PowerUp_OneTime_Heal_250 = 1090,
		PowerUp_OneTime_Heal_300 = 1091,
		PowerUp_OneTime_Heal_350 = 1092,
		PowerUp_OneTime_Heal_400 = 1093,
		PowerUp_OneTime_Heal_450 = 1094,

		White_Wolf_05 = 1095,
		White_Wolf_06 = 1096,
		
		
		/// <summary>
		/// Chaos_ entries fill 1100 to 1270; Basic variants sit at consecutive values and the Elite
		/// variant is ten above the first Basic.
		/// </summary>
		Chaos_SM_Basic_01 = 1100,
		Chaos_SM_Basic_02 = 1101,
		Chaos_SM_Elite_01 = 1110,
		
		Chaos_SMH_Basic_01 = 1120,
		Chaos_SMH_Basic_02 = 1121,
		Chaos_SMH_Elite_01 = 1130,

		Chaos_Raptor_Basic_01 = 1140,
		Chaos_Raptor_Basic_02 = 1141,
		Chaos_Raptor_Elite_01 = 1150,

		Chaos_SM_Flamer_01 = 1160,
		Chaos_SM_Melta_01 = 1170,

		Chaos_Termi_Basic_01 = 1180,
		Chaos_Termi_Basic_02 = 1181,
		Chaos_Termi_Elite_01 = 1190,

		Chaos_BL_Basic_01 = 1200,
		Chaos_BL_Elite_01 = 1210,

		/// <summary>
		/// These repeat the Arena_Cultist suffixes at 1220 to 1270, also ten apart.
		/// </summary>
		Chaos_Cult_Berserk = 1220,
		Chaos_Cult_Commander = 1230,
		Chaos_Cult_Shooter = 1240,
		Chaos_Cult_Hulk = 1250,
		Chaos_Cult_Storm = 1260,
		Chaos_Cult_Support = 1270,

		/// <summary>
		/// The largest value in the enum, far above the rest, and still well within the default int
		/// backing type.
		/// </summary>
		Thunderhawk = 2084,
	}
}
