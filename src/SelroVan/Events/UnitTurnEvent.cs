using SelroVan.Events;

namespace SelroVan.Events{
	public class UnitTurnEvent : AbstractGameEvent {
		/// <summary>
		/// None of these fields is marked optional, the cardsDrawed array included.
		/// </summary>
		[DataAttribute(code = 0)]
		public int unitId; 
		
		[DataAttribute(code = 1)]
		public int[] cardsDrawed; 
		
		[DataAttribute(code = 2)]
		public int effortChange; 
		
		[DataAttribute(code = 3)]
		public bool isAFK; //признак того что время хода заняло отсутствие реакции со стороны игрока
		
		[DataAttribute(code = 4)]
		public int unitTurnIndex;
		
		[DataAttribute(code = 5)]
		public int currentTurn;
		
		public UnitTurnEvent() : base(EventId.UnitTurn) {}
	}
}
