/*
 * Request reporting a new int value for the achievement named by strId; both fields are required.
 */
namespace SelroVan.Operations
{
    public class ReceiveAchievementRequest : AbstractOperation
    {
        [DataAttribute(code = 0)]
        public string strId;
        [DataAttribute(code = 1)]
        public int newValue;

        public ReceiveAchievementRequest() : base(OperationCodes.ReceiveAchievement)
        {
        }
    }
}
