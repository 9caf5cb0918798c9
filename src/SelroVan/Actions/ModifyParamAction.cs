/*
 * Edits one value of a card's mutable data, either accuracy or one of eight action parameters. The
 * edit happens during calculation, so use does nothing. Calculation records the parameter name,
 * modifier type and value in slots 4 to 6. When mutable data exists, it then applies Replace, Add,
 * AddPercent or Multiply, scaled by _power, and records the old and new values in slots 7 and 8.
 * CreateParameters builds the short card-side array in CardActionParam order.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class ModifyParamAction : Action
    {
        public enum ParamName
        {
            Accuracy,
            /// <summary>
            /// ActionParameter0 through ActionParameter7 map to mutable-data parameter indexes 0
            /// through 7 through GetActionParameterIndex.
            /// </summary>
            ActionParameter0,
            ActionParameter1,
            ActionParameter2,
            ActionParameter3,
            ActionParameter4,
            ActionParameter5,
            ActionParameter6,
            ActionParameter7
        }

        public enum ModifierType
        {
            Replace,
            Add,
            AddPercent,
            Multiply
        }

        public enum CardActionParam
        {
            ParamName,
            ModifierType,
            Value
        }

        private enum ModifyParamParam
        {
            ParamName = 4,
            ModifierType,
            Value,
            OldValue,
            NewValue,
            MaxParam
        }

        public ModifyParamAction()
        {
        }

        public static int[] CreateParameters(ParamName paramName, ModifierType modifierType, int value)
        {
            // The array has exactly three slots: ParamName, ModifierType and Value.
            var parameters = new int[(int)CardActionParam.Value + 1];

            parameters[(int)CardActionParam.ParamName] = (int)paramName;
            parameters[(int)CardActionParam.ModifierType] = (int)modifierType;
            parameters[(int)CardActionParam.Value] = value;

            return parameters;
        }

        protected override void OnUse()
        {
            // the mutable data is changed once, when the parameters are calculated
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            var paramName = (ParamName)GetParameter((int)CardActionParam.ParamName);
            var modifierType = (ModifierType)GetParameter((int)CardActionParam.ModifierType);
            int value = GetParameter((int)CardActionParam.Value);

            _parameters[(int)ModifyParamParam.ParamName] = (int)paramName;
            _parameters[(int)ModifyParamParam.ModifierType] = (int)modifierType;
            _parameters[(int)ModifyParamParam.Value] = value;

            // Without mutable data, only the three inputs are recorded and the OldValue and
            // NewValue slots are not written.
            if (_cardMutableData == null)
            {
                return;
            }

            int oldValue = paramName == ParamName.Accuracy
                ? _cardMutableData.accuracy
                : _cardMutableData.GetParameter(GetActionParameterIndex(paramName));

            int newValue = Modify(oldValue, modifierType, value);

            if (paramName == ParamName.Accuracy)
            {
                // Accuracy is floored at 0, while action parameters are stored as computed,
                // including negative results.
                _cardMutableData.accuracy = newValue < 0 ? 0 : newValue;
            }
            else
            {
                _cardMutableData.SetParameter(GetActionParameterIndex(paramName), newValue);
            }

            _parameters[(int)ModifyParamParam.OldValue] = oldValue;
            _parameters[(int)ModifyParamParam.NewValue] = newValue;
        }

        private int Modify(int oldValue, ModifierType modifierType, int value)
        {
            switch (modifierType)
            {
                case ModifierType.Replace:
                    // Replace ignores both the old value and _power.
                    return value;

                case ModifierType.Add:
                    // For example, old value 10, value 2 and _power 3 give 10 + 6 = 16.
                    return oldValue + value * _power;

                case ModifierType.AddPercent:
                    // For example, old value 50, value 20 and _power 1 give 50 + 1000 / 100 = 60;
                    // integer division truncates the added part.
                    return oldValue + oldValue * value * _power / 100;

                case ModifierType.Multiply:
                    // The value is multiplied in _power times: old 3, value 2 and _power 3 give
                    // 24. A _power of 0 or less leaves the old value as it is.
                    int result = oldValue;
                    for (int i = 0; i < _power; i++)
                    {
                        result *= value;
                    }
                    return result;
            }

            // Modifier types outside the four cases return the old value unchanged.
            return oldValue;
        }

        private static int GetActionParameterIndex(ParamName paramName)
        {
            // For example, ActionParameter3 gives 4 - 1 = 3. Accuracy would give -1, but the
            // callers branch on Accuracy before calling this.
            return (int)paramName - (int)ParamName.ActionParameter0;
        }

        protected override int GetMaxParameter()
        {
            return (int)ModifyParamParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return -1;
        }
    }
}
