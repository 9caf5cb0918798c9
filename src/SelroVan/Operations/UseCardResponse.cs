/*
 * Reply to UseCard with an optional UseCardProcessor and a required actions count. The
 * parameterless constructor leaves the processor null and actions 0.
 */
using SelroVan.Utils;

namespace SelroVan.Operations
{
    public class UseCardResponse : AbstractResponse
    {
        [DataAttribute(code = 0, isOptional = true)]
        public UseCardProcessor useCardProcessor;
        [DataAttribute(code = 1)]
        public int actions;
				
        /// <summary>
        /// The action argument is stored in the actions field.
        /// </summary>
        public UseCardResponse(UseCardProcessor useCardProcessor, int action) : base(OperationCodes.UseCard)
        {
            this.useCardProcessor = useCardProcessor;
			this.actions = action;
        }

        public UseCardResponse() : base(OperationCodes.UseCard)
        {
        }
    }
}
