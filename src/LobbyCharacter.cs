// Which of the squad a character standing in the lobby's 3D scene is (LobbyCharacterUI), in the
// order of AccountData.PlayerUnits.
public enum LobbyCharacter
{
    Hero,
    Mate1,
    Mate2,
    Mate3,
    Mate4,
    Mate5,
    Mate6
}
