/*
 * Defines in-app purchase records and the table class that loads them from "inapps". A record's
 * numeric id is also the value of a member of the Product enum, so code can ask for a purchase by
 * enum name and get the record whose id equals that member's position.
 */
namespace SelroVan.GameData
{
    public class InappData : AbstractData
    {
        /// <summary>
        /// These are the coded columns: the store product id string, an amount named ammount, and
        /// the id of the reward it grants.
        /// </summary>
        [DataAttribute(code = 1, name = "product_id")] public readonly string productId;
        [DataAttribute(code = 2, name = "ammount")] public readonly int ammount;
        [DataAttribute(code = 3, name = "reward_id")] public readonly int rewardId;

        public Product product
        {
            // The record id is cast directly to Product. An id outside 0 to 125 gives an enum
            // value that has no name and matches no member.
            get { return (Product) id; }
        }

        /// <summary>
        /// Members have no explicit values, so each takes its position starting at 0. The list
        /// order is therefore part of the mapping to record ids: inserting, removing or reordering
        /// a member changes the id of every member after it.
        /// </summary>
        public enum Product
        {
            /// <summary>
            /// This member is value 0. CashPack1 to CashPack5 take 0 to 4, and StarterPack is 5.
            /// </summary>
            CashPack1,
            CashPack2,
            CashPack3,
            CashPack4,
            CashPack5,
            StarterPack,
            /// <summary>
            /// The BoltPistolPack members take 6 to 11.
            /// </summary>
            BoltPistolPack_1,
            BoltPistolPack_2,
            BoltPistolPack_3,
            BoltPistolPack_4,
            BoltPistolPack_5,
            BoltPistolPack_6,
            /// <summary>
            /// The PlasmaPistolPack members take 12 to 17.
            /// </summary>
            PlasmaPistolPack_1,
            PlasmaPistolPack_2,
            PlasmaPistolPack_3,
            PlasmaPistolPack_4,
            PlasmaPistolPack_5,
            PlasmaPistolPack_6,
            /// <summary>
            /// The CardPack members take 18 to 23.
            /// </summary>
            CardPack_1,
            CardPack_2,
            CardPack_3,
            CardPack_4,
            CardPack_5,
            CardPack_6,
            /// <summary>
            /// The three packs in this group take 24 to 26. NecronsVeteran_1 is 27, and the
            /// NecronsNoob members take 28 to 30.
            /// </summary>
            GoogleWolfPack_1,
            GoogleWolfPack_2,
            GoogleWolfPack_3,
            NecronsVeteran_1,
            NecronsNoob_1,
            NecronsNoob_2,
            NecronsNoob_3,
            /// <summary>
            /// Mate_6, Mate_6_2 and Mate_6_3 take 31 to 33.
            /// </summary>
            Mate_6,
            Mate_6_2,
            Mate_6_3,
            /// <summary>
            /// RevolverSuggestion_n has value 33 plus n, so _1 is 34 and _90 is 123.
            /// </summary>
            RevolverSuggestion_1,
            RevolverSuggestion_2,
            RevolverSuggestion_3,
            RevolverSuggestion_4,
            RevolverSuggestion_5,
            RevolverSuggestion_6,
            RevolverSuggestion_7,
            RevolverSuggestion_8,
            RevolverSuggestion_9,
            RevolverSuggestion_10,
            RevolverSuggestion_11,
            RevolverSuggestion_12,
            RevolverSuggestion_13,
            RevolverSuggestion_14,
            RevolverSuggestion_15,
            RevolverSuggestion_16,
            RevolverSuggestion_17,
            RevolverSuggestion_18,
            RevolverSuggestion_19,
            RevolverSuggestion_20,
            RevolverSuggestion_21,
            RevolverSuggestion_22,
            RevolverSuggestion_23,
            RevolverSuggestion_24,
            RevolverSuggestion_25,
            RevolverSuggestion_26,
            RevolverSuggestion_27,
            RevolverSuggestion_28,
            RevolverSuggestion_29,
            RevolverSuggestion_30,
            RevolverSuggestion_31,
            RevolverSuggestion_32,
            RevolverSuggestion_33,
            RevolverSuggestion_34,
            RevolverSuggestion_35,
            RevolverSuggestion_36,
            RevolverSuggestion_37,
            RevolverSuggestion_38,
            RevolverSuggestion_39,
            RevolverSuggestion_40,
            RevolverSuggestion_41,
            RevolverSuggestion_42,
            RevolverSuggestion_43,
            RevolverSuggestion_44,
            RevolverSuggestion_45,
            RevolverSuggestion_46,
            RevolverSuggestion_47,
            RevolverSuggestion_48,
            RevolverSuggestion_49,
            RevolverSuggestion_50,
            RevolverSuggestion_51,
            RevolverSuggestion_52,
            RevolverSuggestion_53,
            RevolverSuggestion_54,
            RevolverSuggestion_55,
            RevolverSuggestion_56,
            RevolverSuggestion_57,
            RevolverSuggestion_58,
            RevolverSuggestion_59,
            RevolverSuggestion_60,
            RevolverSuggestion_61,
            RevolverSuggestion_62,
            RevolverSuggestion_63,
            RevolverSuggestion_64,
            RevolverSuggestion_65,
            RevolverSuggestion_66,
            RevolverSuggestion_67,
            RevolverSuggestion_68,
            RevolverSuggestion_69,
            RevolverSuggestion_70,
            RevolverSuggestion_71,
            RevolverSuggestion_72,
            RevolverSuggestion_73,
            RevolverSuggestion_74,
            RevolverSuggestion_75,
            RevolverSuggestion_76,
            RevolverSuggestion_77,
            RevolverSuggestion_78,
            RevolverSuggestion_79,
            RevolverSuggestion_80,
            RevolverSuggestion_81,
            RevolverSuggestion_82,
            RevolverSuggestion_83,
            RevolverSuggestion_84,
            RevolverSuggestion_85,
            RevolverSuggestion_86,
            RevolverSuggestion_87,
            RevolverSuggestion_88,
            RevolverSuggestion_89,
            RevolverSuggestion_90,
            /// <summary>
            /// NecronsKey is 124 and EventsKey is 125, the last of the 126 members.
            /// </summary>
            NecronsKey,
            EventsKey
        }
    }

    public class InappsDB : AbstractDB<InappsDB, InappData>
    {
        public override int GetVersion()
        {
            return 1;
        }

        public override string GetTableName()
        {
            return "inapps";
        }

        /// <summary>
        /// Looks up the record whose id equals the member's value, so StarterPack reads the record
        /// with id 5.
        /// </summary>
        public static InappData Get(InappData.Product product)
        {
            return Get((int) product);
        }
    }
}
