/*
 * Holds one weapon row's stats, read through numbered data attributes; tags is a bit mask of the
 * Tags flags.
 */
using System;

namespace SelroVan.GameData {
    public class WeaponData : AbstractData {
        [DataAttribute(code = 1, name = "ammo")]
        public readonly int ammoType;
        [DataAttribute(code = 2, name = "attacks")]
        public readonly int attacks;       
        [DataAttribute(code = 3, name = "attack_range")]
        public readonly AttackRange attackRange;
        [DataAttribute(code = 4, name = "damage_type")]
        public readonly DamageType damageType;
        [DataAttribute(code = 5, name = "tags")]
        public readonly int tags;

        [Flags]
        public enum Tags {
            Bolter = 1,
            Flamer = 2,
            Sword = 4,
            SniperRifle = 8,
            Grenade = 16,
            Mine = 32,
            Missile = 64
        }

        /// <summary>
        /// True if any bit of tag is set in tags. For example, tags 5 holds Bolter (1) and Sword
        /// (4), and a combined Bolter | Flamer query matches it through Bolter.
        /// </summary>
        public bool HasTag(Tags tag) {
            return (tags & (int)tag) != 0;
        }

        public enum DamageType {
            Normal = 0,
            Fire = 1
        }

        public enum AttackRange {
            None = 0,
            Ranged = 1,
            Melee = 2
        }
    }
}
