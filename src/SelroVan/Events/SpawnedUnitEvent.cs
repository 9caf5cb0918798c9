/*
 * Game event for a spawned unit, with eight int fields under codes 0–7. Unlike SpawnEvent, it
 * stores team and direction and takes its cell from a CellData.
 */
using SelroVan.Events;
using SelroVan.GameData;

namespace SelroVan.Events{
	public class SpawnedUnitEvent : AbstractGameEvent {

		[DataAttribute(code = 0)]
		public readonly int unitId;
		
		[DataAttribute(code = 1)]
		public readonly int unitLevel; 
		
		[DataAttribute(code = 2)]
		public readonly int deckId;
		
		[DataAttribute(code = 3)]
		public readonly int unitDataId;
		
		[DataAttribute(code = 4)]
		public readonly int cellI;
		
		[DataAttribute(code = 5)]
		public readonly int cellJ;
		
		[DataAttribute(code = 6)]
		public readonly int team;
		
		[DataAttribute(code = 7)]
		public readonly int direction;
		
		/// <summary>
		/// Copies cell.i and cell.j into separate ints, so a null cell throws here. deckId comes
		/// before unitLevel in the parameters, though its code is 2.
		/// </summary>
		public SpawnedUnitEvent(int unitId, int deckId, int unitLevel, int unitDataId, CellData cell, int team, int direction) : base(EventId.SpawnedUnit) {
			this.unitId = unitId;
			this.deckId = deckId;
			this.unitLevel = unitLevel;
			this.unitDataId = unitDataId;
			this.cellI = cell.i;
			this.cellJ = cell.j;
			this.team = team;
			this.direction = direction;
		}
		
		public SpawnedUnitEvent() : base(EventId.SpawnedUnit) {}
		
	}
	
}
