/// <summary>
/// A single instance kept across scenes that exposes ResetAllCooldownListeners.
/// </summary>
public class CooldownManager : SingletonCrossScene<CooldownManager>
{
    public void ResetAllCooldownListeners()
    {
    }
}
