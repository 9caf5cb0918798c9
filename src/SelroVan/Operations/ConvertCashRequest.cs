/*
 * Request to convert cash into one CashConversionPack, sent as the enum's integer value under code
 * 0.
 */
namespace SelroVan.Operations
{
    public class ConvertCashRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public CashConversionPack conversionPack;

        public ConvertCashRequest() : base(OperationCodes.ConvertCash)
        {
        }

        /// <summary>
        /// Values are numbered from 0 in declaration order, so inserting or reordering entries
        /// changes the values sent.
        /// </summary>
        public enum CashConversionPack
        {
            BoosterPack1,
            BoosterPack2,
            BoosterPack3,
            BoosterPack4,
            BoosterPack5,
            CraftRunesPack1,
            CraftRunesPack2,
            CraftRunesPack3,
            ReviveRunesPack1,
            ReviveRunesPack2,
            ReviveRunesPack3,
        }
    }
}
