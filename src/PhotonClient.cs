/*
 * Client side of a Photon connection: opens the peer, sends operations, and turns peer callbacks
 * into listener notifications, scene loads and Google Play achievement reports. Peer callbacks are
 * queued under a lock, except the response to a reconnecting Authorize, and Update runs one queued
 * action per call; Service must be called to pump the peer so those callbacks fire. A request
 * issued while offline or mid-reconnect is parked and replayed after a reconnecting Authorize is
 * answered. ProtocolConverter unpacks messages carried as serialized bytes in one event parameter
 * and maps request UIDs back to operation codes.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using WarhammerCommon.Protocol;
using WarhammerCommon.Protocol.Responses;
using SelroVan;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.Operations;
using SelroVan.Utils;
using GooglePlayGames;

public class PhotonClient : IPhotonPeerListener
{
	/// <summary>
	/// Current connection phase; changed through SetState, except the direct write in HandleEvent,
	/// which skips the listener.
	/// </summary>
	private PhotonClientState _state;
	private PhotonPeer _peer;
	private IPhotonListener _listener;
	/// <summary>
	/// Set by Disconnect so the next terminal status is reported as Disconnected instead of
	/// ConnectionError.
	/// </summary>
	private bool _disconnectedByRequest = false;
	/// <summary>
	/// Work handed from peer callbacks to Update, run in arrival order; every access locks on the
	/// queue itself.
	/// </summary>
	private Queue<Action> _actionsStack;
	/// <summary>
	/// Server message waiting for a free MessageBox; Update retries it on each call until it is
	/// shown.
	/// </summary>
	private MessageFromServerEvent _messageFromServer;
	private bool _isReconnecting; // means recieved AuthorizeResponse and trying to retrieve connection state(MatchStates)
	/// <summary>
	/// Last request sent other than Login or Authorize, kept for resending on SendError and cleared
	/// by any response.
	/// </summary>
	private AbstractOperation _lastRequest;
	/// <summary>
	/// Resends of _lastRequest since the last response; HandleStatusChanged caps it at 3.
	/// </summary>
	private int _sendRequestAttempts;
	private AbstractOperation _failedRequest; // the request we're going to reconnect with
	/// <summary>
	/// Set when an operation fails, so ConnectionScene loads once the resulting disconnect status
	/// is handled.
	/// </summary>
	private bool _shouldLoadConnectionScene = false;

	public PhotonClient()
	{
		_actionsStack = new Queue<Action>();
		// A TCP peer exists from construction, so Disconnect, Service and GetPing have a peer
		// before Connect; DisconnectTimeout is in milliseconds, 10,000 here.
		_peer = new PhotonPeer(this, ConnectionProtocol.Tcp);
		_peer.DisconnectTimeout = 10 * 1000;
	}

	public void SetListener(IPhotonListener listener)
	{
		_listener = listener;
	}

	public void Connect(string serverAdress, bool isTcp)
	{
		// Connecting is asynchronous: success arrives later as StatusCode.Connect in
		// HandleStatusChanged. When already Connected or Authorized, no new peer is made.
		if (_state == PhotonClientState.Connected || _state == PhotonClientState.Authorized)
		{
			return;
		}

		if (string.IsNullOrEmpty(serverAdress))
		{
			UnityEngine.Debug.LogError("Invalid server adress: " + serverAdress);
			SetState(PhotonClientState.ConnectionError);
			return;
		}

		try
		{
			SetState(PhotonClientState.Connecting);
			UnityEngine.Debug.Log("Server adress: " + serverAdress + ", isTCP:" + isTcp);

			// A fresh peer per attempt drops the old one's state; the protocol also picks the
			// application name: TCP goes to WarhammerLoginServer, UDP to SelroVan.
			_peer = new PhotonPeer(this, isTcp ? ConnectionProtocol.Tcp : ConnectionProtocol.Udp);
			_peer.DisconnectTimeout = 10 * 1000;
			// Redundant setting but must be this way due to Photon API
			_peer.ChannelCount = 1;

			_peer.Connect(serverAdress, isTcp ? "WarhammerLoginServer" : "SelroVan");
		}
		catch (Exception e)
		{
			// A throw from peer creation or Connect ends in ConnectionError instead of propagating
			// to the caller.
			UnityEngine.Debug.LogError(e);
			SetState(PhotonClientState.ConnectionError);
		}
	}

	public void ExecuteRequest(AbstractOperation request)
	{
		// The flag goes in OpCustom's last argument, which in PhotonPeer is the encryption flag;
		// every request is sent reliably on channel 0, and only Login and Authorize are encrypted.
		bool reliableDelivery = request.operationCode == OperationCodes.Login || request.operationCode == OperationCodes.Authorize;

		if (_isReconnecting || !IsConnected())
		{
			// The first request while offline or reconnecting is parked for replay; a second one,
			// with one already parked, is dropped, ends the reconnect and disconnects.
			if (_failedRequest == null)
			{
				_failedRequest = request;
			}
			else
			{
				_isReconnecting = false;
				Disconnect();	
			}
				
			return;
		}

		if (request.operationCode == OperationCodes.Authorize)
		{
			// Это переподключение, не вываливает ошибку на менюшке
			AuthorizationRequest authorizeRequest = (AuthorizationRequest) request;
			if (authorizeRequest.isRecconecting)
			{
				// A reconnecting Authorize tells the server whether the lobby shows the PvP search
				// screen so matchmaking can resume, and marks the client reconnecting until the
				// response; a fresh Authorize forgets any remembered or parked request.
				authorizeRequest.continueMatchMaking = SingletonOneScene<LobbyUI>.IsExists() && SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName().Equals(SingletonOneScene<LobbyUI>.Instance().screenPvpSearch.name);
				_isReconnecting = true;
			}
			else
			{
				_lastRequest = null;
				_failedRequest = null;
			}
		}

		OperationRequest opRequest = ProtocolConverter.BeforeSendRequest(request);

		_peer.OpCustom(opRequest, true, 0, reliableDelivery);

		if (!reliableDelivery)
		{
			// Login and Authorize are never kept for resend.
			_lastRequest = request;
		}
	}

	public bool IsConnected()
	{
		// EncryptionEstablished counts as connected, so requests can go out before Authorize
		// succeeds.
		return _state == PhotonClientState.Connected || _state == PhotonClientState.EncryptionEstablished || _state == PhotonClientState.Authorized;
	}

	public void Disconnect()
	{
		// The peer reports the disconnect later through OnStatusChanged; the flag makes that
		// report count as requested.
		_disconnectedByRequest = true;
		_peer.Disconnect();
	}

	public void OnEvent(EventData data)
	{
		// Messages packed under the byte payload are unpacked: responses go to OnOperationResponse
		// and are not queued as events, other messages become EventData; events without the
		// payload are queued unchanged.
		IMessage message = ProtocolConverter.GetMessage(data);
		if (message != null)
		{
			if (message is IResponse)
			{
				data = null;
				OperationResponse response = ProtocolConverter.ConvertResponse((IResponse)message);
				OnOperationResponse(response);
			}
			else
			{
				data = ProtocolConverter.ConvertEvent((IEvent)message);
			}
		} 

		if (data != null)
			lock (_actionsStack) 
			{

			// The lambda captures data, so the queued handler sees the converted or the original
			// event.
			_actionsStack.Enqueue(() => 
			                      {
				HandleEvent(data);
			});
		}
	}

	private void HandleEvent(EventData data)
	{
		AbstractEvent awhEvent = (AbstractEvent)Serializer.DeserializeValue(typeof(AbstractEvent), data.Parameters);
		if (awhEvent.id == EventId.None)
		{
			// An event with id None writes the state directly, so the listener gets no state
			// notification, then flags the account for clearing and reloads ConnectionScene.
			_state = PhotonClientState.EncryptionEstablished;

			ConnectionLogic.shouldClearAccount = true;

			ApplicationWrapper.LoadLevel("ConnectionScene");
			return;
		}
		else if (awhEvent.id == EventId.GameReady)
		{
			GameReadyEvent e = (GameReadyEvent) awhEvent;
			// Game data is stored first so either the lobby or the mission scene loaded from the
			// looked-up mission can read it.
			HandleGameReadyEvent(e);
			if (SingletonOneScene<LobbyLogic>.IsExists())
			{
				SingletonOneScene<LobbyLogic>.Instance().OnGameReady(e);
			}
			else
			{
				SceneLoaderLogic.LoadScene(ServerRequest.missionData.sceneName);
			}

			return;
		}
		else if (awhEvent.id == EventId.AchievementEvent)
		{
			HandleAchievementEvent((AchievementEvent)awhEvent);
			return;
		}
		else if(awhEvent.id == EventId.MessageFromServer)
		{
			UnityEngine.Debug.Log("MessageFromServer received: type=" + ((MessageFromServerEvent)awhEvent).messageType + ", data=" + ((MessageFromServerEvent)awhEvent).data);
			// Server messages are shown and then still passed to the listener below.
			ShowServerMessage((MessageFromServerEvent) awhEvent);
		}

		if (_listener == null)
		{
			UnityEngine.Debug.LogError("PhotonClient: no listener to handle server event: " + awhEvent.id);
			return;
		}
		_listener.OnServerEvent(awhEvent);
	}

	// Отбиваем ивенты ачивок в зависимости от платформы.
	void HandleAchievementEvent(AchievementEvent e)
	{
		// Achievement events are sent to Google Play only when it is signed in; otherwise nothing
		// is reported.
		if (PlayGamesPlatform.Instance.IsAuthenticated())
		{
			HandleAchievementEventGooglePlay(e);
		}
	}

	
	void HandleAchievementEventGooglePlay(AchievementEvent e)
	{
		// One-step achievements (maxProgress 1) are reported as 100 percent; others are
		// incremented by the delta, e.g. old 3 and new 5 give an increment of 2.
		foreach(AchievementState achievementState in e.achievements)
		{
			string achievementId = achievementState.strId;
			string sku = AchievementsByStoreDB.TryGetSku(achievementId, Store.GooglePlay);

			if (string.IsNullOrEmpty(sku))
			{
				UnityEngine.Debug.LogError(String.Format("Can't find achievement [{0}] in GooglePlay", achievementState.strId));
				// An achievement without a Google Play mapping is logged and skipped; the rest of
				// the list still goes through.
				continue;
			}
			if (achievementState.maxProgress == 1)
			{
				PlayGamesPlatform.Instance.ReportProgress(sku, 100.0f, (bool success) =>
				{
					OnGooglePlayAchiementCallback(success, achievementId, sku, false);
				});
			}
			else
			{
				int incValue = achievementState.newProgress - achievementState.oldProgress;
				PlayGamesPlatform.Instance.IncrementAchievement(sku, incValue, (bool success) =>
				{
					OnGooglePlayAchiementCallback(success, achievementId, sku, true);
				});
			}
		}
	}

	private void OnGooglePlayAchiementCallback(bool success, string achievementId, string sku, bool isIncremental)
	{
		if (success)
		{
			// After Google Play confirms, the value it now holds (current steps, or 1/0 for
			// unlocked) goes to the server through ExecuteRequest, so it is parked like any
			// request when offline.
			int value = isIncremental ? PlayGamesPlatform.Instance.GetAchievement(sku).CurrentSteps
									  : PlayGamesPlatform.Instance.GetAchievement(sku).IsUnlocked ? 1 : 0;

			ExecuteRequest(new ReceiveAchievementRequest() { strId = achievementId, newValue = value});
			UnityEngine.Debug.Log(string.Format("Player set value [{0}] to achievement [{1}]", value, achievementId));
		}
		else
		{
			UnityEngine.Debug.LogWarning(String.Format("GooglePlay return failure on achievement [{0}] increment", achievementId));
		}
	}

	public static void HandleGameReadyEvent(GameReadyEvent gameReady)
	{
		// Copies GameReady data into ServerRequest statics; isPvp is only set to true here, so a
		// null opponent leaves any earlier value.
		ServerRequest.recievedTeam = gameReady.team;
		ServerRequest.recievedTeamsHumanity = gameReady.teamsHumanity;
		ServerRequest.missionData = MissionsDB.Get(gameReady.missionId);
		ServerRequest.opponentData = gameReady.opponentData;
		ServerRequest.randomNumber = gameReady.randomNumber;
		ServerRequest.precalculatedChallengeRewards = gameReady.precalculatedChallengeRewards;

		if (gameReady.opponentData != null)
		{
			ServerRequest.isPvp = true;
		}

		UnityEngine.Debug.LogWarning("HandleGameReadyEvent. ServerRequest.opponentData=" + ServerRequest.opponentData);
	}

	private void ShowServerMessage(MessageFromServerEvent e)
	{
		// Deferred when no MessageBox exists or one is already showing; Update calls this again on
		// each run until it shows.
		if (!MessageBox.IsExists() || MessageBox.IsShowing())
		{
			_messageFromServer = e;
			return;
		}

		_messageFromServer = null;

		string msg;
		// Maintenance messages are localised with the event data and reported to analytics;
		// unknown types are shown as a raw debug line.
		switch (e.messageType)
		{
			case MessageFromServerEvent.MessageType.ServerMaintenance:
				msg = LocalizationUtils.LocalizeText("server_message_maintenance_soon", e.data);
				SingletonCrossScene<AnalyticsHelper>.Instance().OnReceiveServerMaintenanceMessage();
				break;
			case MessageFromServerEvent.MessageType.SystemMessage:
				msg = e.systemMessage;
				break;
			default:
				msg = "Unhandled server message: " + e.messageType + ", data=" + e.data + ", systemMessage=" + e.systemMessage;
				UnityEngine.Debug.LogError(msg);
				break;
		}
		MessageBox.ShowMessage(false, msg, "button_ok", null, null, null, null, null);
		UnityEngine.Debug.Log("ServerMessage: type=" + e.messageType + ", data=" + e.data);
	}

	public void OnOperationResponse(OperationResponse response)
	{
		// Any response clears the resend bookkeeping. The response to a reconnecting Authorize is
		// handled right here and never reaches the listener; every other response is queued for
		// Update.
		_lastRequest = null;
		_sendRequestAttempts = 0;

		if (_isReconnecting && (OperationCodes) response.OperationCode == OperationCodes.Authorize)
		{
			_isReconnecting = false;
			// Unless the server could not restore the game, the parked request is replayed.
			if (response.ReturnCode == (int) ErrorCodes.COULD_NOT_RESTORE_GAME)
			{
				_failedRequest = null;
			}
			else if (_failedRequest != null)
			{
				AbstractOperation oldFailedRequest = _failedRequest;
				// Clearing _failedRequest before the replay lets ExecuteRequest park it again if
				// still offline instead of disconnecting.
				_failedRequest = null;
				ExecuteRequest(oldFailedRequest);
			}

			AuthorizationResponse authResponse = (AuthorizationResponse) CreateOperationResponse(response);
			return;
		}

		lock (_actionsStack)
		{
			_actionsStack.Enqueue(() =>
				{
					HandleOperationResponse(response);
				});
		}
	}

	private void HandleOperationResponse(OperationResponse response)
	{
		// Any non-OK return code is fatal: the one-time response listener is cleared, the peer
		// disconnects, and ConnectionScene loads once the disconnect status is handled.
		if (response.ReturnCode != (int) ErrorCodes.OK)
		{
			ServerRequest.ClearOneTimeResponseListener();
			UnityEngine.Debug.LogError("Operation " + (OperationCodes) response.OperationCode + " failed: " + response.DebugMessage);
			_shouldLoadConnectionScene = true;
			Disconnect();
			return;
		}
		if ((OperationCodes) response.OperationCode == OperationCodes.Authorize)
		{
			// A successful Authorize sets Authorized before the listener sees the response.
			SetState(PhotonClientState.Authorized);
		}
		try
		{
			AbstractResponse convertedResponse = CreateOperationResponse(response);
			_listener.OnServerResponse(convertedResponse);

		}
		catch (Exception e)
		{
			// A throw while converting or inside the listener takes the same fatal path.
			UnityEngine.Debug.LogError(e);
			_shouldLoadConnectionScene = true;
			Disconnect();
		}
	}

	private AbstractResponse CreateOperationResponse(OperationResponse response)
	{
		AbstractResponse operationResponse;
		// Picks the concrete response type from the operation code, falling back to a plain
		// AbstractResponse; PurchaseCash is the one case built with its code passed in.
		switch ((OperationCodes) response.OperationCode)
		{
			case OperationCodes.AbortMatchMaking:
				operationResponse = new AbortMatchMakingResponse();
				break;
			case OperationCodes.Authorize:
				operationResponse = new AuthorizationResponse();
				break;
			case OperationCodes.CraftCards:
				operationResponse = new CraftCardResponse();
				break;
			case OperationCodes.DropCards:
				operationResponse = new DropCardsResponse();
				break;
			case OperationCodes.GetDailyReward:
				operationResponse = new GetDailyRewardResponse();
				break;
			case OperationCodes.Login:
				operationResponse = new LoginResponse();
				break;
			case OperationCodes.OpenBooster:
				operationResponse = new OpenBoosterResponse();
				break;
			case OperationCodes.PurchaseCash:
				operationResponse = new PaidOperationResponse((OperationCodes) response.OperationCode);
				break;
			case OperationCodes.ReconnectGame:
				operationResponse = new ReconnectGameResponse();
				break;
			case OperationCodes.RedeemPromoCode:
				operationResponse = new RedeemPromoCodeResponse();
				break;
			case OperationCodes.UpdateLegendaryPlace:
				operationResponse = new UpdateLegendaryPlaceResponse();
				break;
			case OperationCodes.UseCard:
				operationResponse = new UseCardResponse();
				break;
			case OperationCodes.UpdateDiscounts:
				operationResponse = new UpdateDiscountsResponse();
				break;
			case OperationCodes.ReceiveSuggestion:
				operationResponse = new ReceiveSuggestionResponse();
				break;
			case OperationCodes.InfoEvents:
				operationResponse = new InfoEventsResponse();
					break;
			case OperationCodes.UnlockAddon:
				operationResponse = new UnlockAddonResponse();
				break;
			case OperationCodes.SyncGame:
				operationResponse = new SyncGameResponse();
				break;
			case OperationCodes.PlayerReadyForTurn:
				operationResponse = new PlayerReadyForTurnResponse();
				break;
			case OperationCodes.ReceiveADV:
				operationResponse = new ReceiveADVResponse();
				break;
			case OperationCodes.GetCoolDown:
				operationResponse = new GetCoolDownResponse();
				break;
			case OperationCodes.RewardedVideo:
				operationResponse = new RewardedVideoResponse();
				break;
			default:
				operationResponse = new AbstractResponse((OperationCodes) response.OperationCode);
				break;
		}

		// A missing or empty parameter table leaves the response with its constructor values.
		if (response.Parameters != null && response.Parameters.Count > 0)
		{
			Serializer.FromData(response.Parameters, operationResponse);
		}
		return operationResponse;
	}

	public void DebugReturn(DebugLevel level, string message)
	{
		// Every Photon debug message, whatever its level, is logged as a warning.
		UnityEngine.Debug.LogWarning("DebugReturn: " + message);
	}

	public void OnStatusChanged(StatusCode statusCode)
	{
		UnityEngine.Debug.Log("PhotonClient.OnStatusChanged: " + statusCode);
		// Status handling is deferred to Update like events and responses.
		lock (_actionsStack)
		{
			_actionsStack.Enqueue(() =>
				{
					HandleStatusChanged(statusCode);
				});
		}
	}

	private void HandleStatusChanged(StatusCode statusCode)
	{
		UnityEngine.Debug.Log("PhotonClient status changed: " + statusCode);
		if (statusCode == StatusCode.Connect)
		{
			// Connect moves to Connected and starts the key exchange, whose end arrives as
			// EncryptionEstablished; queue warnings are only logged.
			SetState(PhotonClientState.Connected);
			_peer.EstablishEncryption();
		}
		else if (statusCode == StatusCode.EncryptionEstablished)
		{
			SetState(PhotonClientState.EncryptionEstablished);
		}
		else if (statusCode == StatusCode.QueueIncomingReliableWarning 
			|| statusCode == StatusCode.QueueIncomingUnreliableWarning 
			|| statusCode == StatusCode.QueueOutgoingAcksWarning 
			|| statusCode == StatusCode.QueueOutgoingReliableWarning 
			|| statusCode == StatusCode.QueueOutgoingUnreliableWarning
			|| statusCode == StatusCode.QueueSentWarning)
		{
			UnityEngine.Debug.LogWarning("Photon warning recieved: " + statusCode);
		}
		else if (statusCode == StatusCode.SendError && _lastRequest != null && _sendRequestAttempts < 3)
		{
			// resend message (temp hkeck)
			if (_lastRequest != null)
			{
				// Up to 3 resends per request: the next SendError, with attempts at 3, falls to
				// the error branch below; any response resets the count.
				_sendRequestAttempts++;
				ExecuteRequest(_lastRequest);
			}
		}
		else
		{
			// Any other status is terminal: the request in flight becomes the parked request for
			// replay after reconnect.
			if (_lastRequest != null)
			{
				_failedRequest = _lastRequest;
				_lastRequest = null;
			}

			bool reportsStateChanged = false;
			PhotonClientState prevState = _state;

			// A requested disconnect becomes Disconnected without analytics; otherwise
			// ConnectionError is set and reported with the previous state, except a Disconnect
			// status arriving when ConnectionError is already set, so one loss is reported once.
			if (_disconnectedByRequest)
			{
				SetState(PhotonClientState.Disconnected);
				_disconnectedByRequest = false;	
			}
			else if (statusCode != StatusCode.Disconnect || _state != PhotonClientState.ConnectionError)
			{
				AnalyticsHelper.isConnectionLostHandled = false;
				reportsStateChanged = true;
				SetState(PhotonClientState.ConnectionError);
			}
			if (reportsStateChanged)
			{
				SingletonCrossScene<AnalyticsHelper>.Instance().OnConnectionLost(statusCode.ToString(), prevState.ToString());
			}
			// The scene load flagged by a failed operation happens here, once, and not when
			// ConnectionScene is already loaded.
			if (_shouldLoadConnectionScene && ApplicationWrapper.loadedLevelName != "ConnectionScene")
			{
				_shouldLoadConnectionScene = false;
				ApplicationWrapper.LoadLevel("ConnectionScene");
			}
		}
	}

	private void SetState(PhotonClientState state)
	{
		// Repeats are ignored, so the listener hears each change once; ConnectionError is also
		// logged as an error.
		if (state == _state)
		{
			return;
		}
		_state = state;

        if (state == PhotonClientState.ConnectionError)
        {
            UnityEngine.Debug.LogError("Connection state: " + state);
        }

		if (_listener == null)
		{
			UnityEngine.Debug.LogError("PhotonClient: no listener to handle status change: " + state);
			return;
		}
		_listener.OnPhotonStateChanged(_state);
	}

	public void Service()
	{
		// Pumps the peer; the callbacks it triggers mostly just queue work for Update.
		_peer.Service();

	}

	public void Update()
	{
		// At most one action per call, so a burst of N callbacks takes N calls; the action runs
		// after the lock is released.
		Action action = null;
		lock (_actionsStack)
		{
			if (_actionsStack.Count > 0)
			{
				action = _actionsStack.Dequeue();
			}
		}
		if (action != null)
		{
			action();
		}
		if (_messageFromServer != null)
		{
			// A deferred server message is retried on each call until a MessageBox is free.
			ShowServerMessage(_messageFromServer);
		}
	}

	public bool IsAuthorized()
	{
		return _state == PhotonClientState.Authorized;
	}

	public PhotonClientState GetState()
	{
		return _state;
	}

	public int GetPing()
	{
		return _peer.TimePingInterval;
	}
}

/// <summary>
/// Bridges serialized protocol messages and Photon's EventData, OperationRequest and
/// OperationResponse; request UIDs map to operation codes so a generic success or error response
/// regains its code.
/// </summary>
public static class ProtocolConverter
{
	/// <summary>
	/// Parameter key whose value is the serialized message bytes, read in GetMessage and written in
	/// CreateOperationRequest.
	/// </summary>
	private static readonly byte FAKE_CODE = 127;
	private static readonly MessageSerializer _serializer;
	private static readonly Dictionary<long, OperationCodes> _requestUIDToOperationCode;

	static ProtocolConverter()
	{
		// The serializer is initialised before the instance is created.
		MessageSerializer.Init();
		_serializer = new MessageSerializer();
		_requestUIDToOperationCode = new Dictionary<long, OperationCodes>();
	}

	public static IMessage GetMessage(EventData eventData)
	{
		IMessage result = null;

		// Returns null when the event lacks the byte payload, which OnEvent treats as a plain
		// Photon event.
		if (eventData.Parameters.ContainsKey(FAKE_CODE))
		{
			byte[] msgOjb = (byte[])eventData.Parameters[FAKE_CODE];
			result = _serializer.Deserialize(msgOjb);
		}
		return result;
	}

	public static OperationResponse ConvertResponse(IResponse message)
	{
		OperationResponse response = new OperationResponse();
		// Error and success responses become an AbstractResponse tagged with the code recorded for
		// their UID, errors also carrying their text; a login response carries its error and game
		// server address; any other message gives a response with default code and no parameters.
		if (message is ErrorResponse)
		{
			ErrorResponse errorResponse = (ErrorResponse)message;
			OperationCodes popCode = PopOperationCode(errorResponse.GetRequestUID());
			AbstractResponse awhResponse = new AbstractResponse(popCode);
			response.OperationCode = (byte)awhResponse.code;
			response.Parameters = Serializer.ToData(awhResponse);
			response.DebugMessage = errorResponse.ErrorMessage;
		} 
		else if (message is SuccessResponse)
		{
			SuccessResponse successResponse = (SuccessResponse) message;
			OperationCodes popCode = PopOperationCode(successResponse.GetRequestUID());
			AbstractResponse awhResponse = new AbstractResponse(popCode);
			response.OperationCode = (byte)awhResponse.code;
			response.Parameters = Serializer.ToData(awhResponse);	
		} 
		else if (message is WarhammerCommon.Login.LoginResponse)
		{
			WarhammerCommon.Login.LoginResponse loginResponse = (WarhammerCommon.Login.LoginResponse) message;
			SelroVan.Operations.LoginResponse response2 = new SelroVan.Operations.LoginResponse();
			response2.error = loginResponse.Error;
			response2.gameServerAdress = loginResponse.GameServerAdress;
			response.OperationCode = (byte) OperationCodes.Login;
			response.Parameters = Serializer.ToData(response2);
		}
		return response;
	}

	public static EventData ConvertEvent(IEvent message)
	{
		EventData response = new EventData();
		return response;
	}

	private static void PutOperationCode(long requestUID, OperationCodes operationCode)
	{
		lock (_requestUIDToOperationCode)
		{
			// Add throws when the UID is already recorded.
			_requestUIDToOperationCode.Add(requestUID, operationCode);
		}
	}

	private static OperationCodes PopOperationCode(long requestUID)
	{
		lock (_requestUIDToOperationCode)
		{
			// The indexer throws KeyNotFoundException for a UID never recorded; removal makes each
			// UID resolve once.
			OperationCodes result = _requestUIDToOperationCode[requestUID];
			_requestUIDToOperationCode.Remove(requestUID);
			return result;
		}
	}

	internal static OperationRequest BeforeSendRequest(AbstractOperation request)
	{
		// Each request builds its own OperationRequest.
		OperationRequest opRequest = request.ToClientRequest();
		return opRequest;
	}

	private static OperationRequest CreateOperationRequest(IRequest newRequest)
	{
		byte[] bytes = _serializer.Serialize(newRequest);

		OperationRequest request = new OperationRequest();
		request.Parameters = new Dictionary<byte, object>();
		request.Parameters.Add(FAKE_CODE, bytes);

		return request;
	}
}
