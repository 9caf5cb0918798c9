/*
 * Pairs a mutable weight with a fixed game operation that the weight scores.
 */
using SelroVan.GameOperations;

namespace SelroVan.AI.New
{
    public class Decision
    {
        public float weight;
        public readonly AbstractGameOperation request;

        public Decision(float weight, AbstractGameOperation request)
        {
            this.weight = weight;
            this.request = request;
        }
    }
}
