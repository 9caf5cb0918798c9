/// <summary>
/// Adds an animation of the current unit's Effort stat icon to the tap-to-continue flow: its tweens
/// play after the base OnPrepare and are reset after the base OnEnd.
/// </summary>
public class TapToContinueEffortIconAnimTutorial : TapToContinueTutorial
{
	#region implemented abstract members of AbstractTutorial
	protected override void OnPrepare()
	{
		base.OnPrepare();
		SetEffortAnimVisible(true);
	}
	protected override void OnEnd()
	{
		base.OnEnd();
		SetEffortAnimVisible(false);
	}
	#endregion

	private void SetEffortAnimVisible(bool visible)
	{
		// Each link from unit to HUD, to stats, to the child named Effort can be missing; any
		// missing link leaves the animation untouched.
		Unit unitById = GetCurrentUnit();
		if (unitById == null)
			return;
		
		UnitHUD unitHud = unitById.GetHUD();
		if (unitHud == null)
			return;
		
		UnitStatsUI unitStats = unitHud.GetStatsInstance();
		if (unitStats == null)
			return;
		
		UnityEngine.Transform effortTransform = unitStats.transform.FindChild("Effort");
		if (effortTransform == null)
			return;

		if (visible)
			UIUtils.PlayTweens(effortTransform.gameObject, true, true, true);
		else
			UIUtils.ResetTweens(effortTransform.gameObject, true, true);
	}
}
