using UnityEngine;

public class RateUs : MonoBehaviour {
	
	private const string REVIEW_URL = "";
	private const string PREF_TRACKING_VERSION = "RateApp_tracking_version";
	private const string PREF_FIRST_LAUNCH     = "RateApp_first_launch";
	private const string PREF_CURR_LAUNCH      = "RateApp_curr_launch";
	private const string PREF_USE_COUNT        = "RateApp_use_count";
	private const string PREF_IS_THIS_VERSION_RATED = "RateApp_is_version_rated";
	private const string PREF_IS_USED_DECLINED      = "RateApp_is_user_declined";
	private const string PREF_REMINDER_DATE    = "RateApp_reminder_date";
	
	/// <summary>
	/// This is static, so launches are counted once per process, however many instances wake.
	/// </summary>
	private static bool _isCheckedThisLaunch = false;
	
	public bool isMainInstance = false;
	
	public string appleAppId;
	public string androidAppUrl;
	
	public void Awake()
	{
		IncreaceLaunchCount();
	}
	
	public void Start()
	{
		// Only the main instance prompts, but every instance counts the launch.
		if (isMainInstance && IsTimeToRate())
		{
			OpenRateAppDialog();
		}
	}
	
	public void OpenRateAppDialog() 
	{
		MobileNativeRateUs alert = new MobileNativeRateUs(Localization.Get("rate_us_header"), Localization.Get("rate_us_text"),
															Localization.Get("rate_us_button_rate"), Localization.Get("rate_us_button_later"), Localization.Get("rate_us_button_no"));
		
		alert.SetAppleId(appleAppId);
		alert.SetAndroidAppUrl(androidAppUrl);
		
		alert.addEventListener("complete", OnDialogEvent);
		alert.Start();
	}
	
	// Event Handler
	public void OnDialogEvent(CEvent e)
	{
		Debug.Log (e);
		
		// Results outside the three cases are only logged and reported to analytics.
		MNDialogResult result = (MNDialogResult) e.data;
		switch(result) {
		case MNDialogResult.RATED:
			PlayerPrefs.SetInt(PREF_IS_THIS_VERSION_RATED, 1);
			break;
		case MNDialogResult.REMIND:
			PlayerPrefs.SetString(PREF_REMINDER_DATE, GameUtils.CurrentTime() + string.Empty);
			break;
		case MNDialogResult.DECLINED:
			PlayerPrefs.SetInt(PREF_IS_USED_DECLINED, 1);
			break;
		}
		
		SingletonCrossScene<AnalyticsHelper>.Instance().OnRateUs(result);
		// Persists the choice at once, so a crash right after the dialog doesn't lose it.
		PlayerPrefs.Save();
	} 
	
	private static void IncreaceLaunchCount()
	{
		if (_isCheckedThisLaunch)
		{
			return;
		}

		_isCheckedThisLaunch = true;
		
		// A null default detects the first run, when the key has never been written.
		string trackingVersion = PlayerPrefs.GetString(PREF_TRACKING_VERSION, null);
		if (trackingVersion == null)
		{
			PlayerPrefs.SetString(PREF_TRACKING_VERSION, "1.2.4");
			trackingVersion = "1.2.4";
		}
		
		// When the stored tracking version differs, every counter and flag is reset, so each
		// tracking version starts fresh.
		if (trackingVersion.Equals("1.2.4"))
		{
			// Tracking version matches current version, just get values and increment if appropriate
			long firstLaunch = long.Parse(PlayerPrefs.GetString(PREF_FIRST_LAUNCH, "0"));
			// Zero means no first-launch time has been recorded yet.
			if (firstLaunch == 0)
			{
				firstLaunch = GameUtils.CurrentTime();
				PlayerPrefs.SetString(PREF_FIRST_LAUNCH, firstLaunch.ToString());
			}
			
			int launchCount = PlayerPrefs.GetInt(PREF_USE_COUNT, 0);
			launchCount++;
			PlayerPrefs.SetInt(PREF_USE_COUNT, launchCount);
			Debug.Log("RateApp: Use count: " + launchCount);
		}
		else
		{
			// Reset launch count and other values because either this is the first launch or the tracking version does not match the current version
			// Meaning this is a new application update and a fresh start
			PlayerPrefs.SetString(PREF_TRACKING_VERSION, "1.2.4");
			PlayerPrefs.SetString(PREF_FIRST_LAUNCH, GameUtils.CurrentTime().ToString());
			PlayerPrefs.SetInt(PREF_USE_COUNT, 1);
			PlayerPrefs.SetInt(PREF_IS_THIS_VERSION_RATED, 0);
			PlayerPrefs.SetInt(PREF_IS_USED_DECLINED, 0);
			PlayerPrefs.SetString(PREF_REMINDER_DATE, "0");
		}		
		
		// Update the last launch time
		PlayerPrefs.SetString(PREF_CURR_LAUNCH, GameUtils.CurrentTime().ToString());
		PlayerPrefs.Save();
	}
	
	public static bool IsTimeToRate()
	{
		// All times are compared as milliseconds, as the constant names assume.
		long lastLaunch = long.Parse(PlayerPrefs.GetString(PREF_CURR_LAUNCH, "0"));
		// 300000 ms is 5 minutes.
		int secondsInMillisecond = 300000; // 5 min
		long millisecondsTilTracking = secondsInMillisecond;
		
		if (GameUtils.CurrentTime() - lastLaunch < millisecondsTilTracking)
		{
			// Wait at least n seconds before tracking this application launch
			return false;
		}
		
		long firstLaunch = long.Parse(PlayerPrefs.GetString(PREF_FIRST_LAUNCH, "0"));
		// 1000 * 60 * 60 * 24 = 86,400,000 ms in one day.
		int millisecondsInDay = 1000 * 60 * 60 * 24;
		long millisecondsTilPrompt = millisecondsInDay * GameParameters.DAYS_UNTIL_PROMPT;
		long timeUntilPrompt = GameUtils.CurrentTime() - firstLaunch;
		
		if (timeUntilPrompt < millisecondsTilPrompt)
		{
			// Player hasn't played for required days before prompting to rate
			return false;
		}
		
		// The launch count only grows in IncreaceLaunchCount, by one per process.
		int launchCount = PlayerPrefs.GetInt(PREF_USE_COUNT);
		if (launchCount < GameParameters.USES_UNTIL_PROMPT) {
			// Player hasn't launched required amount of times
			return false;
		}
		
		if (PlayerPrefs.GetInt(PREF_IS_USED_DECLINED, 0) != 0)
		{
			// Player declined to rate this current version
			return false;
		}
		
		if (PlayerPrefs.GetInt(PREF_IS_THIS_VERSION_RATED, 0) != 0)
		{
			// Player has already rated this current version
			return false;
		}
		
		// A reminder date of "0" means no reminder was requested, so this check passes.
		long reminderDate = long.Parse(PlayerPrefs.GetString(PREF_REMINDER_DATE, "0"));
		long timeUntilReminding = GameUtils.CurrentTime() - reminderDate;
		long millisecondsTilReminding = millisecondsInDay * GameParameters.DAYS_BEFORE_REMINDING;
		
		if (timeUntilReminding < millisecondsTilReminding) 
		{
			// Player doesn't want to be reminded again
			return false;
		}
		
		return true;
	}
}
