using UnityEngine;

/// <summary>
/// The in-mission message popup; its content and buttons are set up in the scene.
/// </summary>
public class PopupMessageUI : MonoBehaviour
{
}
