/*
 * Overrides ForDefence so the amount passed in heals the unit, with _user and _card passed along.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class DecreaseDefenceReceiveHealthAction : EffortForDefenceAction
    {
        protected override void ForDefence(ServerUnit unit, int amount)
        {
            unit.Heal(amount, _user, _card);
        }
    }
}
