/// <summary>
/// Declares an enum with no named values.
/// </summary>
public enum WeaponAccessoryTypes
{
}
