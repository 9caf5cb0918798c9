using SelroVan.GameOperations;

namespace SelroVan.AI.New
{
    // A possible action of an AI unit (the request it would send) and how much the behaviour wants it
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
