/*
 * Destroys the equipment of the targeted unit and plays the effect on it, doing nothing if the
 * unit is missing or dead; it computes no parameters of its own.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class DestroyEquipmentAction : Action
    {
        public DestroyEquipmentAction()
        {
        }

        protected override void OnUse()
        {
            ServerUnit unit = _level.FindUnit(_target);
            if (unit == null || unit.IsDead())
            {
                return;
            }

            unit.DestroyEquipment();

            PlayEffectOn(unit);
        }

        protected override void OnSetData()
        {
            
        }

        protected override void OnCalculate()
        {
            
        }

        protected override int GetMaxParameter()
        {
            // Reserves four parameter slots, none of which this class reads or writes.
            return 4;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return -1;
        }
    }
}
