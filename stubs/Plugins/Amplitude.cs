// Stand-in for the Amplitude Unity SDK (old API): settings, properties and events are dropped.
using System.Collections.Generic;

public class Amplitude
{
    private static readonly Amplitude instance = new Amplitude();

    /// <summary>
    /// Has no effect here; in the SDK it turns on the plug-in's debug logging.
    /// </summary>
    public bool logging;

    private Amplitude()
    {
    }

    public static Amplitude Instance
    {
        get { return instance; }
    }

    public void init(string apiKey)
    {
    }

    public void trackSessionEvents(bool enabled)
    {
    }

    public void setUserId(string userId)
    {
    }

    public void setUserProperty(string property, int value)
    {
    }

    public void setUserProperty(string property, long value)
    {
    }

    public void setUserProperty(string property, string value)
    {
    }

    public void setOnceUserProperty(string property, object value)
    {
    }

    public void logEvent(string eventType)
    {
    }

    public void logEvent(string eventType, IDictionary<string, object> eventProperties)
    {
    }

    public void logRevenue(string productId, int quantity, double price)
    {
    }
}
