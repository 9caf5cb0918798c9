/*
 * Chooses which cards a target unit discards. Calculation stores a count, then that many distinct
 * random hand indexes after the base slots. Use reads the indexes back, filters them against the
 * current hand and drops them. The count is the card's CardsCount times _power, clamped to the
 * hand size, and GetMaxParameter grows by the same count so there is a slot for every index. When
 * cards are dropped, use re-checks the unit's HandChanged buffs, and it plays the effect in every
 * case where the target is alive.
 */
using System.Collections.Generic;
using SelroVan.Buffs;
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class DropCardsFromHand : Action
    {
        public enum CardActionParam
        {
            CardsCount
        }

        private enum DropCardsParam
        {
            /// <summary>
            /// Computed values start at slot 4, after the slots the card-side parameters do not
            /// reach. CardIndex begins a list of indexes whose length is the stored count.
            /// </summary>
            CardsCount = 4,
            CardIndex,
            MaxParam = CardIndex
        }

        public DropCardsFromHand()
        {
        }

        protected override void OnUse()
        {
            ServerUnit unit = _level.FindUnit(_target);

            if (unit == null || unit.IsDead())
            {
                return;
            }

            int count = _parameters[(int)DropCardsParam.CardsCount];
            int handSize = unit.GetHand().Count;
            var indexes = new List<int>();

            // Indexes are checked again at use time. Out-of-range and repeated indexes are
            // skipped, so a hand of 3 with stored indexes [2, 5, 2] drops only index 2.
            for (int i = 0; i < count; i++)
            {
                int index = _parameters[(int)DropCardsParam.CardIndex + i];

                if (index >= 0 && index < handSize && !indexes.Contains(index))
                {
                    indexes.Add(index);
                }
            }

            // With no valid index left, nothing is dropped and no HandChanged buffs run, but the
            // effect below still plays.
            if (indexes.Count > 0)
            {
                unit.DropCardsFromHand(indexes.ToArray());
                unit.CheckAndApplyBuffs(Buff.EventType.HandChanged);
            }

            PlayEffectOn(unit);
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            int count = GetCardsToDropCount();

            _parameters[(int)DropCardsParam.CardsCount] = count;

            // A count of 0 covers a dead or missing target and an empty hand; no index slots are
            // written then.
            if (count == 0)
            {
                return;
            }

            ServerUnit unit = _level.FindUnit(_target);
            var handIndexes = new List<int>();

            for (int i = 0; i < unit.GetHand().Count; i++)
            {
                handIndexes.Add(i);
            }

            // Sampling is done without replacement because each pick is removed. With a hand of 5
            // and a count of 2, the two stored indexes always differ. The clamp keeps the count at
            // or below the hand size, so the list is never empty when picked from.
            for (int i = 0; i < count; i++)
            {
                int k = GameUtils.Random(handIndexes.Count);

                _parameters[(int)DropCardsParam.CardIndex + i] = handIndexes[k];
                handIndexes.RemoveAt(k);
            }
        }

        private int GetCardsToDropCount()
        {
            ServerUnit unit = _level != null ? _level.FindUnit(_target) : null;

            if (unit == null || unit.IsDead())
            {
                return 0;
            }

            // For example, CardsCount 2 with _power 3 asks for 6; a hand of 4 clamps that to 4,
            // and a negative product clamps to 0.
            int count = GetParameter((int)CardActionParam.CardsCount) * _power;

            return GameUtils.Clamp(count, 0, unit.GetHand().Count);
        }

        protected override int GetMaxParameter()
        {
            // A count of 3 returns 5 + 3 = 8, leaving room for index slots 5, 6 and 7.
            return (int)DropCardsParam.MaxParam + GetCardsToDropCount();
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.CardsCount;
        }
    }
}
