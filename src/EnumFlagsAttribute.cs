/*
 * An empty Unity PropertyAttribute; it only marks the fields that carry it.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute {}
