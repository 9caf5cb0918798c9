using UnityEngine;

// An enemy's rage attack replayed from the server shows the screen effects only: no window and no
// slow motion, as that replay never reaches Unpause.
public class QuickTimeEventManager : SingletonOneScene<QuickTimeEventManager>
{
	public interface IListener
	{
		void OnQuickTimeEventEnd(float finalPercent);
	}

	public QuickTimeEventUI quickTimeEventUI;
	public GameObject[] screenEffects = new GameObject[0];
	public float duration = 3f;
	public float maxPercent = 200f;
	public float slowMotionTimeScale = 0.2f;
	public int[] clicksPerSector = new int[0];

	private IListener _listener;
	private bool _fromServerEvent;
	private bool _isSlowMotion;
	private float _savedTimeScale = 1f;

	private void Start()
	{
		if (quickTimeEventUI != null && clicksPerSector != null && clicksPerSector.Length > 0)
		{
			quickTimeEventUI.SetClicksPerSector(clicksPerSector);
		}
		SetScreenEffectsVisible(false);
	}

	public void SetListener(IListener listener)
	{
		_listener = listener;
	}

	public void StartQte(float increaseDurationPercent, bool fromServerEvent)
	{
		_fromServerEvent = fromServerEvent;
		SetScreenEffectsVisible(true);

		if (fromServerEvent)
		{
			return;
		}

		StartSlowMotion();
		if (quickTimeEventUI == null)
		{
			OnQuickTimeEventEnd(0f);
			return;
		}
		quickTimeEventUI.Prepare(maxPercent, duration * (1f + increaseDurationPercent / 100f));
	}

	// The time of the event is over: the percent reached, 0 to 100
	public void OnQuickTimeEventEnd(float percent)
	{
		if (_fromServerEvent || _listener == null)
		{
			return;
		}
		_listener.OnQuickTimeEventEnd(percent);
	}

	public void Unpause()
	{
		if (quickTimeEventUI != null && !_fromServerEvent)
		{
			quickTimeEventUI.Unpause();
		}
		StopSlowMotion();
	}

	// After the attack's camera track; an x-ray shot has ended its own effect by then. The slow motion
	// lasts until the attack goes on (Unpause), as the camera may come back while the window is open.
	public void RestoreScreenEffects(bool needXRay)
	{
		SetScreenEffectsVisible(false);
	}

	private void StartSlowMotion()
	{
		if (_isSlowMotion)
		{
			return;
		}
		_isSlowMotion = true;
		_savedTimeScale = Time.timeScale;
		Time.timeScale = slowMotionTimeScale;
	}

	private void StopSlowMotion()
	{
		if (!_isSlowMotion)
		{
			return;
		}
		_isSlowMotion = false;
		Time.timeScale = _savedTimeScale;
	}

	private void SetScreenEffectsVisible(bool visible)
	{
		if (screenEffects == null)
		{
			return;
		}
		foreach (GameObject effect in screenEffects)
		{
			if (effect != null)
			{
				effect.SetActive(visible);
			}
		}
	}
}
