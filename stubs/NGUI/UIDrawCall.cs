// Stand-in for NGUI 3 (Tasharen): UIDrawCall; only its Clipping enum is used.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping
    {
        /// <summary>
        /// NGUI also defines TextureMask = 1, absent here.
        /// </summary>
        None = 0,
        SoftClip = 3,
        ConstrainButDontClip = 4,
    }
}
