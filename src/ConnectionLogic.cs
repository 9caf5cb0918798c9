/*
 * Runs the startup connection. It reads the login server address, and if none is stored it goes
 * straight to the lobby for offline play; otherwise it connects through ServerRequest and receives
 * states and responses as IPhotonListener. There are two hops: at EncryptionEstablished on the
 * login server it sends Login with the device id, the reply gives the game server address, and a
 * requested disconnect then reconnects there, where encryption sends Authorize instead. A
 * successful authorization saves data and the account, detaches the listener and loads the mission
 * scene or the lobby. Errors show a message whose button reloads ConnectionScene.
 */
using System;
using System.Collections;
using GooglePlayGames;
using UnityEngine;
using SelroVan.Events;
using SelroVan.Operations;

public class ConnectionLogic : MonoBehaviour, IPhotonListener
{
    // PlayerPrefs key of the login server address. In the offline build no address means offline play.
    public const string SERVER_ADDRESS_KEY = "server_address";
    public const string DEFAULT_SERVER_ADDRESS = "localhost:5055";
    private const string DEVICE_ID_KEY = "device_id";

    /// <summary>
    /// Set by the Google Play Games sign-in callback, which may arrive after Start returns; reset
    /// to false on every Start.
    /// </summary>
    public static bool isUserAuthorized = false;
    /// <summary>
    /// Read once by the next Start, which drops the stored account and clears the flag.
    /// </summary>
    public static bool shouldClearAccount = false;

    /// <summary>
    /// Static so the per-frame update coroutine is started only once for the app's life, even when
    /// this scene loads again.
    /// </summary>
    private static ServerRequest _updatedServerRequest;

    public MessageBox messageBox;

    private string _loginServerAdress;
    /// <summary>
    /// Null means the next connection targets the login server; once OnLoginResponse sets it,
    /// Connect and the encryption handler switch to the game server path.
    /// </summary>
    private string _gameServerAdress;
    private string _deviceId;
    /// <summary>
    /// Marks a disconnect this class asked for, so the Disconnected state reconnects instead of
    /// reporting an error.
    /// </summary>
    private bool _isReconnecting;

    public void Start()
    {
        MessageBox.SetInstance(messageBox);
        UIUtils.SetActive(messageBox != null ? messageBox.gameObject : null, false);
        if (shouldClearAccount)
        {
            ServerRequest.account = null;
            shouldClearAccount = false;
        }
        isUserAuthorized = false;
        if (PlayerPrefs.GetInt("should_login_to_gps", 0) == 1)
        {
            PlayGamesPlatform.Instance.Authenticate(success => isUserAuthorized = success);
        }

        // In offline builds the default is empty, so unless an address was saved the game skips
        // the server entirely.
        _loginServerAdress = PlayerPrefs.GetString(SERVER_ADDRESS_KEY, Constants.IS_OFFLINE_BUILD ? "" : DEFAULT_SERVER_ADDRESS);
        if (string.IsNullOrEmpty(_loginServerAdress))
        {
            ServerRequest.isOfflinePlay = true;
            SceneLoaderLogic.LoadScene(LobbyLogic.SCENE_NAME);
            return;
        }

        ServerRequest.isOfflinePlay = false;
        _deviceId = GetDeviceId();

        if (_updatedServerRequest == null)
        {
            // ServerRequest lives across scenes, so it goes on handling the server after this scene is gone
            _updatedServerRequest = ServerRequest.Instance();
            _updatedServerRequest.StartCoroutine(UpdateServerRequest());
        }

        PhotonClientState state = ServerRequest.GetConnectionState();
        // Only an idle or failed client connects at once; a live one is torn down through
        // Reconnect, and the Disconnected callback then connects afresh.
        if (state == PhotonClientState.None || state == PhotonClientState.Disconnected || state == PhotonClientState.ConnectionError)
        {
            Connect();
        }
        else
        {
            // Registered before disconnecting so the resulting Disconnected state reaches this
            // object.
            ServerRequest.SetPhotonListener(this);
            Reconnect();
        }
    }

