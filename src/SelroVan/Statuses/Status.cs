/*
 * Holds a card-driven effect attached to a unit for a number of turns. SetData and SetUnit must
 * both run before CheckAndApply. When the event type matches, CheckAndApply plays the stored card
 * from the unit's own cell through a UseCardProcessor, with this status's power replacing one of
 * the action's parameters. DecreaseDuration and IsEnd count the lifetime down, and the comparison
 * methods decide whether two statuses are the same effect and which is stronger.
 */
using System;
using SelroVan.GameData;
using SelroVan.Actions;
using SelroVan.Utils;

namespace SelroVan.Statuses
{
	public class Status
	{
		public enum Type
		{
			UnitStartTurn,
			UnitUseCard
		}

		public int id;
		public Type type;

		public int power;
		public int duration;

		public int userId
		{
			get; set;
		}

		public int userTeam
		{
			get; set;
		}

		public CardData card;
		protected ServerUnit _unit;

		public Status ()
		{
		}

		public void SetData(Type type, CardData card, int power, int duration)
		{
			this.type = type;
			this.power = power;
			this.duration = duration;
			this.card = card;
		}

		public void SetUnit(ServerUnit unit)
		{
			_unit = unit;
		}

		/// <summary>
		/// Returns null for any other event type, and throws if SetUnit or SetData left the unit or
		/// card unset.
		/// </summary>
		public UseCardProcessor CheckAndApply(Type type)
		{
			if (this.type != type) {
				return null;
			}

			if (_unit == null || card == null) {
				throw new Exception ("Unit or card missing");
			}

			var useCardProcessor = new UseCardProcessor ();
			useCardProcessor.Setup(_unit, card, -1, _unit.GetCell(), _unit.GetLevelData(), -1, false);

			var modifierParameters = GetModifierActionParameters();
			if (modifierParameters != null) {
				useCardProcessor.AddCustomModifierParameters(modifierParameters);
			}

			useCardProcessor.Use();

			return useCardProcessor;
		}

		public void DecreaseDuration()
		{
			duration--;
		}

		/// <summary>
		/// A status set with duration 2 ends after two DecreaseDuration calls, and one set with 0
		/// or less counts as ended at once.
		/// </summary>
		public bool IsEnd()
		{
			return duration <= 0;
		}

		public CardData GetCard()
		{
			return card;
		}

		public bool IsSameStatusEffect(Status status)
		{
			if (status == null) {
				return false;
			}

			// Power signs must not differ: 3 and -2 give a negative product and fail, while a zero
			// power matches either sign.
			return status.GetCard ().weapon != null && card.weapon != null
				&& status.GetCard ().weapon.damageType == card.weapon.damageType
				&& status.GetCard ().actionType == card.actionType 
				&& !((status.power * power) < 0);
		}

		public bool IsMorePowerfulThan(Status status)
		{
			if (status == null) {
				return true;
			}

			return IsSameStatusEffect (status) && duration == status.duration && Math.Abs (power) > Math.Abs (status.power);
		}

		int[] GetModifierActionParameters()
		{
			var action = ActionFactory.Create (card.actionType, null);
			var paramIndex = action.GetParameterIndexForStatusPower ();

			if (paramIndex == -1) {
				return null;
			}

			// The action's parameter index is shifted by one to choose the ParamName value, so
			// index 0 becomes ParamName 1, and that parameter is replaced by this status's power.
			return ModifyParamAction.CreateParameters (
				(ModifyParamAction.ParamName)(paramIndex + 1), ModifyParamAction.ModifierType.Replace, 
				power);
		}
	}
}
