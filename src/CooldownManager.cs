/// <summary>
/// Calls back the screens waiting for a cooldown to end. The callbacks belong to one run of the
/// game's scenes and are dropped when the game restarts; no screen of this program waits for one.
/// </summary>
public class CooldownManager : SingletonCrossScene<CooldownManager>
{
    public void ResetAllCooldownListeners()
    {
    }
}
