/*
 * Plain data classes marked with SendableClassAttribute, whose fields carry DataAttribute codes
 * numbered from 0 within each class. A Rating holds a list of RatingItem entries plus a map of
 * global counters, and column and increment records refer to counters by id.
 */
using System.Collections.Generic;
using SelroVan.Events;

namespace SelroVan.Rating
{
    [SendableClassAttribute]
    public class RatingCounterIncrement
    {
        [DataAttribute(code = 0)]
        public int counterId = default(int);
        [DataAttribute(code = 1)]
        public long delta = default(long);
    }

    [SendableClassAttribute]
    public class RatingColumn
    {
        [DataAttribute(code = 0)]
        public int counterId = default(int);
        /// <summary>
        /// Columns sort in descending order unless set otherwise.
        /// </summary>
        [DataAttribute(code = 1)]
        public Sorting sorting = Sorting.DESC;
    }

    [SendableClassAttribute]
    public class RatingItem
    {
        [DataAttribute(code = 0)]
        public long place = default(int);
        [DataAttribute(code = 1)]
        public int accountId = default(int);
        [DataAttribute(code = 2)]
        public string name;
        [DataAttribute(code = 3)]
        public int pvpLeague = default(int);
        [DataAttribute(code = 4)]
        public Dictionary<int, long> values;
    }

    [SendableClassAttribute]
    public class Rating
    {
        [DataAttribute(code = 0)]
        public List<RatingItem> top;
        [DataAttribute(code = 1)]
        public Dictionary<int, long> globalCounters;
    }
}
