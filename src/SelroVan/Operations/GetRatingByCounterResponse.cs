/*
 * Reply holding one Rating result. The type is written as Rating.Rating because the namespace
 * SelroVan.Rating has the same name as the class.
 */
using SelroVan.Rating;

namespace SelroVan.Operations
{
    public class GetRatingByCounterResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public Rating.Rating rating;

        public GetRatingByCounterResponse() : base(OperationCodes.GetRatingByCounter)
        {

        }
        public GetRatingByCounterResponse(Rating.Rating rating) : base(OperationCodes.GetRatingByCounter)
        {
			this.rating = rating;
        }
    }
}
