/*
 * Drives a unit's Mecanim Animator through bool parameters used as hand-made triggers. A public
 * call such as Attack, Jump or Spawn sets a bool. Update and LateUpdate clear that bool once
 * IsCurrentState sees the state tagged to match it, as the current or next state. Parameter and
 * tag hashes are computed once in Awake. The "Random" parameter is rerolled about once per second,
 * but setDelayRnd zeroes it and holds it back after each animation request. _internalCheckStates
 * is true only inside Update and LateUpdate, so the Is* queries there ignore the pending bools and
 * report only the real animator state.
 */
using UnityEngine;

public class UnitMecanimAnimation : UnitAnimation
{
	private const float RND_UPDATE_TIME = 1;
	private const float DELAY_UPDATE_TIME = 5f;
	private const float TAKE_DAMAGE_ANIM_WAIT_TIME = 1f;
	
	/// <summary>
	/// Countdown set to DELAY_UPDATE_TIME by setDelayRnd; it is subtracted from _timer when
	/// deciding whether to reroll "Random".
	/// </summary>
	private float delayUpdateRndTimer = 0;
	
	public AnimatorEvents eventsPrefab;

	protected Animator _animationController;

	private int _paramWalk, _paramAttack, _paramTakeDamage, _paramDeath, _paramWeaponType, _paramDamageWeaponType, _paramTurnRight, _paramTurnLeft, _paramTurnBack;
	private int _paramJump, _paramDamageSide, _paramRandom, _paramAim, _paramAimSwitch, _paramRevive, _paramSpawn;
	protected int _paramHealth;
	private int _paramPrevHealth, _paramXray, _paramIdle, _paramIdleType, _paramDamageType;

	private int _stateAttack, _stateTakeDamage, _stateDeath, _stateAfterDeath, _stateWalk, _stateJump, _stateIdle, _stateSpawn, _stateXRay;

	private float _timer, _takeDamageAnimationTimer;
	/// <summary>
	/// When true, the Is* methods skip their GetBoolParam fallback.
	/// </summary>
	private bool _internalCheckStates;

	public bool useParams = true;
	
	public bool isSupportTakeDamageAnim = true;
	
	/// <summary>
	/// Keeps the AimSwitch timing check running after an Attack call, even once the attack state
	/// has been left.
	/// </summary>
	private bool _needCheckAimSwitch;

	protected override void Awake()
	{
		base.Awake();
		
		if(mesh != null)
		{
			// If the mesh has no Animator, the field stays null, and every HasAnimationController
			// call logs an error and returns false.
			_animationController = mesh.GetComponent<Animator>();
		}
		
		_paramWalk = Animator.StringToHash("Walk");
		_paramAttack = Animator.StringToHash("Attack");
		_paramTakeDamage = Animator.StringToHash("TakeDamage");
		_paramDeath = Animator.StringToHash("Death");
		
		_paramWeaponType = Animator.StringToHash("WeaponType");
		_paramDamageWeaponType = Animator.StringToHash("FoeWeaponType");
		
		_paramTurnRight = Animator.StringToHash("TurnRight");
		_paramTurnLeft = Animator.StringToHash("TurnLeft");
		_paramTurnBack = Animator.StringToHash("TurnBack");
		_paramJump = Animator.StringToHash("Jump");

		_paramDamageSide = Animator.StringToHash("DamageSide");
		_paramRandom = Animator.StringToHash("Random");
		_paramAim = Animator.StringToHash("Aim");
		_paramAimSwitch = Animator.StringToHash("AimSwitch");
		_paramRevive = Animator.StringToHash("Revive");
		_paramSpawn = Animator.StringToHash("Spawn");
		_paramHealth = Animator.StringToHash("Health");
		_paramXray = Animator.StringToHash("Xray");
		_paramIdle = Animator.StringToHash("Idle");
		_paramIdleType = Animator.StringToHash("IdleType");
		_paramDamageType = Animator.StringToHash("DamageType");
		_paramPrevHealth = Animator.StringToHash("PrevHealth");

		// These hashes are compared against state tagHash, so they must match the tags set on
		// animator states, not the state names.
		_stateAttack = Animator.StringToHash("Attack");
		_stateTakeDamage = Animator.StringToHash("TakeDamage");
		_stateDeath = Animator.StringToHash("Death");
		_stateAfterDeath = Animator.StringToHash("AfterDeath");
		_stateWalk = Animator.StringToHash("Run");
		_stateJump = Animator.StringToHash("Jump");
		_stateIdle = Animator.StringToHash("Idle");
		_stateSpawn = Animator.StringToHash("Spawn");
		_stateXRay = Animator.StringToHash("XRay");

		if (HasAnimationController())
		{
			if (useParams)
			{
				ResetBoolParams();
				_animationController.SetInteger(_paramWeaponType, 0);
				_animationController.SetInteger(_paramDamageWeaponType, 0);
				_animationController.SetBool(_paramTurnRight, false);
				_animationController.SetBool(_paramTurnLeft, false);
				_animationController.SetBool(_paramTurnBack, false);

				_animationController.SetInteger(Animator.StringToHash("UnitType"), (int)unitType);
			}
		}
		
		// A random start in [0, 1) spreads the first "Random" reroll of each unit across different
		// frames.
		_timer = Random.Range(0f, 1f);
		
		Prepare();
	}

