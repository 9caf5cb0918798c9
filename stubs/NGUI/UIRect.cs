// Stand-in for NGUI 3 (Tasharen): UIRect, the common base of widgets and panels (alpha).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}
