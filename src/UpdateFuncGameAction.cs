/// <summary>
/// Runs a caller-supplied function every frame; the action continues while the function returns
/// true.
/// </summary>
public class UpdateFuncGameAction : AbstractGameAction
{
	private System.Func<bool> _updateFunction;

	public UpdateFuncGameAction(System.Func<bool> updateFuction)
	{
		_updateFunction = updateFuction;
	}

	protected override bool OnUpdate()
	{
		return _updateFunction();
	}
}
