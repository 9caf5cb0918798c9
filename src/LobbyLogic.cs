/*
 * Drives the lobby scene. Start sends the player to the connection scene when not connected
 * outside an offline build; otherwise it shows the loading screen, makes sure account data is
 * present and starts loading the lobby content scene additively. Update polls that load each
 * frame, and SceneLoaded then moves the configured named objects under their containers and brings
 * up the lobby UI and in-app purchases. The class also relays cash-change and product-purchase
 * notifications to registered listeners, and routes the game-ready event to one callback or,
 * without one, to the mission scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.Events;
using static SelroVan.GameData.InappData;
using SelroVan.GameData;

public class LobbyLogic : SingletonOneScene<LobbyLogic>
{
    public const string SCENE_NAME = "Lobby";

    public static int lobbySceneIndex = 0;
    public static bool connectionError;

    public int testLobbyIndex = -1;

    public bool stayOffline;
    public string serverAdress;

    public bool connectToLocalServer;
    public string localServerAdress;

    public GameObject allGuiContainer;
    public GameObject loadingScreen;

    /// <summary>
    /// Pairs an object name in the additively loaded scene with a container in this scene; the
    /// object is moved under that container once loading ends.
    /// </summary>
    [SerializeField]
    private ExternalSceneObject[] externalSceneObjects;

    private AsyncOperation _sceneLoadingOperation;

    private List<Action> _cashChangedCallbacks;
    private List<Action<Product>> _productPurchasedCallbacks;
    private Action<GameReadyEvent> _gameReadyCallback;

    [Serializable]
    private class ExternalSceneObject
    {
        public string objectName;
        public Transform container;
    }
    
    public void Awake()
    {
        SettingsUI.LoadMuteState();
    }

    public void Start()
    {
        if (! ServerRequest.IsConnected() && ! Constants.IS_OFFLINE_BUILD)
        {
            ApplicationWrapper.LoadLevel("ConnectionScene");
            return;
        }

        loadingScreen.SetActive(true);
        GameDataManager.CheckDataIsLoaded();

        if (ServerRequest.account == null)
        {
            ServerRequest.account = Utils.LoadAccount();
        }

        Utils.UpdateTargetFPS();

        ServerRequest.isPlayingFromLobby = true;

        int mission = Utils.FindLastMission(ServerRequest.account);
        Debug.Log("LastMission=" + mission);

        _sceneLoadingOperation = ApplicationWrapper.LoadLevelAdditiveAsync("Lobby_0");        
    }

    private void Update()
    {
        ServerRequest.LocalUpdate();
      
        // Clearing the operation first makes SceneLoaded run once per load.
        if (_sceneLoadingOperation != null && _sceneLoadingOperation.isDone)
        {
            _sceneLoadingOperation = null;
            SceneLoaded();
        }
    }

    private void SceneLoaded()
    {
        for (int i = 0; i < externalSceneObjects.Length; i++)
        {
            GameObject go = GameObject.Find(externalSceneObjects[i].objectName);
            if (go != null && externalSceneObjects[i].container != null)
            {
                // The container takes the object's local position before the object is parented to
                // it.
                externalSceneObjects[i].container.localPosition = go.transform.localPosition;
                Utils.ParentTo(go, externalSceneObjects[i].container);
            }
            else if (go == null)
            {
                Debug.LogError("Not found scene object in loaded scene, object name = " + externalSceneObjects[i].objectName);
            }
            else if (externalSceneObjects[i].container == null)
            {
                Debug.LogError("External scene object is null: " + externalSceneObjects[i].objectName);
            }
        }

        LobbyUI ui = allGuiContainer.GetComponent<LobbyUI>();
        ui.Init(loadingScreen.GetComponent<SwitchableScreen>());
        ui.enabled = true;
        InAppsManager.Init(null);

        // The status text reflects the connection state at load time.
        SingletonOneScene<LobbyUI>.Instance().SetStatusText(ServerRequest.IsConnected() ? "Online" : "Offline" );

        Resources.UnloadUnusedAssets();
    }

    public AccountData GetUserAccount()
    {
        return ServerRequest.account;
    }

    public void AddCashChangeListener(Action cashChangedCallback)
    {
        if (_cashChangedCallbacks == null)
        {
            _cashChangedCallbacks = new List<Action>();
        }
        // There is no duplicate check, so the same callback added twice runs twice; there is also
        // no removal.
        _cashChangedCallbacks.Add(cashChangedCallback);
    }

    public void AddProductPurchasedListener(Action<Product> productPurchasedCallback)
    {
        if (_productPurchasedCallbacks == null)
        {
            _productPurchasedCallbacks = new List<Action<Product>>();
        }
        _productPurchasedCallbacks.Add(productPurchasedCallback);
    }

    public void FireAccountCashChanged()
    {
        if (_cashChangedCallbacks == null)
        {
            return;
        }

        foreach (Action item in _cashChangedCallbacks)
        {
            item();
        }
    }

    public void OnProductPurchased(Product pack)
    {
        if (_productPurchasedCallbacks == null)
        {
            return;
        }
        foreach (Action<Product> item in _productPurchasedCallbacks)
        {
            item(pack);
        }
    }

    public void SetGameReadyListener(Action<GameReadyEvent> gameReadyCallback)
    {
        // Only one game-ready callback is kept; a new call replaces the old one, and null restores
        // the default of loading the mission scene.
        _gameReadyCallback = gameReadyCallback;
    }

    public void OnGameReady(GameReadyEvent e)
    {
        if (_gameReadyCallback != null)
        {
            _gameReadyCallback(e);
        }
        else if (ServerRequest.missionData != null)
        {
            SceneLoaderLogic.LoadScene(ServerRequest.missionData.sceneName);
        }
    }
}
