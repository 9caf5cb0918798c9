namespace SelroVan.Actions
{
    public static class CardAction
    {
        public enum DefenceInteraction
        {
            Normal,     // defence halves the damage and loses one point
            No,         // defence is ignored
            DestroyAll  // defence halves the damage and loses all its points
        }
    }
}
