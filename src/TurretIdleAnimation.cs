/*
 * Turns an idle turret unit by a random yaw at random intervals. Update runs the countdown only
 * while the unit has no current logic, is alive, is not in its damage reaction and is not already
 * rotating. When the countdown expires, PlayRotate issues the turn and a new wait is drawn from
 * _timeRange.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Unit))]
[RequireComponent(typeof(UnitMecanimAnimation))]
public class TurretIdleAnimation : MonoBehaviour
{
    private Unit _unit;
    private UnitMecanimAnimation _unitAnimation;

    private float _timer;

    [SerializeField]
    private Vector2 _rotateRange;

    [SerializeField]
    private Vector2 _timeRange;

    // Use this for initialization
    void Start()
    {
        _unit = GetComponent<Unit>();
        _unitAnimation = GetComponent<UnitMecanimAnimation>();
    }

    // Update is called once per frame
    void Update()
    {
        if ( _unit.HasCurrentsLogic() || _unit.IsDead() || _unitAnimation.IsTakeDamage() )
        {
            // Any busy state resets the wait to its maximum, so idle turning resumes only after a
            // full quiet interval.
            _timer = _timeRange.y;
            return;
        }
        if ( !_unit.IsRotate() )
        {
            _timer -= Time.deltaTime;
            if ( _timer < 0f )
            {
                PlayRotate();
                _timer = UnityEngine.Random.Range(_timeRange.x, _timeRange.y);
            }
        }
    }

    private void PlayRotate()
    {
        float angle = UnityEngine.Random.Range(_rotateRange.x, _rotateRange.y);
        Quaternion rotation = Quaternion.identity;
        // The offset is added to the yaw of the current facing, so a yaw of 90 with an angle of
        // -30 targets a yaw of 60.
        Utils.SetDirection(ref rotation, _unit.GetDirection());
        Vector3 euler = rotation.eulerAngles;
        euler.y += angle;
        rotation = Quaternion.Euler(euler);
        _unit.Rotate(rotation, true, false);
    }
}
