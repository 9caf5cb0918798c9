/*
 * Base class for one card action. Callers set the user, card, kind and target with SetData, or
 * rebuild them from the parameter array with SetDataFromParameters. They may attach mutable card
 * data, a parameter row and a power, then call Use. Use fills the parameter array once and wraps
 * the subclass's OnUse in start and end change calls on the unit at the target cell. Subclasses
 * read card values through GetParameter, GetAccuracy and MissHit; the fields marked Data are the
 * ones carried with codes 0 to 3.
 */
using System.Text;

namespace SelroVan.Actions
{
    [SendableClass]
    public abstract class Action
    {
        /// <summary>
        /// Chooses which parameter row and visual effect of the card the action reads: main,
        /// additional or trigger.
        /// </summary>
        public enum DataType
        {
            Normal,
            Additional,
            Trigger
        }

        [Data(code = 0)]
        public GameData.CardData.ActionType actionType;

        protected GameData.CardData _card;
        protected CardActionMutableData _cardMutableData;
        protected ServerUnit _user;
        protected GameData.CellData _target;

        [Data(code = 1)]
        protected int[] _parameters;

        protected GameData.LevelData _level;

        [Data(code = 2)]
        protected bool _paramsCalculated;

        [Data(code = 3)]
        protected DataType _dataType;

        /// <summary>
        /// Row read by GetParameter. GrabParametersFromCard fills it from the card, or
        /// SetCardActionParameters replaces it.
        /// </summary>
        private int[] _cardActionParameters;

        protected Action() { }

        public GameData.CellData GetTarget()
        {
            return _target;
        }

        public void SetData(ServerUnit user, GameData.CardData card, 
            DataType dataType, GameData.CellData target, int qtePercent = -1)
        {
            _card = card;
            _user = user;
            _target = target;

            _qtePercent = qtePercent;

            _dataType = dataType;

            // Clearing these makes the next Calculate rebuild the array for the new data instead
            // of returning early.
            _parameters = null;
            _paramsCalculated = false;

            GrabParametersFromCard();

            OnSetData();
        }

        public void SetDataFromParameters(GameData.LevelData level)
        {
            if (_parameters == null)
            {
                Log.Error("Params not calculated!");

                return;
            }

            // Slots 0 to 3 hold the user id, card id and target i and j as Calculate wrote them. A
            // card id of -1 gives no card.
            int userId = _parameters[(int)Param.UserId];

            _user = level.FindUnit(userId);

            userId = _parameters[(int)Param.CardId];

            _card = userId != -1 
                ? GameData.CardsDB.Get(userId) 
                : null;

            _target = level.map.GetCellData(
                                _parameters[(int)Param.TargetCellI],
                                _parameters[(int)Param.TargetCellJ]);

            GrabParametersFromCard();
        }

        public void SetCardActionMutableData(CardActionMutableData mutableData)
        {
            // A trigger action ignores the new data unless its type is ModifyParam.
            if (IsTriggerAction() && !IsChangeMutableData())
            {
                return;
            }

            _cardMutableData = mutableData;
        }

        public void SetCardActionParameters(int[] cardActionParameters)
        {
            _cardActionParameters = cardActionParameters;
        }

        public void SetPower(int power)
        {
            if (power < 1)
            {
                throw new System.ArgumentException("Power should be >= 1");
            }

            _power = power;
        }

        public void Use(GameData.LevelData level)
        {
            // _level must be set before StartUse and EndUse, which do nothing without it.
            // Calculate runs first, so the parameter array exists before OnUse.
            _level = level;

            Calculate();

            StartUse();

            OnUse();

            EndUse();
        }

        public bool NeedSend()
        {
            // Only actions that are not ModifyParam are sent.
            return !IsChangeMutableData();
        }

        public virtual bool TargetWillDie()
        {
            return false;
        }

        public virtual bool IsDealAtLeastOneDamage()
        {
            return false;
        }

        public int GetEffectId()
        {
            // Without a card there is no effect (-1); otherwise additional, trigger or main effect
            // is chosen by _dataType.
            if (_card == null) return -1;

            return IsAdditionalAction() ? _card.additionalActionVisualEffect : 
                        (IsTriggerAction() ? _card.triggerActionVisualEffect : _card.actionVisualEffect);
        }

        public CardActionMutableData GetCardMutableData()
        {
            return _cardMutableData;
        }

        public bool IsChangeMutableData()
        {
            return actionType == GameData.CardData.ActionType.ModifyParam;
        }

        public int GetParameterIndexForStatusPower()
        {
            return GetParameterIndexForModifyByStatusPower();
        }

        public bool IsCalculated()
        {
            return _paramsCalculated;
        }

