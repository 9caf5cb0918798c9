// Stand-in for NGUI 3 (Tasharen): UIAnchor, which pins an object to a side of the screen.
// With no screen to lay out, its Update (also sent to it by name) changes nothing.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
    private void Update()
    {
    }
}
