/// <summary>
/// Runs a per-frame step until it reports completion, then stays ended; Update returns true while
/// still running.
/// </summary>
public abstract class AbstractGameAction
{
	public bool isPassable { get; private set; }
	public bool alwaysLast { get; set; }
	public bool isParallel { get; set; }

	private bool _isEnd;

	public bool Update()
	{
		if (_isEnd)
			return false;
		_isEnd = !OnUpdate();

		return !_isEnd;
	}

	public void SetPassable(bool passable)
	{
		isPassable = passable;
	}

	protected abstract bool OnUpdate();
}