    private static IEnumerator UpdateServerRequest()
    {
        while (true)
        {
            // Pumps the client once per frame; without it no state changes or responses would be
            // delivered.
            ServerRequest.Update();
            yield return null;
        }
    }

    private static string GetDeviceId()
    {
        // The id is generated on first run and persisted, so later runs send the same id.
        string deviceId = PlayerPrefs.GetString(DEVICE_ID_KEY, null);
        if (string.IsNullOrEmpty(deviceId))
        {
            // Format "N" gives 32 hex digits with no hyphens.
            deviceId = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(DEVICE_ID_KEY, deviceId);
            PlayerPrefs.Save();
        }
        return deviceId;
    }

    private void Connect()
    {
        // The login server speaks TCP, the game server UDP
        bool toLoginServer = _gameServerAdress == null;
        ServerRequest.ConnectToServer(toLoginServer ? _loginServerAdress : _gameServerAdress, this, toLoginServer);
    }

    private void Reconnect()
    {
        // Set before Disconnect so the Disconnected callback takes the reconnect branch.
        _isReconnecting = true;
        ServerRequest.Disconnect();
    }

    private void ReportError(string message)
    {
        Debug.LogError("ConnectionLogic: " + message);
        MessageBox.ShowMessage(false, message, "button_ok", () => ApplicationWrapper.LoadLevel("ConnectionScene"));
    }

    void IPhotonListener.OnPhotonStateChanged(PhotonClientState state)
    {
        switch (state)
        {
            case PhotonClientState.EncryptionEstablished:
                if (_gameServerAdress == null)
                {
                    ServerRequest.Login(_deviceId, _deviceId, false);
                }
                else
                {
                    ServerRequest.Authorize(_deviceId, _deviceId, null, false);
                }
                break;
            case PhotonClientState.Disconnected:
                if (_isReconnecting)
                {
                    _isReconnecting = false;
                    Connect();
                }
                else
                {
                    // The message names the server in use: the game server once known, otherwise
                    // the login server.
                    ReportError("Disconnected from " + (_gameServerAdress ?? _loginServerAdress));
                }
                break;
            case PhotonClientState.ConnectionError:
                ReportError("Can't connect to " + (_gameServerAdress ?? _loginServerAdress));
                break;
        }
    }

    void IPhotonListener.OnServerResponse(AbstractResponse response)
    {
        if (response.code == OperationCodes.Login)
        {
            OnLoginResponse((LoginResponse) response);
        }
        else if (response.code == OperationCodes.Authorize)
        {
            OnAuthorizationResponse((AuthorizationResponse) response);
        }
    }

    void IPhotonListener.OnServerEvent(AbstractEvent e)
    {
    }

    private void OnLoginResponse(LoginResponse response)
    {
        if (response.error != LoginResponse.LoginError.None)
        {
            ReportError("Login failed: " + response.error);
            return;
        }

        // Storing the address before Reconnect makes the next Connect go to the game server.
        _gameServerAdress = response.gameServerAdress;
        Reconnect();
    }

    private void OnAuthorizationResponse(AuthorizationResponse response)
    {
        if (response.error != AuthorizationResponse.AuthorizationError.None)
        {
            ReportError("Authorization failed: " + response.error);
            return;
        }

        GameDataManager.SaveData(response.dataBytes);
        if (response.account != null)
        {
            ServerRequest.account = response.account;
        }
        // Detached before the scene changes, so later responses no longer reach this object.
        ServerRequest.SetPhotonListener(null);

        if (response.gameReadyEvent != null)
        {
            // When the server reports a game ready, that event is handled first, and then the
            // scene named in ServerRequest.missionData is loaded.
            PhotonClient.HandleGameReadyEvent(response.gameReadyEvent);
            SceneLoaderLogic.LoadScene(ServerRequest.missionData.sceneName);
        }
        else
        {
            SceneLoaderLogic.LoadScene(LobbyLogic.SCENE_NAME);
        }
    }
}
