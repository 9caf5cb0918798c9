/*
 * One reward entry: a reward name and id, a type, and a value whose meaning depends on the type.
 * The Is methods classify the type, treating raw value 0 as a random card and raw values 2 to 6 as
 * five cash currencies. GetCard turns a card reward into a card id. valueMax and probabilityWeight
 * default to -1, which the range and probability checks read as unset.
 */
namespace SelroVan.GameData {
    [SendableClassAttribute]
    public class RewardItemData : AbstractData {
        [DataAttribute(code = (byte)1, name = "reward_name")]
        public string questId;

        [DataAttribute(code = (byte)2, name = "reward_id")]
        public int rewardId;

        [DataAttribute(code = (byte)3, name = "type")]
        public RewardType type;

        [DataAttribute(code = (byte)4, name = "value")]
        public int value;

		[DataAttribute(code = (byte)5, name = "value_max")]
		public int valueMax = -1;

		[DataAttribute(code = (byte)6, name = "probability")]
		public int probabilityWeight = -1;

        public RewardItemData Clone() {
            return new RewardItemData() {
                id = this.id,
                questId = this.questId,
                rewardId = this.rewardId,
                type = this.type,
                value = this.value,
				valueMax = this.valueMax,
				probabilityWeight = this.probabilityWeight
            };
        }

        public bool IsCard() {
            return ((int)type == 0) || (type == RewardType.SpecificCard);
        }

        public bool IsCash() {
            return ((int)type >= 2) && ((int)type <= 6);
        }

        /// <summary>
        /// Cash types map to indexes 0 to 4 in the order credits, parts, revive runes, craft runes
        /// and boosters. Raw type 4 gives index 2, a revive-rune reward, and non-cash types give
        /// -1.
        /// </summary>
        public int GetCashIndex() {
            return IsCash() ? ((int)type) - 2 : -1;
        }

        public bool IsCredits() {
            return IsCash() && (GetCashIndex() == 0);
        }

        public bool IsParts() {
            return IsCash() && (GetCashIndex() == 1);
        }

        public bool IsReviveRunes() {
            return IsCash() && (GetCashIndex() == 2);
        }

        public bool IsCraftRunes() {
            return IsCash() && (GetCashIndex() == 3);
        }

        public bool IsBoosters() {
            return IsCash() && (GetCashIndex() == 4);
        }

        public bool isCraftGroup() {
            return type == RewardType.CraftGroup;
        }

        public bool IsChallengeCompleted() {
            return type == RewardType.ChallengeCompleted;
        }

        public bool IsMate() {
            return type == RewardType.Mate;
        }

        /// <summary>
        /// Raw type 0 treats value as a craft level and creates a new card for the account.
        /// SpecificCard returns value itself as the card id. Any other type throws.
        /// </summary>
        public int GetCard(AccountData account) {
            if ((int)type == 0) {
                AccountUtils.CraftLevel craftLevel = (AccountUtils.CraftLevel)value;
                return AccountUtils.CreateCard(craftLevel, account, false);
            } else if (type == RewardType.SpecificCard) {
                CardsDB.Get(value);
                return value; 
            } else {
                throw new System.Exception("Reward is not a card type!");
            }
        }

        /// <summary>
        /// Needs a set valueMax that is not below value, and only credits or parts rewards qualify.
        /// </summary>
        public bool IsCashFromRange() {
            return
                (valueMax >= 0) &&
                (valueMax >= value) &&
                ((type == RewardType.Credits) || (type == RewardType.Parts));
        }

        public bool IsHaveProbabity() {
            return (probabilityWeight >= 0);
        }

        /// <summary>
        /// -2 is a separate marker from the unset -1, so a precalculated reward does not count as
        /// having a probability.
        /// </summary>
        public bool IsPrecalculatedRandom() {
            return (probabilityWeight == -2);
        }

        public int GetProbabilityWeight() {
            return probabilityWeight;
        }
    }
}
