/*
 * Reply to UpdateLegendaryPlace carrying a single required int, legendaryPlace.
 */
namespace SelroVan.Operations
{
    public class UpdateLegendaryPlaceResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public int legendaryPlace;

        public UpdateLegendaryPlaceResponse() : base(OperationCodes.UpdateLegendaryPlace)
        {
        }
    }
}