	void Start()
	{
		if (HasAnimationController() && (eventsPrefab != null))
		{
			eventsPrefab = (AnimatorEvents)Instantiate(eventsPrefab);
			eventsPrefab.SetAnimator(_animationController);
			eventsPrefab.SetTarget(transform);
			
			eventsPrefab.transform.parent = transform;
		}
			
		// While Spawn is pending, weapon setup is left to Spawn(), which skips the idle trigger.
		if(!_animationController.GetBool(_paramSpawn))
		{
			SetWeaponMecanim(_weapon, null, true);
		}

		if (HasAnimationController() && randomizeAnimationOnStart)
		{
			// A start time of up to 10 normalized units puts looping states at different points,
			// so units that start together look out of sync. A pending spawn is only nudged
			// slightly past its beginning.
			var timer = Random.Range(0f, 10f);
			if (_animationController.GetBool(_paramSpawn))
			{
				timer = Random.Range(0.01f, 0.2f);
			}
			_animationController.Play(_animationController.GetCurrentAnimatorStateInfo(0).nameHash, 0, timer);
		}
		
	}
	
	void OnEnable()
	{
		if(!_animationController.GetBool(_paramSpawn))
		{
			SetWeaponMecanim(_weapon, null, true);
		}
	}
	
	public override void SetWeapon(Weapon weapon, Weapon secondaryWeapon = null)
	{
		if (!HasAnimationController())
		{
			return;
		}
		
		SetWeaponMecanim(weapon, secondaryWeapon, true);
	}

	public override void SetDamageWeapon(Weapon weapon)
	{
		if (!HasAnimationController())
		{
			return;
		}
		
		_damageWeapon = weapon;
		
		if (null != weapon)
		{
			// With no weapon, the foe weapon type keeps its previous value and only the damage
			// type falls back to Melee.
			_animationController.SetInteger(_paramDamageWeaponType, (int)weapon.animationType);
			_animationController.SetInteger(_paramDamageType, (int)weapon.animationDamageType);
		}
		else
		{
			_animationController.SetInteger(_paramDamageType, (int)Weapon.AnimationDamageType.Melee);
		}
	}

	public override void SetDamageSide(Unit damager)
	{
		if (!HasAnimationController() || null == damager || null == _unit)
		{
			return;
		}
		
		// The side value from Utils is stored in "DamageSide" and read back by GetDamageSide.
		var side = Utils.GetDamageSide(damager, _unit);
		_animationController.SetInteger(_paramDamageSide, side);
		_damagerPosition = damager.GetTransform().position;
	}

	public override void SetHealthPercent(float healthPercent)
	{
		if (!HasAnimationController())
		{
			return;
		}
		
		_animationController.SetFloat(_paramHealth, healthPercent);
	}
	public override void UpdateHealthPercent()
	{
		_animationController.logWarnings = false;
		// Copies the current "Health" into "PrevHealth". Warnings are muted around the call so a
		// controller without these parameters logs nothing.
		_animationController.SetFloat(_paramPrevHealth, _animationController.GetFloat(_paramHealth));
		_animationController.logWarnings = true;
	}


	public void SetUnit(Unit unit)
	{
		_unit = unit;
	}

	public override Animator GetAnimator()
	{
		return _animationController;
	}

	public override AnimatorEvents GetEvents()
	{
		return eventsPrefab;
	}

	public override void Walk(bool val)
	{
		if (!HasAnimationController())
		{
			return;
		}
		
		_animationController.SetBool(_paramWalk, val);

		// Stopping a walk raises the Idle bool, which Update clears once the Idle state is next.
		if (!val)
		{
			_animationController.SetBool(_paramIdle, true);
			setDelayRnd();
		}
	}

