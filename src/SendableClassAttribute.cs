using System;

// Marks a class whose [Data] fields the Serializer may write as a nested object.
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class SendableClassAttribute : Attribute
{
}
