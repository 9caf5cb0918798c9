// Stand-in for NGUI 3 (Tasharen): UIWidgetContainer, the empty base of grid-like containers.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