	public override bool IsWalk()
	{
		// Outside Update, a Walk request that is still pending also counts as walking.
		return IsCurrentState(_stateWalk) || (_internalCheckStates == false && GetBoolParam(_paramWalk));
	}

	public override void Jump()
	{
		PlayBooledAnim(_paramJump);
	}

	public override bool IsJump()
	{
		// Layer 1 is checked as well; IsCurrentState returns false when the controller has only
		// one layer.
		return IsCurrentState(_stateJump) || IsCurrentState(_stateJump, 1) || (_internalCheckStates == false && GetBoolParam(_paramJump));
	}

	public override void Turn(TurnType turn)
	{
		if (!HasAnimationController() || turn == TurnType.None)
		{
			return;
		}
		
		// Any TurnType other than Right, Back or None falls back to TurnLeft.
		int type = _paramTurnLeft;
		if (turn == TurnType.Right)
		{
			type = _paramTurnRight;
		}
		else if (turn == TurnType.Back)
		{
			type = _paramTurnBack;
		}
		
		_animationController.SetBool(type, true);
		setDelayRnd();
	}
	
	public override void EndTurn()
	{
		_animationController.SetBool(_paramTurnBack, false);
		_animationController.SetBool(_paramTurnLeft, false);
		_animationController.SetBool(_paramTurnRight, false);
	}
	public override void Attack()
	{
		// Restarts the AimSwitch check and raises AimSwitch alongside Attack. The weapon's own
		// UnitAnimation, if it has one, plays its attack too.
		_needCheckAimSwitch = false;
		
		PlayBooledAnim(_paramAttack);
		PlayBooledAnim(_paramAimSwitch);
		
		if (null != _weapon)
		{
			var animation = _weapon.GetComponent<UnitAnimation>();
			if (null != animation) { animation.Attack(); }
		}
	}
	
	public override bool IsAttack()
	{
		return IsCurrentState(_stateAttack) || IsCurrentState(_stateAttack, 1) || (_internalCheckStates == false && GetBoolParam(_paramAttack));
	}

	public override void SetAttackAngle(float angle)
	{
		if (!HasAnimationController())
		{
			return;
		}

		float normalized = Utils.NormalizeAttackAngleForAnimation(angle);

		_animationController.SetFloat(_paramAim, normalized);
	}

	public override void TakeDamage()
	{
		// An ongoing attack, hit reaction or death suppresses a new hit reaction.
		if (IsAttack())
			return;
		if ((IsTakeDamage() || IsDeath()))
		{
			return;
		}

		if(!isSupportTakeDamageAnim)
			return;
			
		PlayBooledAnim(_paramTakeDamage);
		
		// Update clears TakeDamage after this 1 second if the animator never enters the state.
		_takeDamageAnimationTimer = TAKE_DAMAGE_ANIM_WAIT_TIME;
	}
	
	public override bool IsTakeDamage()
	{
		// The XRay-tagged state also counts as taking damage.
		return IsCurrentState(_stateTakeDamage) || IsCurrentState(_stateXRay) || IsCurrentState(_stateTakeDamage, 1) || (_internalCheckStates == false && GetBoolParam(_paramTakeDamage));
	}
	
	public override void Death()
	{
		if (HasAnimationController())
		{
			_animationController.SetBool(_paramDeath, true);
		}

		base.Death();
	}

	public override bool IsDeath()
	{
		return IsCurrentState(_stateDeath);
	}
	
	public override bool IsAfterDeath()
	{
		return IsCurrentState(_stateAfterDeath);
	}
	
	public override void Spawn()
	{
		if (!HasAnimationController())
		{
			return;
		}
		
		// Passes false so the spawn is not interrupted by an idle trigger. Idle is then cleared
		// before Spawn is raised.
		SetWeaponMecanim(_weapon, null, false);

		_animationController.SetBool(_paramIdle, false);

		PlayBooledAnim(_paramSpawn);
	}
	
	public override bool IsSpawn()
	{
		return IsCurrentState(_stateSpawn) || (_internalCheckStates == false && GetBoolParam(_paramSpawn));
	}

	public override void SetXRay(bool val)
	{
		base.SetXRay(val);

		if (HasAnimationController())
		{
			_animationController.SetBool(_paramXray, val);
		}
	}

	public override void Reset()
	{
		ResetBoolParams();
		// Revive stays set until Update sees the Idle state.
		_animationController.SetBool(_paramRevive, true);
		_animationController.SetBool(_paramIdle, true);
	}

