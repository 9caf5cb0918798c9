using System;
using System.Collections.Generic;

/// <summary>
/// Calls back the screens waiting for a cooldown to end. The callbacks belong to one run of the
/// game's scenes and are dropped when the game restarts.
/// </summary>
public class CooldownManager : SingletonCrossScene<CooldownManager>
{
    private class Listener
    {
        public string key;
        public long endTime;
        public Action<string> onCooldownEnd;
    }

    private readonly List<Listener> _listeners = new List<Listener>();

    /// <summary>
    /// Calls onCooldownEnd with the key once the time (GameUtils.CurrentTime, ms) reaches endTime.
    /// </summary>
    public void AddCooldownListener(string key, long endTime, Action<string> onCooldownEnd)
    {
        _listeners.Add(new Listener { key = key, endTime = endTime, onCooldownEnd = onCooldownEnd });
    }

    public void ResetAllCooldownListeners()
    {
        _listeners.Clear();
    }

    private void Update()
    {
        if (_listeners.Count == 0)
        {
            return;
        }

        long now = GameUtils.CurrentTime();
        List<Listener> ended = _listeners.FindAll(listener => listener.endTime <= now);
        foreach (Listener listener in ended)
        {
            _listeners.Remove(listener);
            if (listener.onCooldownEnd != null)
            {
                listener.onCooldownEnd(listener.key);
            }
        }
    }
}
