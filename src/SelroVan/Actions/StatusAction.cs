/*
 * Puts a status built from another card onto a target unit. Calculation copies the status card id
 * and duration, and scales Power by _power, into slots 4 to 6. Use skips dead or missing targets,
 * unknown cards and durations of 0 or less. Otherwise it stamps the status with the user's id and
 * team, or -1 for both without a user. The status kind comes from the action type:
 * StatusUnitUseCard gives UnitUseCard, and every other type gives UnitStartTurn.
 */
using SelroVan.GameData;
using SelroVan.Statuses;

namespace SelroVan.Actions
{
    public class StatusAction : Action
    {
        public enum CardActionParam
        {
            StatusCardId,
            Power,
            Duration
        }

        private enum StatusParam
        {
            StatusCardId = 4,
            Power,
            Duration,
            MaxParam
        }

        public StatusAction()
        {
        }

        protected override void OnUse()
        {
            ServerUnit unit = _level.FindUnit(_target);

            if (unit == null || unit.IsDead())
            {
                return;
            }

            CardData statusCard = CardsDB.Get(_parameters[(int)StatusParam.StatusCardId]);
            int duration = _parameters[(int)StatusParam.Duration];

            if (statusCard == null || duration <= 0)
            {
                return;
            }

            var status = new Status();
            status.SetData(GetStatusType(), statusCard, _parameters[(int)StatusParam.Power], duration);
            status.userId = _user != null ? _user.id : -1;
            status.userTeam = _user != null ? _user.team : -1;

            unit.AddStatus(status);

            PlayEffectOn(unit);
        }

        private Status.Type GetStatusType()
        {
            return actionType == CardData.ActionType.StatusUnitUseCard
                ? Status.Type.UnitUseCard
                : Status.Type.UnitStartTurn;
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            _parameters[(int)StatusParam.StatusCardId] = GetParameter((int)CardActionParam.StatusCardId);
            _parameters[(int)StatusParam.Power] = GetParameter((int)CardActionParam.Power) * _power;
            // Only Power is scaled, not duration: Power 2 and Duration 3 at _power 2 store 4 and
            // 3.
            _parameters[(int)StatusParam.Duration] = GetParameter((int)CardActionParam.Duration);
        }

        protected override int GetMaxParameter()
        {
            return (int)StatusParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.Power;
        }
    }
}
