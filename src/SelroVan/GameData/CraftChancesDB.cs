/*
 * Defines craft chance records and the table that loads them from "craft_chances", looked up by
 * craft level. Each record holds per-rarity chances and turns them into arrays. One array is plain
 * and one is cumulative, and the cumulative one checks that the chances add up to a full share.
 */
using System;

namespace SelroVan.GameData
{
    public class CraftChanceData : AbstractData
    {
        /// <summary>
        /// Chances are per mille, so 1000 means 100%.
        /// </summary>
        public const int MAX_CHANCE = 1000;

        [DataAttribute(code = 1, name = "rarity0_chance")] public int rarity0;
        [DataAttribute(code = 2, name = "rarity1_chance")] public int rarity1;
        [DataAttribute(code = 3, name = "rarity2_chance")] public int rarity2;
        [DataAttribute(code = 4, name = "rarity3_chance")] public int rarity3;
        [DataAttribute(code = 5, name = "rarity4_chance")] public int rarity4;
        [DataAttribute(code = 6, name = "fail_chance")] public int failChance;

        private int[] _simpleArray;
        private int[] _calculatedArray;

        /// <summary>
        /// The array is built once and cached. Changes to the rarity fields after the first call do
        /// not appear in it.
        /// </summary>
        public int[] ToSimpleArray()
        {
            if (_simpleArray == null)
            {
                _simpleArray = new []
                {
                    rarity0,
                    rarity1,
                    rarity2,
                    rarity3,
                    rarity4
                };
            }
            return _simpleArray;
        }

        /// <summary>
        /// Returns running totals for rarities 0 to 3. Rarity 4 is left implied as the remainder up
        /// to MAX_CHANCE.
        /// </summary>
        public int[] ToCalculatedArray()
        {
            if (_calculatedArray == null)
            {
                _calculatedArray = new []
                {
                    rarity0,
                    rarity1,
                    rarity2,
                    rarity3
                };

                // Example: chances 500, 300, 150, 40 become 500, 800, 950, 990.
                for (int index = 1; index < _calculatedArray.Length; index++)
                {
                    _calculatedArray[index] += _calculatedArray[index - 1];
                }

                // With the totals above, rarity4 must be 10 so that 990 + 10 = 1000. Any other sum
                // throws. This check runs only on the first call that builds the array.
                if (_calculatedArray[_calculatedArray.Length - 1] + rarity4 != MAX_CHANCE)
                {
                    throw new Exception("Craft chances summ is not 100%, id=" + id);
                }
            }
            return _calculatedArray;
        }
    }

    public class CraftChancesDB : AbstractDB<CraftChancesDB, CraftChanceData>
    {
        public override int GetVersion()
        {
            return 1;
        }
        public override string GetTableName()
        {
            return "craft_chances";
        }

        /// <summary>
        /// The craft level's integer value is used directly as the record id.
        /// </summary>
        public static CraftChanceData Get(AccountUtils.CraftLevel craftLevel)
        {
            return Get((int)craftLevel);
        }
    }
}
