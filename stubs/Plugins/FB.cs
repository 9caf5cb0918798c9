// Stand-in for the Facebook SDK for Unity (FB): never initialized; app events are dropped.
using System.Collections.Generic;

public static class FB
{
    public static bool IsInitialized
    {
        get { return false; }
    }

    public static class AppEvents
    {
        public static void LogPurchase(float logPurchase, string currency = "USD", Dictionary<string, object> parameters = null)
        {
        }

        public static void LogEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
        }
    }
}