	private void ResetBoolParams()
	{
		if (!HasAnimationController())
		{
			return;
		}
		
		_animationController.SetBool(_paramWalk, false);
		_animationController.SetBool(_paramAttack, false);
		_animationController.SetBool(_paramTakeDamage, false);
		_animationController.SetBool(_paramDeath, false);
		_animationController.SetBool(_paramJump, false);
		_animationController.SetBool(_paramRevive, false);
		_animationController.SetBool(_paramSpawn, false);
		_animationController.SetBool(_paramXray, false);
		_animationController.SetBool(_paramIdle, false);
		_animationController.SetBool(_paramAimSwitch, false);
	}

	private void PlayBooledAnim(int id)
	{
		if (!HasAnimationController())
		{
			return;
		}
		
		_animationController.SetBool(id, true);
		
		setDelayRnd();
	}

	private bool IsCurrentState(int id, int layer = 0)
	{
		if (!HasAnimationController())
		{
			return false;
		}
		
		if (layer >= _animationController.layerCount)
		{
			return false;
		}
		var animInfoCur = _animationController.GetCurrentAnimatorStateInfo(layer);
		var animInfoNext = _animationController.GetNextAnimatorStateInfo(layer);

		// During a transition, a match on either the source or the target state counts as current.
		return animInfoCur.tagHash == id || animInfoNext.tagHash == id;
	}

	private bool IsNextState(int id, int layer = 0)
	{
		if (!HasAnimationController())
		{
			return false;
		}
		
		var animInfo = _animationController.GetNextAnimatorStateInfo(layer);
		// Only the transition target is checked, so this is false when no transition is running.
		return animInfo.tagHash == id;
	}

	protected override bool HasAnimationController()
	{
		if (null == _animationController)
		{
			// Logs on every call while the Animator is missing, including each frame from Update.
			Debug.LogError("Can't find animationController: " + gameObject.name);
		}

		return _animationController != null;
	}

	protected override int GetDamageSide()
	{
		if (HasAnimationController())
		{
			return _animationController.GetInteger(_paramDamageSide);
		}
		return 0;
	}

	void Update()
	{
		if (!useParams)
		{
			return;
		}
		
		if (HasAnimationController())
		{
			_internalCheckStates = true;

			if (_animationController.GetBool(_paramAimSwitch))
			{
				bool flag = true;
				
				// AimSwitch stays true until the attack animation passes 90% of its normalized
				// time. For example, at 0.95 the flag becomes false and the bool is cleared. If
				// neither the current nor the next state is tagged Attack, timeRate is 1, so the
				// bool clears at once.
				if (IsAttack() || _needCheckAimSwitch)
				{
					var animInfo = _animationController.GetCurrentAnimatorStateInfo(0);
					var animInfoNext = _animationController.GetNextAnimatorStateInfo(0);
				
					float timeRate = animInfo.normalizedTime;
				
					if (animInfo.tagHash != _stateAttack)
					{
						if (animInfoNext.tagHash == _stateAttack)
						{
							timeRate = animInfoNext.normalizedTime;
						}
						else
						{
							timeRate = 1f;
						}
					}
				
					flag = timeRate <= 0.9f;
					
					_needCheckAimSwitch = true;
				}
				
				_animationController.SetBool(_paramAimSwitch, flag);
			}

			// Entering the attack state consumes the Attack request.
			if (_animationController.GetBool(_paramAttack) && IsAttack())
			{
				_animationController.SetBool(_paramAttack, false);
				setDelayRnd();
			}

			if (_animationController.GetBool(_paramTakeDamage))
			{
				// The hit request ends when its state is reached or when the 1 s fallback timer
				// runs out. While it is pending, the reroll delay is refreshed every frame.
				bool end = false;
				if (IsTakeDamage())
				{
					end = true;
				}
				else
				{
					_takeDamageAnimationTimer -= Time.deltaTime;
					if (_takeDamageAnimationTimer <= 0f)
					{
						end = true;
					}
				}

				if (end)
				{
					ResetTakeDamage();
				}
				setDelayRnd();
			}
			
			if (_animationController.GetBool(_paramRevive) && IsIdle())
			{
				_animationController.SetBool(_paramRevive, false);
				setDelayRnd();
			}

			if (_animationController.GetBool(_paramIdle) && IsNextState(_stateIdle))
			{
				_animationController.SetBool(_paramIdle, false);
				setDelayRnd();
			}

			if (_animationController.GetBool(_paramSpawn) && IsSpawn())
			{
				_animationController.SetBool(_paramSpawn, false);
			}
			
			// Clears Walk once the run-tagged state is reached, so the bool behaves as a one-shot
			// request.
			if (_animationController.GetBool(_paramWalk) && IsWalk())
			{
				_animationController.SetBool(_paramWalk, false);
				setDelayRnd();
			}

			_timer += Time.deltaTime;
			// The gap grows by about 2 × deltaTime per frame while a delay is active. Starting
			// from _timer 0 and a delay of 5, the reroll comes after about 3 s instead of 1 s.
			// Random.Range(0, 100) yields 0 to 99.
			if (_timer - delayUpdateRndTimer > RND_UPDATE_TIME)
			{
				_timer = 0;
				delayUpdateRndTimer = 0;
				_animationController.SetInteger(_paramRandom, Random.Range(0, 100));
			}
			else
			{
				delayUpdateRndTimer -= Time.deltaTime;
			}
			
			_internalCheckStates = false;
		}

	}
	
