/*
 * Reports one card use by a unit: the card and its index, the target cell (targetI, targetJ), an
 * action code, a QTE percent and an equipment slot index, each under a fixed data code from 0 to
 * 8. It inherits triggeredEvents, so events that result from the use can be attached to it.
 */
using SelroVan.Utils;

namespace SelroVan.Events {
	public class CardUsedEvent : AbstractGameEvent {
		[DataAttribute(code = 0)]
		public int unitId;

		[DataAttribute(code = 1)]
		public int cardId;

		[DataAttribute(code = 2)]
		public int targetI;

		[DataAttribute(code = 3)]
		public int targetJ;

		/// <summary>
		/// The only field in this class marked optional.
		/// </summary>
		[DataAttribute(code = 4, isOptional = true)]
		public UseCardProcessor useCardProcessor;

		[DataAttribute(code = 5)]
		public int action;

		[DataAttribute(code = 6)]
		public int cardIndex;

		[DataAttribute(code = 7)]
		public int qtePercent;

		[DataAttribute(code = 8)]
		public int equipSlotIndex;

		public CardUsedEvent(int unitId, int cardId, int targetI, int targetJ, UseCardProcessor useCardProcessor, int action, int cardIndex, int qtePercent, int equipSlotIndex) : base(EventId.CardUsed) {
			this.unitId = unitId;
			this.cardId = cardId;
			this.targetI = targetI;
			this.targetJ = targetJ;
			this.useCardProcessor = useCardProcessor;
			this.action = action;
			this.cardIndex = cardIndex;
			this.qtePercent = qtePercent;
			this.equipSlotIndex = equipSlotIndex;
		}

		public CardUsedEvent() : base(EventId.CardUsed) {}
	}
}
