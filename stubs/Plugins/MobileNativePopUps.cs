// Stand-in for the "Mobile Native Pop Ups" plug-in: no dialog is drawn; the one last opened is kept in
// MobileNativePopup.LastOpened, which the player prints, and it dispatches "complete" only when answered.
using System;
using System.Collections.Generic;

public enum MNDialogResult
{
    YES = 0,
    NO,
    RATED,
    REMIND,
    DECLINED,
    CLOSED
}

public class CEvent
{
    public string name;
    public object data;

    public CEvent(string name, object data)
    {
        this.name = name;
        this.data = data;
    }

    public override string ToString()
    {
        return "CEvent {name: " + name + ", data: " + data + "}";
    }
}

public abstract class MobileNativePopup
{
    private readonly Dictionary<string, List<Action<CEvent>>> listeners = new Dictionary<string, List<Action<CEvent>>>();

    protected MobileNativePopup(string title, string message)
    {
        Title = title;
        Message = message;
    }

    /// <summary>
    /// Exists only in this stub; the plug-in shows a native dialog instead.
    /// </summary>
    public static MobileNativePopup LastOpened { get; protected set; }

    public string Title { get; private set; }

    public string Message { get; private set; }

    public string[] Buttons { get; protected set; }

    public MNDialogResult[] Results { get; protected set; }

    public void addEventListener(string eventName, Action<CEvent> handler)
    {
        List<Action<CEvent>> list;
        if (!listeners.TryGetValue(eventName, out list))
        {
            list = new List<Action<CEvent>>();
            listeners.Add(eventName, list);
        }
        list.Add(handler);
    }

    /// <summary>
    /// Exists only in this stub and stands in for the user's tap, which the plug-in reports from
    /// the native dialog. It clears LastOpened and hands the result to each "complete" listener.
    /// </summary>
    public void Answer(MNDialogResult result)
    {
        if (LastOpened == this)
        {
            LastOpened = null;
        }
        List<Action<CEvent>> list;
        if (!listeners.TryGetValue("complete", out list))
        {
            return;
        }
        CEvent e = new CEvent("complete", result);
        foreach (Action<CEvent> handler in list.ToArray())
        {
            handler(e);
        }
    }
}

public class MobileNativeDialog : MobileNativePopup
{
    public MobileNativeDialog(string title, string message, string yes, string no) : base(title, message)
    {
        Buttons = new string[] { yes, no };
        Results = new[] { MNDialogResult.YES, MNDialogResult.NO };
        LastOpened = this;
    }
}

public class MobileNativeRateUs : MobileNativePopup
{
    public MobileNativeRateUs(string title, string message, string rate, string remind, string declined) : base(title, message)
    {
        Buttons = new string[] { rate, remind, declined };
        Results = new[] { MNDialogResult.RATED, MNDialogResult.REMIND, MNDialogResult.DECLINED };
    }

    public string AppleId { get; private set; }

    public string AndroidAppUrl { get; private set; }

    public void SetAppleId(string id)
    {
        AppleId = id;
    }

    public void SetAndroidAppUrl(string url)
    {
        AndroidAppUrl = url;
    }

    public void Start()
    {
        LastOpened = this;
    }
}