	private void setDelayRnd()
	{
		delayUpdateRndTimer = DELAY_UPDATE_TIME;
		// Zeroing "Random" right away keeps random variations out while a requested animation
		// takes over.
		_animationController.SetInteger(_paramRandom, 0);
	}

	public bool IsIdle()
	{
		return IsCurrentState(_stateIdle);
	}

	private void ResetTakeDamage()
	{
		// If XRay was set while the hit played, the listener is told before both bools are
		// cleared.
		if (_animationController.GetBool(_paramXray) && _listener != null)
		{
			_listener.OnStartXRay();
		}

		_animationController.SetBool(_paramTakeDamage, false);
		_animationController.SetBool(_paramXray, false);

		_takeDamageAnimationTimer = 0f;
	}

	private void SetWeaponMecanim(Weapon weapon, Weapon secondaryWeapon, bool resetIdleAnim)
	{
		if (!useParams)
		{
			return;
		}
		
		int idleType = _animationController.GetInteger(_paramIdleType);
		int weaponType = _animationController.GetInteger(_paramWeaponType);
		// A standType of 0 never changes IdleType on its own.
		int standType = 0;
		
		_weapon = weapon;
		_weaponsInHands[0] = weapon;
		_weaponsInHands[1] = secondaryWeapon;
		
		if (null != weapon)
		{
			_animationController.SetInteger(_paramWeaponType, (int)weapon.animationType);
			standType = (int)weapon.animationStandType;
		}
		else
		{
			_animationController.SetInteger(_paramWeaponType, 0);
		}
		
		
		// For a Terminator with a non-zero stand type, this forces an idle change in two cases:
		// switching to Bolter_1 while IdleType isn't 2, or switching away from Bolter_1 while
		// WeaponType was 1.
		bool changeKnackThronder = unitType == UnitAnimation.UnitType.Terminator && standType != 0 && null != weapon && ((Weapon.AnimationType.Bolter_1 == weapon.animationType && idleType != 2) || (weaponType == 1 && Weapon.AnimationType.Bolter_1 != weapon.animationType));

		// For example, an IdleType of 0 with a weapon whose stand type is 2 sets IdleType to 2. It
		// also raises Idle, unless a spawn asked for no reset or the unit is dead.
		if ((idleType != standType && standType != 0) || changeKnackThronder)
		{
			_animationController.SetInteger(_paramIdleType, standType);

			if(resetIdleAnim && !IsDeath() && !IsAfterDeath())
			{
				PlayBooledAnim(_paramIdle);
			}
		}
	}
	
	private bool GetBoolParam(int paramName)
	{
		// Returns false when there is no Animator, after HasAnimationController has logged the
		// error.
		return HasAnimationController() ? _animationController.GetBool(paramName) : false;
	}
	
	private void LateUpdate()
	{
		if (!useParams)
		{
			return;
		}
		
		if (HasAnimationController())
		{
			_internalCheckStates = true;
			
			// Runs after Update in the same frame. It clears a hit request whose state is already
			// reached, unless Death is set.
			if (_animationController.GetBool(_paramTakeDamage))
			{
				if (!_animationController.GetBool(_paramDeath) && IsTakeDamage())
				{
					ResetTakeDamage();
				}
			}
			
			if (_animationController.GetBool(_paramJump))
			{
				// Clears Jump once a jump-tagged state is current or next on layer 0 or 1.
				if (IsJump())
				{
					_animationController.SetBool(_paramJump, false);
				}
			}

			_internalCheckStates = false;
		}
	}
}
