/*
 * Describes how one weapon looks: colour ids and eight accessory slots, plus dataId, which
 * WeaponsVisualDB uses to reach the matching WeaponData row.
 */
namespace SelroVan.GameData {
    public class WeaponVisualData : AbstractData {
        /// <summary>
        /// The key that WeaponsVisualDB.GetWeaponData looks up in WeaponsDB.
        /// </summary>
        [DataAttribute(code = 1, name = "data_id")]
        public readonly int dataId;
        [DataAttribute(code = 2, name = "base_color_id")]
        public readonly int baseColorId;
        [DataAttribute(code = 3, name = "contour_color_id")]
        public readonly int contourColorId;
        [DataAttribute(code = 4, name = "metal_color_id")]
        public readonly int metalColorId;
        [DataAttribute(code = 5, name = "accessory_1")]
        public readonly int accessoryFirst;
        [DataAttribute(code = 6, name = "accessory_2")]
        public readonly int accessorySecond;
        [DataAttribute(code = 7, name = "accessory_3")]
        public readonly int accessoryThird;
        [DataAttribute(code = 8, name = "accessory_4")]
        public readonly int accessoryFourth;
        [DataAttribute(code = 9, name = "accessory_5")]
        public readonly int accessoryFith;
        [DataAttribute(code = 10, name = "accessory_6")]
        public readonly int accessorySixth;
        [DataAttribute(code = 11, name = "accessory_7")]
        public readonly int accessorySeventh;
        [DataAttribute(code = 12, name = "accessory_8")]
        public readonly int accessoryEighth;

        /// <summary>
        /// Compares the id against all eight accessory fields and returns true on any match. Slot
        /// order doesn't matter, and an id held in several slots still just returns true.
        /// </summary>
        public bool HasAccessory(int accessoryId) {
            return    accessoryFirst == accessoryId
                   || accessorySecond == accessoryId
                   || accessoryThird == accessoryId
                   || accessoryFourth == accessoryId
                   || accessoryFith == accessoryId
                   || accessorySixth == accessoryId
                   || accessorySeventh == accessoryId
                   || accessoryEighth == accessoryId;
        }
    }
}
