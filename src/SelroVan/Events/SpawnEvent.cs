/*
 * Game event for a spawn, with eight int fields under codes 0–7: unit id, level, deck, spawner, a
 * cell index, a unit index and the cellI/cellJ pair.
 */
using SelroVan.Events;

namespace SelroVan.Events{
	public class SpawnEvent : AbstractGameEvent {

		[DataAttribute(code = 0)]
		public readonly int unitId;
		
		[DataAttribute(code = 1)]
		public readonly int unitLevel; 
		
		[DataAttribute(code = 2)]
		public readonly int deckId; 
		
		[DataAttribute(code = 3)]
		public readonly int spawnerId; 
		
		[DataAttribute(code = 4)]
		public readonly int cellIndex; 
		
		[DataAttribute(code = 5)]
		public readonly int unitIndex; 
		
		[DataAttribute(code = 6)]
		public readonly int cellI;
		
		[DataAttribute(code = 7)]
		public readonly int cellJ;
		
		/// <summary>
		/// Parameter order differs from code order, with deckId before unitLevel; cellI and cellJ
		/// become -1 when the caller omits them.
		/// </summary>
		public SpawnEvent(int unitId, int deckId, int unitLevel, int spawnerId, int cellIndex, int unitIndex, int cellI = -1, int cellJ = -1) : base(EventId.Spawn) {
			this.unitId = unitId;
			this.deckId = deckId;
			this.unitLevel = unitLevel;
			this.spawnerId = spawnerId;
			this.cellIndex = cellIndex;
			this.unitIndex = unitIndex;
			this.cellI = cellI;
			this.cellJ = cellJ;
		}
		
		public SpawnEvent() : base(EventId.Spawn) {}
	}
	
}
