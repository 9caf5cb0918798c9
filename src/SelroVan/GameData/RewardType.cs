namespace SelroVan.GameData
{
    public enum RewardType
    {
        RandomCard = 0,
        RandomCardByRarity = RandomCard,
        SpecificCard = 1,
        // cash, in the order of the cash array (see RewardItemData.GetCashIndex)
        Credits = 2,
        Parts = 3,
        ReviveRunes = 4,
        CraftRunes = 5,
        Boosters = 6,
        CraftGroup = 7,
        ChallengeCompleted = 8,
        Mate = 9
    }
}
