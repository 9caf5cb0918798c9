/*
 * Describes one upgrade row, read through numbered data attributes: the hero or mate slot it
 * targets and the bonus it grants. IsValidFor filters upgrades for a unit and a requested target.
 * Apply then adds the visual upgrade and acts on the bonus type: it inserts a deck's cards, adds a
 * buff, or inserts upgrade cards gated by the slot level found through UpgradeSlotsDB.
 */
using SelroVan.Buffs;

namespace SelroVan.GameData {
    public class UpgradeData : AbstractData {
        public enum BonusTypes {
            DeckInsert,
            AddBuff,
            AddHeroBuffOnMates,
            AddCards,
        }
        public enum TargetType {
            HeroPowerArmor,
            HeroTerminator,
            HeroScout,
            HeroGenetic,
            Mate1,
            Mate2,
            Mate3,
            Mate4,
            Mate5,
            Mate6,
            Unit = HeroGenetic,     // the hero's own (genes) slots: armors before it, mates after it
            MatesMax = Mate1        // from here on levels are capped by GameParameters.maxMateLevelAvailable
        }
        public enum SlotType {
            Armor,
            Genes,
            Mates
        }

        [DataAttribute(code = 1, name = "target_type")]
        public TargetType targetType;
        [DataAttribute(code = 2, name = "slot_type")]
        public SlotType slotType;
        [DataAttribute(code = 3, name = "slot_index")]
        public int slotIndex;
        [DataAttribute(code = 4, name = "bonus_type")]
        public BonusTypes bonusType;
        [DataAttribute(code = 5, name = "bonus_value")]
        public int value;
        [DataAttribute(code = 6, name = "visual_bonus")]
        public int visualBonus;
        [DataAttribute(code = 7, name = "image_name")]
        public string imageName;
        [DataAttribute(code = 8, name = "bonus_value2")]
        public int value2;

        /// <summary>
        /// Casts by integer value, so HeroPowerArmor (0) becomes whichever ArmorType has value 0;
        /// mate targets give values past the four hero entries.
        /// </summary>
        public AccountData.ArmorType ToArmorType {
            get { return (AccountData.ArmorType)(int)targetType; }
        }

        /// <summary>
        /// Rejects any upgrade whose target differs from the requested one. A hero-targeted upgrade
        /// on a non-hero unit passes only when its bonus is AddHeroBuffOnMates, so such upgrades
        /// also reach mates.
        /// </summary>
        public bool IsValidFor(ServerUnit unit, TargetType upgradeType) {
            if (targetType != upgradeType) {
                return false;
            }
            //wanted upgrade type is hero, but current unit is not hero
            if (IsHeroTargetType() && unit.playerUnitType != AccountData.PlayerUnits.Hero) {
                if (bonusType != BonusTypes.AddHeroBuffOnMates) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// For AddHeroBuffOnMates on the hero, the visual is added but no buff is applied. On a
        /// non-hero unit the buff is applied and the visual is skipped. A visualBonus of -1 means
        /// no visual.
        /// </summary>
        public void Apply(ServerUnit unit) {
            bool isBuffOnMate = unit.playerUnitType == AccountData.PlayerUnits.Hero &&
                                bonusType == BonusTypes.AddHeroBuffOnMates;
            bool canUseBuff = bonusType != BonusTypes.AddHeroBuffOnMates ||
                              unit.playerUnitType == AccountData.PlayerUnits.Hero;

            //apply visual upgrade to current unit
            if (visualBonus != -1 && canUseBuff) {
                unit.AddVisualUpgrade(visualBonus);
            }
            // value is read per bonus type: a deck id for DeckInsert, a buff id for both buff
            // types, and the first card argument, together with value2, for AddCards.
            switch (bonusType) {
                case BonusTypes.DeckInsert:
                    var deck = DecksDB.Get(value);
                    unit.InsertToDeckShuffled(deck.cards);
                    break;
                case BonusTypes.AddBuff:
                case BonusTypes.AddHeroBuffOnMates:
                    if (isBuffOnMate) {
                        break;
                    }
                    var buff = new Buff();
                    // A new Buff is built on each call, so every unit that receives this upgrade
                    // gets its own instance.
                    buff.Setup(BuffsDB.Get(value));
                    unit.AddBuff(buff);
                    break;
                case BonusTypes.AddCards:
                    unit.InsertUpgradeCardsToDeckShuffled(value, value2, GetSlotRequiredLevel());
                    break;
            }
        }

        /// <summary>
        /// Looks up this upgrade's slot in UpgradeSlotsDB and returns its level, which AddCards
        /// passes on as the level gate.
        /// </summary>
        private int GetSlotRequiredLevel() {
            var slot = UpgradeSlotsDB.Get(this);
            return slot.level;
        }

        private bool IsHeroTargetType() {
            return targetType == TargetType.HeroGenetic ||
                    targetType == TargetType.HeroPowerArmor ||
                    targetType == TargetType.HeroScout ||
                    targetType == TargetType.HeroTerminator;
        }
    }
}
