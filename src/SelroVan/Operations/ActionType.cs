/*
 * Integer codes for unit actions, running 1 to 4.
 */
namespace SelroVan.Operations
{
    public static class ActionType
    {
        public const int Move = 1;
        public const int Use = 2;
        public const int Equip = 3;
        public const int ReloadWeapon = 4;
    }
}
