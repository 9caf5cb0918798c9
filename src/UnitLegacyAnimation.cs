/*
 * Implements the animation interface with the legacy Animation component on the mesh, starting and
 * querying clips by the names set in the fields. Awake runs the base setup, finds the component
 * and builds effect pools through Prepare. Jump and Spawn do nothing, Turn plays the same clip for
 * every direction, and a missing component or empty clip name turns every play into a no-op and
 * every query into false.
 */
using UnityEngine;

public class UnitLegacyAnimation
    : UnitAnimation
{
    public string walkAnimation = null;
    public string turnAnimation = null;
    public string idleAnimation = null;
    public string attackAnimation = null;
    public string takeDamageAnimation = null;
    public string deathAnimation = null;

    private Animation _animationController = null;

    protected override void Awake()
    {
        base.Awake();
        if (mesh != null)
        {
            _animationController = mesh.GetComponent<Animation>();
        }

        Prepare();
    }

    /// <summary>
    /// The secondary weapon is ignored.
    /// </summary>
    public override void SetWeapon(Weapon weapon, Weapon secondaryWeapon = null)
    {
        _weapon = weapon;
    }
    public override void SetDamageWeapon(Weapon weapon)
    {
        _damageWeapon = weapon;
    }
    public override void SetDamageSide(Unit damager)
    {
        if (damager != null)
        {
            _damagerPosition = damager.GetTransform().position;
        }
    }

    public override Animator GetAnimator()
    {
        return null;
    }
    public override AnimatorEvents GetEvents()
    {
        return null;
    }

    public override void Walk(bool val)
    {
        if (!HasAnimationController())
        {
            return;
        }
        if (val)
        {
            _animationController.Play(walkAnimation);
        }
        else
        {
            _animationController.Stop(walkAnimation);
        }
    }

    public override bool IsWalk()
    {
        return IsPlaying(walkAnimation);
    }

    public override void Jump()
    {

    }
    public override bool IsJump()
    {
        return false;
    }

    public override void Turn(UnitAnimation.TurnType turn)
    {
        Play(turnAnimation);
    }

    public override void EndTurn()
    {
    }

    public override void Attack()
    {
        Play(attackAnimation);
    }

    public override bool IsAttack()
    {
        return IsPlaying(attackAnimation);
    }

    public override void TakeDamage()
    {
        Play(takeDamageAnimation);
    }

    public override bool IsTakeDamage()
    {
        return IsPlaying(takeDamageAnimation);
    }

    /// <summary>
    /// With a controller, base.Death does nothing further; without one, Play returns early and the
    /// base spawns the death effect and sends the card event.
    /// </summary>
    public override void Death()
    {
        Play(deathAnimation);
        base.Death();
    }

    public override bool IsDeath()
    {
        return IsPlaying(deathAnimation);
    }

    /// <summary>
    /// True whenever the death clip is not playing, including before death and when there is no
    /// controller.
    /// </summary>
    public override bool IsAfterDeath()
    {
        return !IsPlaying(deathAnimation);
    }

    public override void Spawn()
    {

    }
    public override bool IsSpawn()
    {
        return false;
    }

    protected override bool HasAnimationController()
    {
        return _animationController != null;
    }

    // PRIVATE
    private bool IsPlaying(string animName)
    {
        if (!HasAnimationController() || string.IsNullOrEmpty(animName))
        {
            return false;
        }
        return _animationController.IsPlaying(animName);
    }

    private void Play(string animName)
    {
        if (!HasAnimationController() || string.IsNullOrEmpty(animName))
        {
            return;
        }
        _animationController.Play(animName);
    }
}
