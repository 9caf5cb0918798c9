/*
 * An empty PropertyAttribute that carries no data and only tags the fields it is placed on.
 */
using UnityEngine;

public class ReadonlyAttribute : PropertyAttribute {}
