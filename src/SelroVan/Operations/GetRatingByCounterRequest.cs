/*
 * Rating query for a list of columns. topCount and neighbourRadius are optional and start at 100
 * and 10 unless the caller changes them.
 */
using System.Collections.Generic;
using SelroVan.Rating;

namespace SelroVan.Operations
{
    public class GetRatingByCounterRequest : AbstractOperation
    {
		/// <summary>
		/// These defaults are copied into the fields at construction, so changing them affects only
		/// requests built afterwards.
		/// </summary>
		private static readonly int DEFAULT_TOP_COUNT = 100;
        private static readonly int DEFAULT_NEIGHBOUR_RADIUS = 10;

        [DataAttribute(code = 0)]
        public List<RatingColumn> columns;
        [DataAttribute(code = 1, isOptional = true)]
        public int topCount = DEFAULT_TOP_COUNT;
        [DataAttribute(code = 2, isOptional = true)]
        public int neighbourRadius = DEFAULT_NEIGHBOUR_RADIUS;

		public GetRatingByCounterRequest() : base(OperationCodes.GetRatingByCounter)
        {
        }
    }
}
