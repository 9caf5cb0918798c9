// Stand-in for the AppsFlyer Unity plug-in (static API): settings and events are dropped.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key)
    {
    }

    public static void setAppID(string appId)
    {
    }

    public static void setCustomerUserID(string id)
    {
    }

    public static void setCurrencyCode(string currencyCode)
    {
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
    }
}