        protected abstract void OnSetData();

        protected abstract void OnCalculate();

        protected abstract void OnUse();

        protected int _qtePercent = -1;

        protected int _power = 1;

        private void GrabParametersFromCard()
        {
            if (_card != null)
            {
                _cardActionParameters = IsAdditionalAction()
                    ? _card.additionalActionParameters : _card.actionParameters;

                // The trigger row overrides the choice above, so trigger actions always read
                // triggerActionParameters.
                if (IsTriggerAction())
                {
                    _cardActionParameters = _card.triggerActionParameters;
                }
            }
        }

        protected void Calculate()
        {
            // Runs once per data set: it returns at once while _paramsCalculated is true.
            // GetMaxParameter must be at least 4 since slots 0 to 3 are written here, with -1 for
            // a missing user, card or target.
            if (_paramsCalculated)
            {
                return;
            }

            _parameters = new int[GetMaxParameter()];

            _parameters[(int)Param.UserId] = _user != null ? _user.id : -1;
            _parameters[(int)Param.CardId] = _card != null ? _card.id : -1;
            _parameters[(int)Param.TargetCellI] = _target != null ? _target.i : -1;
            _parameters[(int)Param.TargetCellJ] = _target != null ? _target.j : -1;

            OnCalculate();

            _paramsCalculated = true;
        }

        private void StartUse()
        {
            // StartUse and EndUse pair up around OnUse for whatever unit stands on the target
            // cell, if any.
            if (_target == null || _level == null)
            {
                return;
            }

            var damageTarget = _level.FindUnit(_target);

            if (damageTarget != null)
            {
                damageTarget.StartChangeFromAction();
            }
        }

        private void EndUse()
        {
            if (_target == null || _level == null)
            {
                return;
            }

            var damageTarget = _level.FindUnit(_target);

            if (damageTarget != null)
            {
                damageTarget.EndChangeFromAction();
            }
        }

        protected bool HasQtePercent()
        {
            return _qtePercent != -1 && !IsAdditionalAction();
        }

        protected bool MissHit(ServerUnit target)
        {
            // Additional and trigger actions, never-miss targets and actions with a QTE percent do
            // not miss. Otherwise the roll misses when it exceeds accuracy: with accuracy 70, 71
            // misses and 70 hits.
            if (IsAdditionalAction() || IsTriggerAction()) return false;

            if (target.IsNeverMissTarget()) return false;

            if (HasQtePercent()) return false;
            
            var rnd = GameUtils.Random(100) + 1;

            var accuracy = GetAccuracy();

            return rnd > accuracy;
        }

        protected int GetAccuracy()
        {
            if (_card == null) return 0;
            
            // Attached mutable data replaces the card's own accuracy; no card gives 0.
            return _cardMutableData != null 
                ? _cardMutableData.accuracy : _card.accuracy;
        }

        protected int GetParameter(int index)
        {
            // A null row gives 0 for any index. ModifyParam actions and actions without mutable
            // data read the card row; others read the same index from the mutable data.
            if (_cardActionParameters == null) return 0;

            if (IsChangeMutableData() || _cardMutableData == null)
            {
                return _cardActionParameters[index];
            }

            return _cardMutableData.parameters[index];
        }

        protected int GetParameter(System.Enum index)
        {
            return GetParameter(System.Convert.ToInt32(index));
        }

        protected bool IsAdditionalAction()
        {
            return _dataType == DataType.Additional;
        }

        protected bool IsTriggerAction()
        {
            return _dataType == DataType.Trigger;
        }

        protected void PlayEffectOn(ServerUnit unit)
        {
            // No event is sent without a unit, a level and an effect id.
            if (unit == null || _level == null || GetEffectId() == -1) return;

            _level.SendGameEvent(new GameEvents.PlayActionEffectOnUnitEvent(unit, this));
        }

        public override string ToString()
        {
            var result = new StringBuilder();

            result.Append("(");
            result.Append("type: ").Append(actionType).Append(";");
            result.Append(" data_type: ").Append(_dataType).Append(";");
            result.Append(" params: ").Append(ArrayUtils
                                            .ToString(_parameters)).Append(";");
            result.Append(" p_calculated: ").Append(_paramsCalculated).Append(";");
            result.Append(")");

            return result.ToString();
        }

        protected enum Param
        {
            UserId = 0,
            CardId = 1,
            TargetCellI = 2,
            TargetCellJ = 3,

            /// <summary>
            /// Count of the shared slots filled by Calculate.
            /// </summary>
            MaxParam = 4
        }

        protected abstract int GetMaxParameter();

        protected abstract int GetParameterIndexForModifyByStatusPower();
    }
}
