/*
 * Request carrying a required list of RatingCounterIncrement entries, all sent in one call.
 */
using System.Collections.Generic;
using SelroVan.Rating;

namespace SelroVan.Operations
{
    public class IncrementRatingCounterRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public List<RatingCounterIncrement> increments;

        public IncrementRatingCounterRequest() : base(OperationCodes.IncrementRatingCounter)
        {
        }
    }
}
