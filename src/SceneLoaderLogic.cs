/*
 * Changes scenes in two steps. LoadScene or LoadPvpScene stores the target name in a static field
 * and opens a loading scene, and this component, running in that scene, reads the name back. Start
 * shows a random hint and the player and opponent avatars; the first LateUpdate then waits through
 * Utils.RunWhenNoGlitches before starting the asynchronous load.
 */
using UnityEngine;

public class SceneLoaderLogic : MonoBehaviour
{
	public UILabel hintLabel;
	public PvpRatingAvatar playerAvatar;
	public PvpRatingAvatar enemyAvatar;

	private const string SCENE_NAME = "LoadingScreen";
	private const string PVP_SCENE_NAME = "PvpLoadingScreen";

	private static string _sceneNameToLoad;
	private bool _isLoadingStarted;
	private AsyncOperation _asyncLoading;
	private int _maxHintId = -1;

	public void Awake()
	{
		_maxHintId = LocalizationUtils.FindMaxLoadingHintId();
	}
	
	public void Start()
	{
		SingletonCrossScene<HardwareButtonController>.Instance().Init();

		if (string.IsNullOrEmpty(_sceneNameToLoad))
		{
			// With no target stored, the component disables itself, so LateUpdate never starts a
			// load.
			enabled = false;
		}

		if (hintLabel != null)
		{
			if (_maxHintId != -1)
			{
				// Integer Random.Range excludes its upper bound, so with _maxHintId 5 the key is
				// loading_hint_0 to loading_hint_4.
				hintLabel.text = LocalizationUtils.LocalizeText("loading_hint_" + UnityEngine.Random.Range(0, _maxHintId));
			}
			else
			{
				hintLabel.gameObject.SetActive(false);
			}
		}

		if (ServerRequest.account != null && playerAvatar != null)
		{
			playerAvatar.Setup(ServerRequest.account);
		}
		if (ServerRequest.opponentData != null && enemyAvatar != null)
		{
			enemyAvatar.Setup(ServerRequest.opponentData);
		}
	}
	
	public void LateUpdate()
	{
		if (_asyncLoading != null)
		{
			if (_asyncLoading.isDone)
			{
				enabled = false;
			}
			return;
		}
		
		// This guard makes the load request run only once while RunWhenNoGlitches is still
		// pending.
		if (_isLoadingStarted)
		{
			return;
		}

		_isLoadingStarted = true;

		Utils.RunWhenNoGlitches(this, StartSceneLoading);
	}

	private void StartSceneLoading()
	{
		_asyncLoading = ApplicationWrapper.LoadLevelAsync(_sceneNameToLoad);
	}
	
	public static void LoadScene(string sceneName)
	{
		_sceneNameToLoad = sceneName;
		ApplicationWrapper.LoadLevel(SCENE_NAME);
	}

	public static void LoadPvpScene(string sceneName)
	{
		_sceneNameToLoad = sceneName;
		ApplicationWrapper.LoadLevel(PVP_SCENE_NAME);
	}
}
