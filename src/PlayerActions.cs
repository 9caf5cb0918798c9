/// <summary>
/// What a player does with a card; the values are the action codes of UseCardRequest and CardUsedEvent.
/// Reload puts a card into an equipment slot, UseFov reloads the weapon in it.
/// </summary>
public enum PlayerActions
{
    Move = 1,
    Use = 2,
    Reload = 3,
    UseFov = 4
}
