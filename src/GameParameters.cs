/*
 * Holds game-wide tuning values as public static int fields, each tagged with a Data attribute
 * that names the parameter it receives. The static constructor scans the class's public fields by
 * reflection and builds a name-to-field table. AddItem writes values by name into that table,
 * whether they arrive as table rows through the IDatabase interface or from the binary stream read
 * by Load. Save writes the table back as a count followed by name/value pairs, which is the layout
 * Load reads. A per-armor array of free deck ids is built lazily from three fields and dropped by
 * Clear.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using SelroVan;
using SelroVan.GameData;

/// <summary>
/// Instances exist to serve the IDatabase interface, but every value and helper is static, so all
/// instances read and write one shared set of parameters.
/// </summary>
public class GameParameters : SelroVan.GameData.IDatabase
{
	[Data(name = "min_deck_size")]
	public static int minDeckSize;

	[Data(name = "max_deck_size")]
	public static int maxDeckSize;

	[Data(name = "mate1_prefab")]
	public static int mate1Prefab;

	[Data(name = "mate2_prefab")]
	public static int mate2Prefab;

	[Data(name = "mate3_prefab")]
	public static int mate3Prefab;

	[Data(name = "mate4_prefab")]
	public static int mate4Prefab;

	[Data(name = "mate5_prefab")]
	public static int mate5Prefab;

	[Data(name = "mate6_prefab")]
	public static int mate6Prefab;

	[Data(name = "prefab_powerarmor")]
	public static int prefabPowerArmor;

	[Data(name = "prefab_terminator")]
	public static int prefabTerminator;

	[Data(name = "prefab_scout")]
	public static int prefabScout;

	[Data(name = "free_deck_powerarmor")]
	public static int freeDeckPowerArmor;

	[Data(name = "free_deck_terminator")]
	public static int freeDeckTerminator;

	[Data(name = "free_deck_scout")]
	public static int freeDeckScout;

	[Data(name = "craft1_cost")]
	public static int craft1Cost;

	[Data(name = "craft2_cost")]
	public static int craft2Cost;

	[Data(name = "craft3_cost")]
	public static int craft3Cost;

	[Data(name = "craft4_cost")]
	public static int craft4Cost;

	[Data(name = "booster_cards_count")]
	public static int boosterCardsCount;

	[Data(name = "random_missions_per_chapter")]
	public static int randomMissionsPerChapter;

	[Data(name = "boosters_pack1_count")]
	public static int boostersPack1Count;

	[Data(name = "boosters_pack2_count")]
	public static int boostersPack2Count;

	[Data(name = "boosters_pack3_count")]
	public static int boostersPack3Count;

	[Data(name = "boosters_pack4_count")]
	public static int boostersPack4Count;

	[Data(name = "boosters_pack5_count")]
	public static int boostersPack5Count;

	[Data(name = "craft_runes_pack1_count")]
	public static int craftRunesPack1Size;

	[Data(name = "craft_runes_pack2_count")]
	public static int craftRunesPack2Size;

	[Data(name = "craft_runes_pack3_count")]
	public static int craftRunesPack3Size;

	[Data(name = "revive_runes_pack1_count")]
	public static int reviveRunesPack1Size;

	[Data(name = "revive_runes_pack2_count")]
	public static int reviveRunesPack2Size;

	[Data(name = "revive_runes_pack3_count")]
	public static int reviveRunesPack3Size;

	[Data(name = "boosters_pack1_price")]
	public static int boostersPack1Price;

	[Data(name = "boosters_pack2_price")]
	public static int boostersPack2Price;

	[Data(name = "boosters_pack3_price")]
	public static int boostersPack3Price;

	[Data(name = "boosters_pack4_price")]
	public static int boostersPack4Price;

	[Data(name = "boosters_pack5_price")]
	public static int boostersPack5Price;

	[Data(name = "craft_runes_pack1_price")]
	public static int craftRunesPack1Price;

	[Data(name = "craft_runes_pack2_price")]
	public static int craftRunesPack2Price;

	[Data(name = "craft_runes_pack3_price")]
	public static int craftRunesPack3Price;

	[Data(name = "revive_runes_pack1_price")]
	public static int reviveRunesPack1Price;

	[Data(name = "revive_runes_pack2_price")]
	public static int reviveRunesPack2Price;

	[Data(name = "revive_runes_pack3_price")]
	public static int reviveRunesPack3Price;

	[Data(name = "tutorial_mission_id")]
	public static int tutorialMissionId;

	[Data(name = "disassemble_card_coeff")]
	public static int disassembleCardCoeff;

	[Data(name = "upgrade_card_coeff")]
	public static int upgradeCardCoeff;

	[Data(name = "rage_health_percent")]
	public static int rageHealthPercent;

	[Data(name = "mate_rest_time_coeff1")]
	public static int mateRestTimeCoeff1;

	[Data(name = "mate_rest_time_coeff2")]
	public static int mateRestTimeCoeff2;

	[Data(name = "mate_rest_time_level_coeff1")]
	public static int mateRestTimeLevelCoeff1;

	[Data(name = "armor_unlock_price")]
	public static int armorUnlockPrice;

	[Data(name = "addon_unlock_price")]
	public static int addonUnlockPrice;

	[Data(name = "instant_rest_price_coeff")]
	public static int instantRestPricesCoeff;

	[Data(name = "instant_rest_price_step")]
	public static int instantRestPricesStep;

	[Data(name = "mate_level_up_price_coeff")]
	public static int mateLevelUpPriceCoeff;

	[Data(name = "hero_max_level")]
	public static int heroMaxLevel;

	[Data(name = "mate_max_level")]
	public static int mateMaxLevel;

	/// <summary>
	/// The field number follows the order of the parameter names, from account_credits for
	/// accountCash0 to account_boosters for accountCash4.
	/// </summary>
	[Data(name = "account_credits")]
	public static int accountCash0;

	[Data(name = "account_parts")]
	public static int accountCash1;

	[Data(name = "account_life_runes")]
	public static int accountCash2;

	[Data(name = "account_iron_runes")]
	public static int accountCash3;

	[Data(name = "account_boosters")]
	public static int accountCash4;

	[Data(name = "account_exp")]
	public static int accountXp;

	[Data(name = "mate_card_upgrade_level_coeff")]
	public static int mateCardUpgradeLevelCoeff;

	[Data(name = "mate_card_upgrade_coeff")]
	public static int mateCardUpgradeCoeff;

	[Data(name = "mate_card_upgrade_coeff2")]
	public static int mateCardUpgradeCoeff2;

	[Data(name = "rate_us_days_until_prompt")]
	public static int DAYS_UNTIL_PROMPT;

	[Data(name = "rate_us_uses_until_prompt")]
	public static int USES_UNTIL_PROMPT;

	[Data(name = "rate_us_days_until_remind")]
	public static int DAYS_BEFORE_REMINDING;

	[Data(name = "free_cards_deck_id")]
	public static int freeCardsDeckId;

	[Data(name = "pvp_turn_time")]
	public static int pvpTurnTime;

	[Data(name = "pvp_afk_turn_time")]
	public static int pvpAfkTurnTime;

	[Data(name = "promo_site_reward_id")]
	public static int promoSiteRewardId;

	[Data(name = "level_up_boosters_count")]
	public static int levelUpBoostersCount;

	[Data(name = "pvp_minimum_group_id")]
	public static int pvpMinimumGroupId;

	[Data(name = "pvp_max_start_waiting_time")]
	public static int pvpMaxStartWaitingTime;

	[Data(name = "pvp_max_turns_skip")]
	public static int pvpMaxTurnsSkip;

	[Data(name = "pvp_max_rating_change")]
	public static int pvpMaxRatingChange;

	[Data(name = "pvp_max_groups_range")]
	public static int pvpMaxGroupsRange;

	[Data(name = "pvp_max_mmr_range")]
	public static int pvpMaxMmrRange;

	[Data(name = "pvp_max_matchmaking_time")]
	public static int pvpMaxMatchMakingTime;

	[Data(name = "pvp_matchmaking_radius_grow_time")]
	public static int pvpMatchMakingRadiusGrowTime;

	[Data(name = "pvp_matchmaking_max_radius")]
	public static int pvpMatchMakingMaxRadius;

	[Data(name = "pvp_matchmaking_offset_right_max")]
	public static int pvpMatchMakingOffsetRightMax;

	[Data(name = "pvp_matchmaking_offset_left_max")]
	public static int pvpMatchMakingOffsetLeftMax;

	[Data(name = "pvp_matchmaking_abs_streak_max")]
	public static int pvpMatchMakingAbsStreakMax;

	[Data(name = "pvp_matchmaking_bot_koeff_from_x1000")]
	public static int pvpMatchMakingBotKoeffFromX1000;

	[Data(name = "pvp_matchmaking_bot_koeff_to_x1000")]
	public static int pvpMatchMakingBotKoeffToX1000;

	[Data(name = "pvp_matchmaking_fail_koeff_from_x1000")]
	public static int pvpMatchMakingFailKoeffFromX1000;

	[Data(name = "pvp_matchmaking_fail_koeff_to_x1000")]
	public static int pvpMatchMakingFailKoeffToX1000;

	[Data(name = "max_mate_level_available")]
	public static int maxMateLevelAvailable;

	[Data(name = "rewarded_video_reward_id", isOptional = true)]
	public static int rewardedVideoRewardId;

	[Data(name = "rewarded_video_sequence_size", isOptional = true)]
	public static int rewardedVideoSequenceSize;

	[Data(name = "rewarded_video_cooldown_seconds", isOptional = true)]
	public static int rewardVideoCoolDownSeconds;

	[Data(name = "rewarded_video_alter_provider_count", isOptional = true)]
	public static int rewardedVideoAlterProviderCount;

	/// <summary>
	/// A field with an initializer, here 95, keeps that value until AddItem sets it; fields with no
	/// initializer stay at 0 until then.
	/// </summary>
	[Data(name = "disassemble_card_coeff_decrease", isOptional = true)]
	public static int disassembleCardCoeffDecrease = 95;

	[Data(name = "application_block_time", isOptional = true)]
	public static int applicationBlockTime = 3000;

	[Data(name = "pvp_average_matchmaking_time", isOptional = true)]
	public static int pvpAverageMatchMakingTime;

	[Data(name = "veteran_days_in_game", isOptional = true)]
	public static int veteranDaysInGame = 100;

	[Data(name = "necrons_skilled_reward_id", isOptional = true)]
	public static int necronsSkilledRewardId;

	[Data(name = "necrons_unlock_hero_level", isOptional = true)]
	public static int necronsUnlockHeroLevel = 13;

	[Data(name = "necrons_unlock_hero_xp", isOptional = true)]
	public static int necronsUnlockHeroXp;

	[Data(name = "necrons_unlock_noob_offer_end_day", isOptional = true)]
	public static int necronsUnlockNoobOfferEndDay;

	[Data(name = "pvp_rating_elo_exponent_base", isOptional = true)]
	public static int pvpRatingEloExponentBase = 10;

	/// <summary>
	/// The initial value 0x3E8 is 1000 in decimal, and 0xBB8 further down is 3000.
	/// </summary>
	[Data(name = "pvp_rating_elo_exponent_normalizer", isOptional = true)]
	public static int pvpRatingEloExponentNormalizer = 0x3E8;

	[Data(name = "pvp_rating_elo_left_threshold_for_interpolation", isOptional = true)]
	public static int pvpRatingEloLeftRatingThresholdForInterpolation = 0x3E8;

	[Data(name = "pvp_rating_elo_right_threshold_for_interpolation", isOptional = true)]
	public static int pvpRatingEloRightRatingThresholdForInterpolation = 0xBB8;

	[Data(name = "pvp_rating_elo_left_value_for_interpolation", isOptional = true)]
	public static int pvpRatingEloLeftRatingValueForInterpolation = 30;

	[Data(name = "pvp_rating_elo_right_value_for_interpolation", isOptional = true)]
	public static int pvpRatingEloRightRatingValueForInterpolation = 5;

	[Data(name = "pvp_rating_elo_lose_koeff_x1000", isOptional = true)]
	public static int pvpRatingEloLoseKoeffX1000 = 500;

	[Data(name = "pvp_rating_user_win_the_bot_koeff_x1000", isOptional = true)]
	public static int pvpRatingUserWinTheBotKoeffX1000 = 300;

	[Data(name = "pvp_rating_user_lose_the_bot_koeff_x1000", isOptional = true)]
	public static int pvpRatingUserLoseTheBotKoeffX1000 = 2000;

	[Data(name = "is_daily_reward_available", isOptional = true)]
	public static int isDailyRewardAvailable;

	[Data(name = "log_test_purchases", isOptional = true)]
	public static int logTestPurchases;

	[Data(name = "single_wolf_type_in_deck", isOptional = true)]
	public static int singleWolfTypeInDeck;

	[Data(name = "revolver_suggestions_per_day", isOptional = true)]
	public static int revolverSuggestionsPerDay = 3;

	/// <summary>
	/// Maps each Data attribute name to its field. It is filled once by the static constructor and
	/// is never changed afterwards, so AddItem, Save and Load all see the same set of names.
	/// </summary>
	private static readonly Dictionary<string, FieldInfo> _dataFields;

	/// <summary>
	/// Lazy cache for GetArmorFreeDeckId; null means it must be rebuilt from the free deck fields
	/// on the next call.
	/// </summary>
	private static int[] _heroFreeDecks;

	string SelroVan.GameData.IDatabase.GetTableName()
	{
		return "game_parameters";
	}

	void SelroVan.GameData.IDatabase.Clear()
	{
		// Only the cache is reset; parameter fields keep their current values. The next
		// GetArmorFreeDeckId call therefore rebuilds the array from whatever the free deck fields
		// hold at that time.
		_heroFreeDecks = null;
	}

	void SelroVan.GameData.IDatabase.AddItem(ValuesMap map)
	{
		// Each row must carry a string under "name" and an integer under "value"; a row of another
		// shape fails at these casts before anything is stored.
		string name = (string)map["name"];
		int value = (int)map["value"];
		AddItem(name, value);
	}

	void SelroVan.GameData.IDatabase.Save(Stream stream)
	{
		Save(stream);
	}

	void SelroVan.GameData.IDatabase.Load(Stream stream)
	{
		Load(stream);
	}

	string SelroVan.GameData.IDatabase.GetFileName()
	{
		return "GameParameters";
	}

	/// <summary>
	/// An unknown name is logged and skipped, so a stray row or stream entry does not stop loading.
	/// A name that arrives twice keeps the last value written.
	/// </summary>
	private static void AddItem(string name, int value)
	{
		if (!_dataFields.ContainsKey(name))
		{
			Log.Error("Not found field for parameter: " + name);
		}
		else
		{
			// The target is null because every mapped field is static; the boxed int matches the
			// field type.
			_dataFields[name].SetValue(null, value);
		}
	}

	/// <summary>
	/// Writes an Int32 count, then for each entry a length-prefixed string and an Int32. Entries
	/// come out in the dictionary's enumeration order, and Load does not depend on that order. The
	/// writer is not disposed, so the caller's stream stays open.
	/// </summary>
	public static void Save(Stream stream)
	{
		BinaryWriter bw = new BinaryWriter(stream);
		bw.Write(_dataFields.Count);
		foreach (KeyValuePair<string, FieldInfo> item in _dataFields)
		{
			bw.Write(item.Key);
			// The unboxing cast holds because every field carrying a Data attribute in this class
			// is declared as int.
			bw.Write((int)item.Value.GetValue(null));
		}
	}

	/// <summary>
	/// Reads the layout written by Save and routes each pair through AddItem. Names the stream does
	/// not contain keep their current values, and names the class lacks are logged. A count of 0
	/// changes nothing.
	/// </summary>
	public static void Load(Stream stream)
	{
		BinaryReader br = new BinaryReader(stream);
		int num = br.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			AddItem(br.ReadString(), br.ReadInt32());
		}
	}

	static GameParameters()
	{
		_dataFields = new Dictionary<string, FieldInfo>();
		// GetFields() with no flags returns public fields, both static and instance, so the
		// private _dataFields and _heroFreeDecks are not scanned.
		FieldInfo[] fields = typeof(GameParameters).GetFields();
		foreach (FieldInfo fieldInfo in fields)
		{
			object[] customAttributes = fieldInfo.GetCustomAttributes(false);
			foreach (object obj in customAttributes)
			{
				DataAttribute dataAttribute = obj as DataAttribute;
				if (dataAttribute != null)
				{
					// The indexer assignment overwrites silently. If two fields carried the same
					// parameter name, the one enumerated later would receive every value for that
					// name.
					_dataFields[dataAttribute.name] = fieldInfo;
				}
			}
		}
	}

	/// <summary>
	/// Builds the cache on the first call and then indexes it by the enum's integer value. For
	/// example, an armorType whose value is 1 returns freeDeckTerminator. Indices 0 to 2 are
	/// filled, so ARMORS_COUNT must be at least 3 or building the array throws. A value loaded
	/// after the first call is not seen until Clear drops the cache.
	/// </summary>
	public static int GetArmorFreeDeckId(AccountData.ArmorType armorType)
	{
		if (_heroFreeDecks == null)
		{
			_heroFreeDecks = new int[AccountData.ARMORS_COUNT];
			_heroFreeDecks[0] = freeDeckPowerArmor;
			_heroFreeDecks[1] = freeDeckTerminator;
			_heroFreeDecks[2] = freeDeckScout;
		}
		// An armorType whose integer value falls outside 0 to ARMORS_COUNT-1 throws
		// IndexOutOfRangeException here.
		return _heroFreeDecks[(int)armorType];
	}
}
