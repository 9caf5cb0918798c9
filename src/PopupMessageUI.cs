/*
 * A component with no members of its own beyond MonoBehaviour.
 */
using UnityEngine;

public class PopupMessageUI : MonoBehaviour
{
}
