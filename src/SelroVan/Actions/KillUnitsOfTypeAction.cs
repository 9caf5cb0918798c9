/*
 * Kills every living unit of one unit type, either on the user's team or on any other team.
 * OnCalculate copies the team and unit-type card parameters into slots 4 and 5 of _parameters, and
 * OnUse reads them back while walking all units of the level.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class KillUnitsOfTypeAction : Action
    {
        public enum CardActionParam
        {
            Team,
            UnitType
        }

        /// <summary>
        /// Stored slots start at 4, so MaxParam is 6 and sizes the array to hold both values.
        /// </summary>
        private enum KillUnitsOfTypeParam
        {
            Team = 4,
            UnitType,
            MaxParam
        }

        public KillUnitsOfTypeAction()
        {
        }

        protected override void OnUse()
        {
            // A stored team of 0 selects the user's own team; any other value selects every unit
            // not on the user's team.
            bool self = _parameters[(int)KillUnitsOfTypeParam.Team] == 0;
            ServerUnit.UnitType unitType = (ServerUnit.UnitType) _parameters[(int) KillUnitsOfTypeParam.UnitType];

            foreach (var unit in _level.units)
            {
                if (unit == null || unit.IsDead() || unit.GetUnitType() != unitType)
                {
                    continue;
                }
                if (self && unit.team == _user.team || !self && unit.team != _user.team)
                {
                    // The effect plays before Kill, while the unit is still alive; Kill is called
                    // with null.
                    PlayEffectOn(unit);
                    unit.Kill(null);
                }
            }
        }

        protected override void OnCalculate()
        {
            int team = GetParameter(CardActionParam.Team);
            _parameters[(int)KillUnitsOfTypeParam.Team] = team;

            int unitType = GetParameter(CardActionParam.UnitType);
            _parameters[(int)KillUnitsOfTypeParam.UnitType] = unitType;
        }

        protected override void OnSetData()
        {
            
        }

        protected override int GetMaxParameter()
        {
            return (int)KillUnitsOfTypeParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return -1;
        }
    }
}
