/// <summary>
/// An enumeration type that declares no values.
/// </summary>
public enum LobbyCharacter
{
}
