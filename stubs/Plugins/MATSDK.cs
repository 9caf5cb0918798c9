// Stand-in for the MobileAppTracking Unity plug-in (MATSDK): measurements are dropped.
namespace MATSDK
{
    public static class MATBinding
    {
        public static void Init(string advertiserId, string conversionKey)
        {
        }

        public static void SetAllowDuplicates(bool allowDuplicates)
        {
        }

        public static void SetDebugMode(bool debugMode)
        {
        }

        public static void SetUserId(string userId)
        {
        }

        public static void SetExistingUser(bool isExistingUser)
        {
        }

        public static void SetGoogleUserId(string googleUserId)
        {
        }

        public static void MeasureSession()
        {
        }

        public static void MeasureEvent(MATEvent matEvent)
        {
        }
    }

    public class MATEvent
    {
        public string name;
        public MATItem[] eventItems;
        public float revenue;
        public string currencyCode;
        public string advertiserRefId;

        public MATEvent(string name)
        {
            this.name = name;
        }
    }

    public class MATItem
    {
        public string name;
        public int quantity;
        public float unitPrice;
        public float revenue;
    }
}
