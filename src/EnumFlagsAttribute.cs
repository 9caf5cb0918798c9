using UnityEngine;

/// <summary>
/// Marks a [Flags] enum field to be edited as a mask of its values.
/// </summary>
public class EnumFlagsAttribute : PropertyAttribute {}
