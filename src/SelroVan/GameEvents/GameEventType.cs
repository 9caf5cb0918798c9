/*
 * Kinds of game events: mission results and rewards, unit actions, quest object and trigger zone
 * commands, global quest parameters, and messages shown to the player. Members take consecutive
 * values from 0 in declaration order.
 */
namespace SelroVan.GameEvents {
    public enum GameEventType {
        /// <summary>
        /// Empty is 0; inserting a member anywhere renumbers every member after it.
        /// </summary>
        Empty,

        MissionWon,
        MissionLose,
        MissionEnded,
        ChallengeComplete,
        RewardCollected,
        ChangeAccountRating,

        SpawnUnits,
        SpawnedUnit,
        UnitPreparedForTurn,
        UnitUseCard,
        UnitTakeDamage,
        UnitDied,
        UnitActionPointsAdded,
        PlayActionEffectOnUnit,

        ActivateQuestObject,
        DeactivateQuestObject,
        EnterTriggerZone,
        DamageUnitsInTriggerZone,
        DamageUnitsWithQuestObjectId,
        KillUnitsInTriggerZone,
        KillUnitsInTriggerZoneInstantly,
        KillUnitsInTriggerZoneNoRevive,
        KillUnitsWithQuestObjectId,
        KillUnitsWithQuestObjectIdInstantly,
        KillUnitsWithQuestObjectIdNoRevive,
        InsertCardInDeckInTriggerZone,
        InsertCardInDeckWithObjectId,

        ChangeQuestGlobalParam,
        QuestGlobalParamChanged,

        GameMessage,
        GamePopupMessage,
        GameRewardMessage,
        GameCurrentWaveMessage
    }
}
