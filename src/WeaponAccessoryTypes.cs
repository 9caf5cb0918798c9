/// <summary>
/// Kinds of accessory shown on a weapon model. The values are the accessory ids used by the
/// weapons' visual data (WeaponVisualData accessory_1..8); 0 is no accessory.
/// </summary>
public enum WeaponAccessoryTypes
{
    None = 0,
    Scope,
    LaserSight,
    Silencer,
    Bayonet,
    ExtendedMagazine,
    UnderbarrelLauncher,
    PuritySeal,
    Skull
}
