namespace SelroVan.Operations
{
    public class UpdateLegendaryPlaceRequest : AbstractOperation
    {
        public UpdateLegendaryPlaceRequest() : base(OperationCodes.UpdateLegendaryPlace)
        {
        }

        protected override void ExecuteImpl()
        {
            // Offline there is no ladder of other players: the place stays the one the account holds
            this.response = new UpdateLegendaryPlaceResponse()
            {
                legendaryPlace = account.legendaryLadderPlace
            };
        }
    }
}
