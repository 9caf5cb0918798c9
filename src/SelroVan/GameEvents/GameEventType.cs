namespace SelroVan.GameEvents {
    public enum GameEventType {
        Empty,

        // Mission
        MissionWon,
        MissionLose,
        MissionEnded,
        ChallengeComplete,
        RewardCollected,
        ChangeAccountRating,

        // Units
        SpawnUnits,
        SpawnedUnit,
        UnitPreparedForTurn,
        UnitUseCard,
        UnitTakeDamage,
        UnitDied,
        UnitActionPointsAdded,
        PlayActionEffectOnUnit,

        // Quest objects and trigger zones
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

        // Quest parameters
        ChangeQuestGlobalParam,
        QuestGlobalParamChanged,

        // Messages
        GameMessage,
        GamePopupMessage,
        GameRewardMessage,
        GameCurrentWaveMessage
    }
}
