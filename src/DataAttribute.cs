/*
 * Marks fields with a byte code, an optional flag and a name.
 */
using System;

[AttributeUsage (AttributeTargets.Field)]
public class DataAttribute : Attribute
{
	public byte code {
		get;
		set;
	}

	public bool isOptional {
		get;
		set;
	}

	public string name {
		get;
		set;
	}
}
