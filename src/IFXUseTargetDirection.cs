using UnityEngine;

/// <summary>
/// An effect shaped by where its target is, e.g. a ray stretched to the target.
/// </summary>
public interface IFXUseTargetDirection
{
    void SetTargetDirection(Vector3 targetDirection);
}
