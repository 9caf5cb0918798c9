/*
 * Declares what an AI behavior supplies: integer priorities for using, equipping, reloading,
 * running to cells and dropping cards, plus attack and movement decisions.
 */
namespace SelroVan.AI
{
    using SelroVan.GameOperations;

    public interface IBehavior
    {
        Brain.BehaviorType GetAggredBehaviorType();

        int GetUsePriority(int cardId, int targetI, int targetJ);

        int GetEquipPriority(int cardId);

        int GetReloadPriority(int equipedCardId, int ammoCardId);

        int GetRunPriority(int cardId, int cellI, int cellJ);

        int GetDropCardsPriority();

        bool IsAttackRequired();

        UseCardRequest RunSomewhere(Brain brain);
    }
}
