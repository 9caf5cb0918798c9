/*
 * Does nothing when used or calculated; it only reserves four parameter slots and returns -1 for
 * the status-power parameter index.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class NoneAction : Action
    {
        public NoneAction()
        {
        }

        protected override void OnUse()
        {

        }

        protected override void OnSetData()
        {
            
        }

        protected override void OnCalculate()
        {
            
        }

        protected override int GetMaxParameter()
        {
            return 4;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return -1;
        }
    }
}
