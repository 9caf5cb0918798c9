// Stand-in for NGUI 3 (Tasharen): UIAtlas, the sprite sheet a UISprite draws from (a reference only).
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}
