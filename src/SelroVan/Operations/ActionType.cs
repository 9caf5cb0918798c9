namespace SelroVan.Operations
{
    /// <summary>
    /// Values of CardUsedEvent.action, the same codes UseCardRequest sends
    /// </summary>
    public static class ActionType
    {
        public const int Move = 1;
        public const int Use = 2;
        public const int Equip = 3;
        public const int ReloadWeapon = 4;
    }
}
