using SelroVan.GameData;

namespace SelroVan.Actions
{
    // The target gives up its defence points and is healed for each of them.
    public class DecreaseDefenceReceiveHealthAction : EffortForDefenceAction
    {
        protected override void ForDefence(ServerUnit unit, int amount)
        {
            unit.Heal(amount, _user, _card);
        }
    }
}
