/*
 * Tags a lobby UI object with a LobbyCharacter value set in the inspector.
 */
using UnityEngine;

public class LobbyCharacterUI : MonoBehaviour
{
	public LobbyCharacter type;
}
