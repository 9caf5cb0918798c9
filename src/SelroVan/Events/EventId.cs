/*
 * Identifiers for each event kind; None is the value AbstractEvent's parameterless constructor
 * assigns.
 */
namespace SelroVan.Events {
	public enum EventId {
		None,
		GameReady,
		MissionCompleted,
		MessageFromServer,
		AchievementEvent,
		UnitTurn,
		UnitPassedTurn,
		TurnTimeEnded,
		CardUsed,
		CardsDropped,
		OverwatchUsed,
		UnitChangedDirection,
		UnitDied,
		KillUnits,
		Spawn,
		SpawnedUnit,
		RemoveStatus,
		PlayerReservedQteTime
	}
}
