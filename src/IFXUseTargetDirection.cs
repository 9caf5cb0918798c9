/*
 * Lets an effect receive the direction toward its target.
 */
using UnityEngine;

public interface IFXUseTargetDirection
{
    void SetTargetDirection(Vector3 targetDirection);
}
