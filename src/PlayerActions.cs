/// <summary>
/// Kinds of player action, numbered from one; no member has the value zero.
/// </summary>
public enum PlayerActions
{
    Move = 1,
    Use = 2,
    Reload = 3,
    UseFov = 4
}
