/*
 * Turns game and account actions into operations and sends them along one of two paths, chosen by
 * isOfflinePlay. Online, Execute hands each operation to the Photon client, which is serviced on a
 * background thread every 50 ms. Offline, Execute queues the operation, and LocalUpdate later runs
 * it against a local ServerGameLogic or its own ExecuteLocal. Both paths end in
 * HandleServerResponse, which stores the server time, clears the wait started by WaitForResponse,
 * fires a one-time callback keyed by request uid and then forwards the response to the current
 * _photonListener. Static fields hold the session state shared across scenes. Online requests need
 * ConnectToServer first, and offline game operations need CheckLocalGameCreated first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using SelroVan;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.GameOperations;
using SelroVan.Operations;
using System.Text;
using ExitGames.Client.Photon;
using SelroVan.Rating;
using SelroVan.Utils;

/// <summary>
/// Converts game operations into network/local calls,
/// listens to server events and performs according action
/// </summary>
public class ServerRequest : SingletonCrossScene<ServerRequest>, IPhotonListener {
    /// <summary>
    /// When true, Execute never touches _photonClient and every operation goes to the delayed
    /// queue. CheckLocalGameCreated and DeleteSavedGame also do nothing unless it is true.
    /// </summary>
    public static bool isOfflinePlay = true;
    public static bool isPlayingFromLobby = false;
    public static bool isTutorial = false;
    private static PhotonClient _photonClient = null;
    /// <summary>
    /// Stays -1 until something sets a team; CheckLocalGameCreated sets it to 0 for the local
    /// player.
    /// </summary>
    public static int recievedTeam = -1;
    public static bool isPvp = false;
    /// <summary>
    /// Copied from the local game logic in CheckLocalGameCreated and returned by
    /// GetLevelSpecialParameter for the RND parameter.
    /// </summary>
    public static int randomNumber = 0;
    public static Dictionary<int, bool> recievedTeamsHumanity = new Dictionary<int, bool>();
    public static AccountData account = null;
    public static GameReadyEvent.OpponentData opponentData = null;
    public static MissionData missionData = null;
    /// <summary>
    /// ExecuteGameOperation copies this value onto every game operation it sends.
    /// </summary>
    public static int unitTurnIndex = 0;
    /// <summary>
    /// Maps an id to its discount. While it is null, GetDiscount reports 0 for every id.
    /// </summary>
    public static Dictionary<int, int> currentDiscounts;
    public static int currentDiscountsEndDay = 0;
    public static Dictionary<int, List<RewardItemData>> precalculatedChallengeRewards;

    private static ServerGameLogic _serverGameLogic = null;

    /// <summary>
    /// Object that is listening to incoming server events and pushes them onto game logic
    /// If equals null, then ServerRequest is listening to the event and probably shows some connection/authorization messages
    /// </summary>
    private static IPhotonListener _photonListener = null;
    /// <summary>
    /// Offline queue filled by Execute and drained by LocalUpdate. AbortGame and RestartGame empty
    /// it so that queued moves are not run after the game ends.
    /// </summary>
    private static List<DelayedRequest> _delayedRequests = new List<DelayedRequest>();
    /// <summary>
    /// Created at most once, by the first ConnectToServer, and runs RunPhotonUpdateLoop's endless
    /// loop.
    /// </summary>
    private static Thread _updaterThread;
    /// <summary>
    /// Set by OnApplicationPause even when there is no connection. CanSendRequest refuses while it
    /// is true.
    /// </summary>
    private static bool _isPaused = false;

    /// <summary>
    /// Set only by a non-reconnecting Authorize, so a reconnect sends the time of the last full
    /// authorization.
    /// </summary>
    private static long _lastAuthorizationTime = 0;

    #region IPhotonListener impl-n

    /// <summary>
    /// Server events are dropped when no listener is set.
    /// </summary>
    void IPhotonListener.OnServerEvent(AbstractEvent e) {
        if (_photonListener != null) {
            _photonListener.OnServerEvent(e);
        }
    }

    /// <summary>
    /// Responses are always handled here, so one-time callbacks still fire when _photonListener is
    /// null.
    /// </summary>
    void IPhotonListener.OnServerResponse(AbstractResponse response) {
        HandleServerResponse(response);
    }

    /// <summary>
    /// State changes are only logged when there is no listener to pass them to.
    /// </summary>
    void IPhotonListener.OnPhotonStateChanged(PhotonClientState state) {
        Debug.Log("OnPhotonStateChanged: " + state);
        if (_photonListener == null) {
            Debug.Log("No listener to handle status change");
            return;
        }
        _photonListener.OnPhotonStateChanged(state);
    }

    #endregion

    /// <summary>
    /// One-time response callbacks keyed by request uid. Every access locks the dictionary itself,
    /// so registering and firing callbacks do not interleave.
    /// </summary>
    private static Dictionary<long, Action<AbstractResponse>> _callbacksMap = new Dictionary<long, Action<AbstractResponse>>();

    /// <summary>
    /// Sets one-time callback for response to specified request uid
    /// </summary>
    /// <param name="callback">Callback</param>
    /// <param name="requestUID">Uid of the request that will recieve the callback</param>
    private static void LocalSetOneTimeResponseListener(Action<AbstractResponse> callback, long requestUID) {
        // A null callback or a uid of -1 registers nothing. Dictionary.Add throws if the same uid
        // is registered twice before its response arrives.
        if (callback != null && requestUID != -1) {
            lock (_callbacksMap) {
                _callbacksMap.Add(requestUID, callback);
            }
        }

    }

    /// <summary>
    /// Removes all one-time callbacks registered
    /// </summary>
    public static void ClearOneTimeResponseListener() {
        // Any response still pending after this reaches only _photonListener, because its callback
        // has been removed.
        lock (_callbacksMap) {
            _callbacksMap.Clear();
        }
    }

    /// <summary>
    /// Zero until the first response arrives. Each response overwrites it, and Update advances it
    /// between responses.
    /// </summary>
    private static long _serverTimestampUTC = 0;
    public static long GetCurrentServerTimeInMillisUTC() {
        return _serverTimestampUTC;
    }

    /// <summary>
    /// With currentDiscounts {5: 20}, GetDiscount(5) returns 20 and GetDiscount(7) returns 0.
    /// </summary>
    public static int GetDiscount(int id) {
        if (currentDiscounts == null || !currentDiscounts.ContainsKey(id)) {
            return 0;
        }

        return currentDiscounts[id];
    }

    /// <summary>
    /// The single operation code WaitForResponse is watching for. A later call replaces it.
    /// </summary>
    private static OperationCodes _operationCode;

    #region Life cycle

    /// <summary>
    /// Device sleep/wake handling.
    /// </summary>
    public void OnApplicationPause(bool paused) {
        _isPaused = paused;
        Debug.Log("OnApplicationPause " + paused);

        // With no client, or during the tutorial, only _isPaused changes.
        if (_photonClient != null && isTutorial == false) {
            // On pause the wake-up flag is set to paused, which is true here. On resume the
            // running timer is stopped first, so an older timer cannot clear the flag before the
            // new 5-second window ends.
            if (paused) {
                DeviceInfo.deviceWakeupFromSleep = paused;
            } else {
                // StopCoroutine with a string only stops coroutines that were started with the
                // same string, which is why StartCoroutine also uses the name.
                StopCoroutine("DeviceWakeupFromSleepTimer");
                DeviceInfo.deviceWakeupFromSleep = true;
                StartCoroutine("DeviceWakeupFromSleepTimer");
            }

            if (paused) {
                // Going to the background during PvP tells the server the client is away. The
                // request goes through Execute without checking CanSendRequest.
                if (isPvp) {
                    ClientIsAFKRequest request = new ClientIsAFKRequest();
                    Execute(request, null);
                }
            }
        }
    }

    /// <summary>
    /// Timeout started by WaitForResponse. applicationBlockTime is in milliseconds, so 3000 gives a
    /// 3-second wait.
    /// </summary>
    IEnumerator TryToReconnectGame()
    {
        yield return new WaitForSeconds(GameParameters.applicationBlockTime / 1000f);

        // If no response with the watched code has cleared the flag by now, it gives up: it
        // disconnects and returns to the connection scene.
        if (_isWaitingForResponse)
        {        	
            _isWaitingForResponse = false;
            Disconnect();
            ApplicationWrapper.LoadLevel("ConnectionScene");
        }
    }

    public static bool IsPaused()
    {
        return _isPaused;
    }

    /// <summary>
    /// Workaround for Android issue: device suddenly is not connecting to server after wake up
    /// see ticket 12595502
    /// Photon often disconnects upon wakeup as our game is not fast enough.
    /// So we wait for 5 secs before the lib initialized enough
    /// </summary>
    IEnumerator DeviceWakeupFromSleepTimer() {
        float timer = 0;
        // Adds frame time each frame until 5 seconds have passed, for example about 300 frames at
        // 60 fps.
        while (timer < 5) {
            timer += Time.deltaTime;
            yield return null;
        }
        DeviceInfo.deviceWakeupFromSleep = false;
    }
    public void OnApplicationQuit() {
        Disconnect();
    }

    #endregion
    
    /// <summary>
    /// Shows the connecting dialog and starts the timeout. Only a response whose code matches
    /// operationCode ends the wait before the timeout fires.
    /// </summary>
    public static void WaitForResponse(OperationCodes operationCode, string logString = "")
    {   
        _isWaitingForResponse = true;
        _operationCode = operationCode;

        Debug.Log(logString + ":" + operationCode + ": waiting for response from server...");

        ProgressDialogUI.ShowProgress("label_status_connecting", true);
        SingletonCrossScene<ServerRequest>.Instance().StartCoroutine("TryToReconnectGame");
    }

    /// <summary>
    /// Same recovery as the timeout branch: disconnect, then load the connection scene.
    /// </summary>
    public static void OnCriticalError()
    {
        Disconnect();
		ApplicationWrapper.LoadLevel("ConnectionScene");
    }

    private static bool _isWaitingForResponse = false;
    
    /// <summary>
    /// Main server response handling
    /// </summary>
    private static void HandleServerResponse(AbstractResponse response) {
        // The time is stored before the LogEvent check, so even LogEvent responses keep the clock
        // in step.
        _serverTimestampUTC = response.serverTimestampUTC;

        // LogEvent operation response must not be handled
        if (response.code == OperationCodes.LogEvent) return;

        // A response with any other code leaves the wait, and its timeout, running.
        if (_isWaitingForResponse && response.code == _operationCode) {
            _isWaitingForResponse = false;
        }

        Action<AbstractResponse> callback = null;
        // The callback is removed while the lock is held but run after the lock is released, so
        // the lock is not held while it runs.
        lock(_callbacksMap) {
            if (_callbacksMap.TryGetValue(response.requestUID, out callback)) {
                Debug.Log("OnServerResponse: " + response.code + ", listener=" + callback);
                _callbacksMap.Remove(response.requestUID);
            }
        }

        // The request's own callback always runs before the general listener sees the same
        // response.
        if (callback != null) {
            callback(response);
        }

        if (_photonListener != null) {
            _photonListener.OnServerResponse(response);
        }
    }

    #region Network api

    /// <summary>
    /// Returns network state (derived from PhotonClientState), or None if not connected to server
    /// </summary>
    /// <returns>Network state or PhotonClientState.None if not connected</returns>
    public static PhotonClientState GetConnectionState() {
        return _photonClient == null ? PhotonClientState.None : _photonClient.GetState();
    }

    /// <summary>
    /// Returns server ping or 0 if unavailable
    /// </summary>
    public static int GetPing() {
        return _photonClient == null ? 0 : _photonClient.GetPing();
    }

    /// <summary>
    /// Writes the local game state to a persistent file named after the current level plus
    /// "_saved_game". CheckLocalGameCreated reads that file back on the next local start.
    /// </summary>
    public static void SaveGame() {
        if (_serverGameLogic == null) {
            Debug.LogError("Not in local game!");
            return;
        }

        Stream file = Utils.OpenPersistentFileOutput(ApplicationWrapper.loadedLevelName + "_saved_game");
        var writer = new BinaryWriter(file);
        _serverGameLogic.Save(writer);
        // Closing the BinaryWriter also closes the file stream under it.
        writer.Close();

        Debug.Log("Game saved: " + ApplicationWrapper.loadedLevelName + "_saved_game");
    }

    /// <summary>
    /// Opens the save file only to check that it exists before deleting it. A missing file is
    /// logged as an error and nothing is deleted.
    /// </summary>
    public static void DeleteSavedGame() {
        // only an offline game is saved
        if (!isOfflinePlay) return;
        Stream file = Utils.OpenPersistentFileInput(ApplicationWrapper.loadedLevelName + "_saved_game");
        if (file == null) {
            Debug.LogError("No saved game for level: " + ApplicationWrapper.loadedLevelName);
            return;
        }

        file.Close();

        Utils.DeletePersistentFile(ApplicationWrapper.loadedLevelName + "_saved_game");

        Debug.Log("Saved game deleted: " + ApplicationWrapper.loadedLevelName + "_saved_game");
    }

    public static void Disconnect() {
        if (_photonClient != null) _photonClient.Disconnect();
    }

    #endregion

    /// <summary>
    /// All three conditions must hold. StartGame is the only sender here that checks it.
    /// </summary>
    public static bool CanSendRequest() {
        return !IsPaused() && IsConnected() && IsAuthorized();
    }

    /// <summary>
    /// Runs the same pause and resume handling as a real application pause.
    /// </summary>
    public static void DebugSetPause(bool pause)
    {
        ServerRequest.Instance().OnApplicationPause(pause);
    }

    /// <summary>
    /// Does nothing if the client cannot send or no account is loaded. The chosen mates, armor and
    /// mission are written to the account first, and ReconnectGame later reads savedMissionId.
    /// </summary>
    public static void StartGame(int missionId, AccountData.PlayerUnits[] selectedMates, AccountData.ArmorType selectedArmor, bool isPvp, Action<AbstractResponse> listener) {
        if (!CanSendRequest() || account == null) {
            return;
        }

        account.selectedMates = selectedMates;
        account.selectedArmor = selectedArmor;
        account.savedMissionId = missionId;

        var request = new StartGameRequest {
            missionId = missionId,
            isPvp = isPvp,
            selectedMates = selectedMates,
            selectedArmor = selectedArmor
        };
		Execute(request, listener);
    }

    /// <summary>
    /// Sets up the local server for offline play. It builds missionData from the scene's
    /// MissionParams if none exists, and a test account if none is loaded. It then creates the game
    /// logic with two local users and loads exported command and event data plus any saved game.
    /// </summary>
    public static void CheckLocalGameCreated() {
        if (ServerRequest.isOfflinePlay == false) return;

        var instance = GameLogic.Instance();
        MissionParams mp = instance.GetComponent<MissionParams>();

        if (missionData == null) {
            missionData = new MissionData { sceneName = ApplicationWrapper.loadedLevelName };
            missionData.forcedMateId = (int) mp.forcedMateId;
            missionData.id = mp.sceneIdReadOnly;
            missionData.isMainMission = true;
            missionData.minCreepsLevel = mp.minCreepsLevel;
            missionData.maxCreepsLevel = mp.maxCreepsLevel;
        }

        // Fill test account with test heroes
        if (ServerRequest.account == null) {
            ServerRequest.account = Utils.LoadAccount();
            ServerRequest.account.selectedArmor = mp.testHeroArmor;
            var mates = new List<AccountData.PlayerUnits>();
            // mateIndex stays 0, so the second test mate is added whenever the mission's mate
            // count is above 0.
            int mateIndex = 0;
            if (mp.testMate1 > 0) mates.Add(mp.testMate1);
            if (mp.testMate2 > 0 && mateIndex < GameUtils.GetMissionMatesCount(ServerRequest.missionData)) mates.Add(mp.testMate2);
            ServerRequest.account.selectedMates = mates.ToArray();
        }

        // Create local logic
        _serverGameLogic = new ServerGameLogic(missionData, false);
        // Two users are registered, one with true and one with false. EndRegistration is called
        // before Init.
        _serverGameLogic.RegisterUser(new LocalUser(), true);
        _serverGameLogic.RegisterUser(new LocalUser(), false);
        _serverGameLogic.EndRegistration();

        // For a level named "Mission3" this reads "/Export/Mission3" and
        // "/Export/Mission3_events".
        string commandsPath = "/Export/" + ApplicationWrapper.loadedLevelName;
        Stream commandsFile = Utils.LoadBinary(commandsPath);
		Stream eventsFile = Utils.LoadBinary(commandsPath + "_events");
        Stream savedGameFile = Utils.OpenPersistentFileInput(ApplicationWrapper.loadedLevelName + "_saved_game");

        // The events and saved-game streams may be null here. The commands stream is closed below
        // without a null check.
        _serverGameLogic.Init(commandsFile, eventsFile, savedGameFile);
        randomNumber = _serverGameLogic.randomNumber;
        precalculatedChallengeRewards = _serverGameLogic.GetPrecalculatedChallengeRewards();

        commandsFile.Close();
        if(eventsFile != null) eventsFile.Close();
        if (savedGameFile != null) savedGameFile.Close();

        // The local player is always on team 0, and team humanity comes from the local logic.
        recievedTeam = 0;
        ServerRequest.recievedTeamsHumanity = _serverGameLogic.GetTeamsHumanity();
    }

    public static void SendGameReady() {
        var request = new ClientReadyRequest();
        ExecuteGameOperation(request);
    }

    public static void SendSyncGameRequest(List<SyncGameResponse.UnitInfo> unitInfoList) {
        Execute(new SyncGameRequest { units = unitInfoList }, null);
    }


    /// <summary>
    /// The action byte is 4 when reloading and 3 otherwise.
    /// </summary>
    public static void EquipCard(int cardIndex, int cardId, int equipSlot, bool reload, int unitId = -1, int[] cardsInHand = null) {
        ExecuteGameOperation(new UseCardRequest {
            cardIndex = cardIndex,
            cardId = cardId,
            equipSlot = equipSlot,
            action = reload ? (byte) 4 : (byte) 3,
            unitId = unitId,
			cardsInHand = cardsInHand
        });
    }

    /// <summary>
    /// The action byte is 1 when asMove is set and 2 otherwise. A qtePercent of -1 is the default
    /// when none is given.
    /// </summary>
    public static void UseCard(int cardIndex, int cardId, int i, int j, bool asMove = false, int qtePercent = -1, int unitId = -1, int[] cardsInHand = null) {
        ExecuteGameOperation(new UseCardRequest {
            cardIndex = cardIndex,
            targetCellI = i,
            targetCellJ = j,
            cardId = cardId,
            action = asMove ? (byte) 1 : (byte) 2,
            qtePercent = qtePercent,
            unitId = unitId,
			cardsInHand = cardsInHand
        });
    }

    /// <summary>
    /// Always sends action 1 and no QTE value, and adds the direction as an int.
    /// </summary>
    public static void UseCardAsMove(int cardIndex, int cardId, int i, int j, ServerUnit.Direction direction, int unitId = -1, int[] cardsInHand = null) {
        ExecuteGameOperation(new UseCardRequest {
            cardIndex = cardIndex,
            cardId = cardId,
            targetCellI = i,
            targetCellJ = j,
            action = 1,
            qtePercent = -1,
            moveDirection = (int) direction,
            unitId = unitId,
			cardsInHand = cardsInHand
        });
    }

    public static void SetUnitDirection(ServerUnit.Direction direction) {
        ExecuteGameOperation(new ChangeUnitDirectionRequest {
            direction = direction
        });
    }

    public static void EndTurn() {
        ExecuteGameOperation(new EndTurnRequest());
    }

    /// <summary>
    /// Game operations carry the current unitTurnIndex; other operations go straight to Execute
    /// without it.
    /// </summary>
    public static void ExecuteGameOperation(SelroVan.GameOperations.AbstractGameOperation request) {
        request.unitTurnIndex = unitTurnIndex;
        Execute(request, null);
    }

    /// <summary>
    /// LogEvent operations never register a callback, because HandleServerResponse returns before
    /// callbacks for their responses and the entry would never be removed.
    /// </summary>
    private static void Execute(AbstractOperation operation, Action<AbstractResponse> listener) {
        if (operation.operationCode != OperationCodes.LogEvent)
			LocalSetOneTimeResponseListener(listener, operation.requestUID);

        // Offline, each operation waits 1/20 s, that is 0.05 s, before LocalUpdate runs it, so
        // responses arrive on a later frame as they would over the network.
        if (isOfflinePlay) {
            _delayedRequests.Add(new DelayedRequest(operation, 1.0f / 20f));
            return;
        }

        // Online, _photonClient must already exist, which means ConnectToServer has to have been
        // called.
        _photonClient.ExecuteRequest(operation);
    }

    /// <summary>
    /// Keeps the server clock moving between responses. A frame of 0.016 s adds 16 ms, because the
    /// cast drops the fraction.
    /// </summary>
    public static void Update() {
        if (_photonClient != null) _photonClient.Update();
        _serverTimestampUTC += (long) (Time.deltaTime * 1000);
    }

    /// <summary>
    /// Counts down each queued request using RealTime.deltaTime and runs the ones whose time is up
    /// in queue order. The response is handled on the spot, so callbacks run inside this call.
    /// </summary>
    public static void LocalUpdate() {
        if (_delayedRequests.Count > 0) {
            for (int i = 0; i < _delayedRequests.Count; ++i) {
                DelayedRequest request = _delayedRequests[i];
                request.time -= RealTime.deltaTime;
                if (request.time > 0) continue;

                // The index steps back after removal so the element that shifted into slot i is
                // not skipped.
                _delayedRequests.RemoveAt(i--);

                // Have to pass through Photon layer, because it uses additional data types,
                // not supported by Dictionary<byte, object> i.e. Encoding, which is used when passing strings
                OperationRequest photonRequest = request.request.ToClientRequest();
                // The operation is rebuilt from its Photon parameters into a fresh instance, so
                // the local server sees the same deserialized values as the network path.
                AbstractOperation operation = (AbstractOperation) Activator.CreateInstance(request.request.GetType());
                Serializer.FromData((Dictionary<byte, object>) photonRequest.Parameters, operation);
                request.request = operation;

                AbstractResponse response;
                // Game operations run against the local logic while it exists. Everything else,
                // including game operations after the local logic is dropped, uses ExecuteLocal.
                if (request.request is SelroVan.GameOperations.AbstractGameOperation && _serverGameLogic != null) {
                    response = ((SelroVan.GameOperations.AbstractGameOperation) request.request).Execute(_serverGameLogic);
                } else {
                    response = request.request.ExecuteLocal();
                }

                HandleServerResponse(response);
            }
        }
    }
    
    /// <summary>
    /// A queued offline operation and the seconds left before LocalUpdate runs it.
    /// </summary>
    private class DelayedRequest
    {
        public float time = 0;
        public AbstractOperation request;

        public DelayedRequest(AbstractOperation request, float time)
        {
            this.request = request;
            this.time = time;
        }

    }

    public static void DropCards(int[] cardsToDrop) {
        var request = new DropCardsRequest {
            cardsToDrop = cardsToDrop
        };
        ExecuteGameOperation(request);
    }

    /// <summary>
    /// Empties the offline queue so stale moves do not run, deletes any offline save, then sends
    /// the abort. Offline, the abort is queued as well.
    /// </summary>
    public static void AbortGame() {
        SingletonCrossScene<AnalyticsHelper>.Instance().OnLevelAbort(!isPvp);
        _delayedRequests.Clear();        
        DeleteSavedGame();
        ExecuteGameOperation(new AbortGameRequest());
    }

    /// <summary>
    /// Same as AbortGame except that the saved game is kept.
    /// </summary>
    public static void RestartGame() {
        SingletonCrossScene<AnalyticsHelper>.Instance().OnLevelRestart(!isPvp);
        _delayedRequests.Clear();
        ExecuteGameOperation(new RestartGameRequest());
    }

    public static void ReviveMainHero() {
        ExecuteGameOperation(new ReviveMainHeroRequest());
    }

    /// <summary>
    /// Drops the local logic. Game operations after this go through ExecuteLocal in LocalUpdate.
    /// </summary>
    public static void OnGameAborted() {
        if (_serverGameLogic != null) {
            _serverGameLogic.AbortGame();
            _serverGameLogic = null;
        }
    }

    /// <summary>
    /// Disposes the local logic the same way as an abort, then reloads the current level.
    /// CheckLocalGameCreated can then build a new game.
    /// </summary>
    public static void OnGameRestarted() {
        if (_serverGameLogic != null) {
            _serverGameLogic.AbortGame();
            _serverGameLogic = null;
        }
        SceneLoaderLogic.LoadScene(ApplicationWrapper.loadedLevelName);
    }

    public static void OnArenaGameEnded() {
        if (_serverGameLogic != null) {
            _serverGameLogic.EndArenaGame();
        }
    }

    /// <summary>
    /// Needs local logic created by CheckLocalGameCreated; it throws if _serverGameLogic is null.
    /// </summary>
    public static void OnGameReady() {
        _serverGameLogic.Start();
    }

    /// <summary>
    /// Like OnGameReady, this assumes the local logic exists.
    /// </summary>
    public static void OnMainHeroRevived() {
        _serverGameLogic.ReviveHero();
    }

    public static bool IsConnected() {
        return _photonClient != null && _photonClient.IsConnected();
    }

    public static bool IsAuthorized() {
        return _photonClient != null && _photonClient.IsAuthorized();
    }

    /// <summary>
    /// Connects to specified server, then waits for connected or connection_error event
    /// </summary>
    /// <param name="connectionString">Server address, get from ConnectConfig</param>
    public static void ConnectToServer(string connectionString, IPhotonListener listener, bool isTcp) {
        if (_photonClient == null) {
            _photonClient = new PhotonClient();
            _photonClient.SetListener(Instance());
        }

        SetPhotonListener(listener);
        _photonClient.Connect(connectionString, isTcp);

        if (_updaterThread == null) {
            _updaterThread = new Thread(RunPhotonUpdateLoop);
            _updaterThread.Priority = System.Threading.ThreadPriority.Highest;
            _updaterThread.Start();
        }
    }

    /// <summary>
    /// Services the client about every 50 ms on its own thread. An exception thrown while sleeping
    /// is ignored, so the loop keeps running.
    /// </summary>
    private static void RunPhotonUpdateLoop() {
        while (true) {
            try {
                Thread.Sleep(50);
            } catch (Exception) {
            }
            if (_photonClient != null) _photonClient.Service();
        }
    }

    public static void Login(string login, string deviceId, bool tutorialStarting) {
        var request = new LoginRequest {
            login = login,
            deviceId = deviceId,
            isTutorialStarting = tutorialStarting,
			clientVersion = "1.2.4"
        };
        Execute(request, null);
    }

    public static void Authorize(string login, string deviceId, string userName, bool isReconnecting) {
        // A fresh authorization stamps the current time. A reconnect resends the stamp from the
        // last fresh one.
        if (!isReconnecting) _lastAuthorizationTime = GameUtils.CurrentTime();
        var request = new AuthorizationRequest() {
            login = login, 
            deviceId = deviceId, 
            userName = userName, 
            isRecconecting = isReconnecting, 
            lastAuthorizationTime = _lastAuthorizationTime, 
            deviceModel = SystemInfo.deviceModel +
                "[graphicsDeviceName: " + SystemInfo.graphicsDeviceName + ";" +
                " graphicsDeviceVendor: " + SystemInfo.graphicsDeviceVendor + ";" +
                " graphicsDeviceVersion: " + SystemInfo.graphicsDeviceVersion + ";" +
                " graphicsMemorySize: " + SystemInfo.graphicsMemorySize + ";" +
                " operatingSystem: " + SystemInfo.operatingSystem + ";" +
                " processorCount: " + SystemInfo.processorCount + ";" +
                " processorType: " + SystemInfo.processorType + ";" +
                " systemMemorySize: " + SystemInfo.systemMemorySize + ";" +
                " maxTextureSize: " + SystemInfo.maxTextureSize + ";" +
                " buildType:" + BuildSettings.Instance.BuildType + "]",
            provider = Utils.GetPlatformProvider(),
            buildType = BuildSettings.Instance.BuildType
        };
    	// Game data must be loaded before its hashes are attached to the request.
    	GameDataManager.CheckDataIsLoaded();
    	request.dataHashes = GameDataManager.GetDataHashes();
        Execute(request, null);
    }

    /// <summary>
    /// With null, server events and state changes are dropped, but one-time callbacks still fire.
    /// </summary>
    public static void SetPhotonListener(IPhotonListener listener) {
        _photonListener = listener;
    }

    public static void ModifyDeck(AccountData.ArmorType armorType, Dictionary<int, int> deckCards) {
        var request = new ModifyDeckRequest() {
            armorType = armorType,
            deckCards = deckCards
        };
        Execute(request, null);
    }

    public static void UnlockUpgradeSlot(int slotIndex, UpgradeData.TargetType targetType, int upgradeId) {
        var request = new UnlockUpgradeSlotRequest() {
            slotIndex = slotIndex,
            targetType = targetType,
            upgradeId = upgradeId
        };
        Execute(request, null);
    }

    public static void ApplyUpgrades(int[] upgradesIds) {
        var request = new SelectUpgradesRequest() {
            upgradesIds = upgradesIds
        };
        Execute(request, null);
    }

    public static void DisassembleCard(int cardId, int cardsCount) {
        var request = new DisassembleCardRequest() {
            cardId = cardId,
            count = cardsCount
        };
        Execute(request, null);
    }

    public static void UpgradeCard(int cardId, int upgradesCount) {
        var request = new UpgradeCardsRequest() {
            cardId = cardId,
            count = upgradesCount
        };
        Execute(request, null);
    }

    public static void CraftCard(AccountUtils.CraftLevel craftLevel, bool useCraftEnhancer, Action<AbstractResponse> listener) {
        var request = new CraftCardRequest() {
            craftLevel = craftLevel,
            useCraftEnhancer = useCraftEnhancer
        };
        Execute(request, listener);
    }

    public static void OpenBooster(Action<AbstractResponse> listener) {
        var request = new OpenBoosterRequest();
        Execute(request, listener);
    }

    /// <summary>
    /// This overload sends a single receipt string; the one below sends a JSON payload with its
    /// signature.
    /// </summary>
    public static void PurchaseCash(InappData.Product pack, string receipt, Action<AbstractResponse> listener) {
        var request = new PurchaseCashRequest() {
            selectedProduct = pack,
            receipt = receipt
        };
        Execute(request, listener);
    }

    public static void PurchaseCash(InappData.Product pack, string json, string signature, Action<AbstractResponse> listener) {
        var request = new PurchaseCashRequest() {
            selectedProduct = pack,
            json = json,
            signature = signature
        };
        Execute(request, listener);
    }

    public static void UnlockArmor(AccountData.ArmorType armorType) {
        var request = new UnlockArmorRequest() {
            armorType = armorType
        };
        Execute(request, null);
    }

    public static void UnlockAddon(Action<AbstractResponse> listener) {
        var request = new UnlockAddonRequest();
        Execute(request, listener);
    }

    /// <summary>
    /// Needs a loaded account. missionData is restored from the mission id that StartGame saved.
    /// </summary>
    public static void ReconnectGame() {
        missionData = AbstractDB<MissionsDB, MissionData>.Get(account.savedMissionId);
        var request = new ReconnectGameRequest();
        Execute(request, null);
    }

    /// <summary>
    /// The mate's rest time is reset, the price is charged and the account is saved locally before
    /// the request is sent.
    /// </summary>
    public static void FinishMateRest(AccountData.PlayerUnits mate, int[] price) {
        AccountData.MateConfig mc = account.GetMateData(mate);
        mc.timeWhenRested = 0;

		account.ChargeCash(price, AccountUtils.CashOperationType.FinishMateRest);
        Utils.SaveAccount();

        var request = new FinishMateRestRequest() {
            mate = mate,
            userPrice = price // Just for check that we are on the same page
        };
        Execute(request, null);
    }

    public static void ConvertCash(ConvertCashRequest.CashConversionPack pack) {
        var request = new ConvertCashRequest() {
            conversionPack = pack
        };
        Execute(request, null);
    }

    public static void UpgradeMate(AccountData.Mate mate, int upgradeId) {
        var request = new UpgradeMateRequest() {
            mate = mate,
            upgradeId = upgradeId
        };
        Execute(request, null);
    }

    public static void RedeemPromoCode(string promoCode, Action<AbstractResponse> listener) {
        var request = new RedeemPromoCodeRequest() {
            promoCode = promoCode
        };
        Execute(request, listener);
    }

    /// <summary>
    /// Facebook wins if both flags are set. If neither is set, nothing is sent and the listener
    /// never fires.
    /// </summary>
    public static void RedeemPromoSite(bool facebook, bool twitter, Action<AbstractResponse> listener) {
        if (facebook) {
            var request = new RedeemPromoCodeRequest() {
                promoType = RedeemPromoCodeRequest.PromoType.Facebook
            };
            Execute(request, listener);
        } else if (twitter) {
            var request = new RedeemPromoCodeRequest() {
                promoType = RedeemPromoCodeRequest.PromoType.Twitter
            };
            Execute(request, listener);
        }
    }

    public static void GetDailyReward(Action<AbstractResponse> listener) {
        var request = new GetDailyRewardRequest();
        Execute(request, listener);
    }
    
    public static void AbortMatchMaking(bool playWithBot, Action<AbstractResponse> listener) {
        Execute(new AbortMatchMakingRequest {playWithBot = playWithBot}, listener);
    }

    /// <summary>
    /// Only sent during PvP, and stamped with the current client time.
    /// </summary>
    public static void PlayerReadyForTurn() {
        if (!isPvp) return;

        Execute(new PlayerReadyForTurn(GameUtils.CurrentTime()), null);
    }

    /// <summary>
    /// Only sent during PvP.
    /// </summary>
    public static void ReserveQteTime() {
        if (!isPvp) return;

        Execute(new ReserveQteTimeRequest(), null);
    }

    public static void UpdateLegendaryPlace() {
        // Skipped without an account, or when the rating is below the first PvP group's
        // requirement. For example, with a requirement of 2000, a rating of 1999 sends nothing.
        if (ServerRequest.account == null || ServerRequest.account.pvpRating < AbstractDB<PvpGroupsDB, PvpGroupData>.Get(0).requiredRating) return;
        var request = new UpdateLegendaryPlaceRequest();
        // The response is cast to UpdateLegendaryPlaceResponse, and its place is stored on the
        // account.
        var listener = new Action<AbstractResponse>(response => {
            ServerRequest.account.legendaryLadderPlace = (response as UpdateLegendaryPlaceResponse).legendaryPlace;
        });
        Execute(request, listener);
    }

    /// <summary>
    /// Sends the platform provider, so the server can answer with discounts for this client's
    /// store.
    /// </summary>
    public static void UpdateDiscounts(Action<AbstractResponse> listener) {
        var request = new UpdateDiscountsRequest() {
            clientStore = Utils.GetPlatformProvider()
        };
        Execute(request, listener);
    }

    public static void RequestSuggestions(Action<AbstractResponse> listener) {
        var request = new ReceiveSuggestionRequest();
        Execute(request, listener);
    }

    public static void ReportShowedSuggestion(string strId, Action<AbstractResponse> listener) {
        var request = new ShowSuggestionRequest {
            strId = strId
        };
        Execute(request, listener);
    }
    
    public static void MarkSuggestionAsCompleted(string strId, Action<AbstractResponse> listener) {
        var request = new MarkSuggestionAsCompletedRequest {
            strId = strId
        };
        Execute(request, listener);
    }

    /// <summary>
    /// No callback is registered, and its response is ignored in HandleServerResponse except for
    /// the server time.
    /// </summary>
    public static void LogEvent(string eventName, Dictionary<string, string> parameters) {
        var request = new LogEventRequest {
            eventName = eventName,
            parameters = parameters
        };
        Execute(request, null);
    }

    public static void RequestInfoEvents(Action<AbstractResponse> listener) {
        var request = new InfoEventsRequest();
        Execute(request, listener);
    }

    public static void RequestADV(bool isPvp, bool isUserWin, Action<AbstractResponse> listener) {
        Execute(new ReceiveADVRequest {isPvp = isPvp, isUserWin = isUserWin}, listener);
    }

    public static void RequestUserCooldowns(Action<AbstractResponse> listener) {
        var request = new GetCoolDownRequest();
        Execute(request, listener);
    }
    public static void StartCooldown(string key, Action<AbstractResponse> listener) {
        Execute(new StartCoolDownRequest{key = key}, listener);
    }


    /// <summary>
    /// Only price[0] is sent, but the whole array is charged locally before sending. price must
    /// have at least one element.
    /// </summary>
    public static void FinishCooldown(string key, int[] price, Action<AbstractResponse> listener) {
        var request = new FinishCoolDownRequest();
        request.key = key;
        request.price = price[0];
        account.ChargeCash(price, AccountUtils.CashOperationType.FinishCoolDown);
        Execute(request, listener);
    }
    
    public static void EndArenaGame() {
        var request = new EndArenaGameRequest();
        Execute(request, null);
    }
    public static void RequestRewardedVideo(Action<AbstractResponse> listener) {
        var request = new RewardedVideoRequest();
        Execute(request, listener);
    }
    public static void RequestRewardedVideoWatched(Action<AbstractResponse> listener) {
        var request = new RewardedVideoRequest { action = RewardedVideoRequest.Action.NotifyOneVideoWatched };
        Execute(request, listener);
    }

    /// <summary>
    /// Asks for a single rating column, the counter for ratingId.
    /// </summary>
    public static void RequestPlayerRatingByRatingId(int ratingId, Action<AbstractResponse> listener) {
        var request = new GetRatingByCounterRequest();
        var column = new RatingColumn { counterId = ratingId };
        request.columns = new List<RatingColumn>();
        request.columns.Add(column);
        Execute(request, listener);
    }

    /// <summary>
    /// Sends one increment of delta to the counter for ratingId.
    /// </summary>
    public static void IncrementPlayerRating(int ratingId, int delta, Action<AbstractResponse> listener) {
        var request = new IncrementRatingCounterRequest();
        var increment = new RatingCounterIncrement { counterId = ratingId, delta = delta };
        request.increments = new List<RatingCounterIncrement>();
        request.increments.Add(increment);
        Execute(request, listener);
    }

    /// <summary>
    /// Only RND has a value, randomNumber; every other parameter gives 0.
    /// </summary>
    public static int GetLevelSpecialParameter(LevelData.SpecialParameters p) {
        if (p == LevelData.SpecialParameters.RND) return randomNumber;
        return 0;
    }
}
