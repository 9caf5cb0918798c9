/*
 * Grants a reward by id. Calculation copies the card's RewardId into slot 4; if a positive id is
 * not in RewardsDB it logs an error and stores 0 instead. Use sends a RewardCollected game event
 * for any positive stored id. It then plays the effect on the unit in the target cell, or with
 * null when there is no target cell.
 */
using SelroVan.GameData;
using SelroVan.GameEvents;

namespace SelroVan.Actions
{
    public class RewardAction : Action
    {
        public enum CardActionParam
        {
            RewardId
        }

        private enum RewardParam
        {
            RewardId = 4,
            MaxParam
        }

        public RewardAction()
        {
        }

        protected override void OnUse()
        {
            int rewardId = _parameters[(int)RewardParam.RewardId];

            // Ids of 0 or below, including the 0 written for unknown rewards, send no event and
            // play no effect.
            if (rewardId <= 0)
            {
                return;
            }

            _level.SendGameEvent(new GameRewardEvent(GameEventType.RewardCollected, rewardId, -1));

            PlayEffectOn(_target != null ? _level.FindUnit(_target) : null);
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            int rewardId = GetParameter((int)CardActionParam.RewardId);

            // A non-positive id is stored as it is without a lookup; use ignores it anyway.
            if (rewardId > 0 && !RewardsDB.IsRewardExists(rewardId))
            {
                Log.Error("RewardAction: reward not found: " + rewardId);
                rewardId = 0;
            }

            _parameters[(int)RewardParam.RewardId] = rewardId;
        }

        protected override int GetMaxParameter()
        {
            return (int)RewardParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return -1;
        }
    }
}
