using System;

[AttributeUsage (AttributeTargets.Property)]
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
