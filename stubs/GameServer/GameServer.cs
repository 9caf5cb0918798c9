// Stands in for the game's login and game servers: attached in process to the Photon peer stand-in (PhotonPeer.Server),
// it answers each request from the request itself and plays the matches with the game's ServerGameLogic (a bot for PvP).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ExitGames.Client.Photon;
using SelroVan;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.GameOperations;
using SelroVan.Operations;
using SelroVan.Utils;
using WarhammerCommon.Protocol;

public class GameServer : IPhotonServer
{
    public const string LOGIN_APPLICATION = "WarhammerLoginServer";
    public const string GAME_SERVER_ADDRESS = "localhost:5056";
    public const string CLIENT_VERSION = "1.2.4";
    private const short RETURN_CODE_FAILED = -1;

    private class Session
    {
        public AccountData account;
        public ServerGameLogic match;
        public Timer search;
    }

    private class MatchUser : AbstractUser
    {
        private readonly PhotonPeer _peer;
        private readonly AccountData _account;

        public MatchUser(PhotonPeer peer, AccountData account)
        {
            _peer = peer;
            _account = account;
        }

        public override void SendServerEvent(AbstractEvent e)
        {
            if (_peer != null)
            {
                Send(_peer, e);
            }
        }

        public override AccountData GetAccountData()
        {
            return _account;
        }

        public override bool IsAi()
        {
            return _peer == null;
        }
    }

    private readonly object _lock = new object();
    private readonly Dictionary<string, AccountData> _accounts = new Dictionary<string, AccountData>();
    private readonly Dictionary<PhotonPeer, Session> _sessions = new Dictionary<PhotonPeer, Session>();
    // the rewarded videos an account has watched of its sequence, and when the sequence's cooldown ends (ms)
    private readonly Dictionary<AccountData, int> _videosWatched = new Dictionary<AccountData, int>();
    private readonly Dictionary<AccountData, long> _videosCooldownEnd = new Dictionary<AccountData, long>();
    private Dictionary<OperationCodes, Type> _operations;

    public void OnConnect(PhotonPeer peer)
    {
    }

    public void OnDisconnect(PhotonPeer peer)
    {
        lock (_lock)
        {
            Session session;
            if (_sessions.TryGetValue(peer, out session) && session.match != null)
            {
                session.match.AbortGame();
            }
            if (session != null)
            {
                StopSearch(session);
            }
            _sessions.Remove(peer);
        }
    }

    public void OnOperationRequest(PhotonPeer peer, OperationRequest request)
    {
        lock (_lock)
        {
            // The game's operations work on ServerRequest.account: while a request is served, it is the
            // account this server keeps for the player
            AccountData clientAccount = ServerRequest.account;
            Session session;
            ServerRequest.account = _sessions.TryGetValue(peer, out session) ? session.account : null;
            try
            {
                AbstractOperation operation = Decode(request);
                AbstractResponse response = Serve(peer, operation);
                if (response != null)
                {
                    Answer(peer, operation, response);
                }
            }
            catch (Exception e)
            {
                peer.SendOperationResponse(new OperationResponse
                {
                    OperationCode = request.OperationCode,
                    ReturnCode = RETURN_CODE_FAILED,
                    DebugMessage = e.Message
                });
            }
            finally
            {
                ServerRequest.account = clientAccount;
            }
        }
    }

    private AbstractOperation Decode(OperationRequest request)
    {
        if (_operations == null)
        {
            _operations = new Dictionary<OperationCodes, Type>();
            foreach (Type type in typeof(AbstractOperation).Assembly.GetTypes())
            {
                if (type.IsAbstract || !type.IsSubclassOf(typeof(AbstractOperation)) ||
                    type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                {
                    continue;
                }
                AbstractOperation instance = (AbstractOperation) Activator.CreateInstance(type, true);
                _operations[instance.operationCode] = type;
            }
        }

        Type operationType;
        if (!_operations.TryGetValue((OperationCodes) request.OperationCode, out operationType))
        {
            throw new Exception("Unknown operation " + request.OperationCode);
        }
        AbstractOperation operation = (AbstractOperation) Activator.CreateInstance(operationType, true);
        Serializer.FromData(request.Parameters, operation);
        return operation;
    }

    private AbstractResponse Serve(PhotonPeer peer, AbstractOperation operation)
    {
        OperationCodes code = operation.operationCode;
        if ((peer.ApplicationName == LOGIN_APPLICATION) != (code == OperationCodes.Login))
        {
            throw new Exception(code + " is not served by " + peer.ApplicationName);
        }
        if (code == OperationCodes.Login)
        {
            return Login((LoginRequest) operation);
        }
        if (code == OperationCodes.Authorize)
        {
            return Authorize(peer, (AuthorizationRequest) operation);
        }

        Session session;
        if (!_sessions.TryGetValue(peer, out session))
        {
            throw new Exception(code + " before authorization");
        }
        if (operation.accountPrefs != null)
        {
            session.account.prefs = operation.accountPrefs;
        }

        ServerGameLogic match = session.match;
        switch (code)
        {
            case OperationCodes.StartGame:
                StartGameRequest start = (StartGameRequest) operation;
                session.account.selectedMates = start.selectedMates ?? new AccountData.PlayerUnits[0];
                session.account.selectedArmor = start.selectedArmor;
                if (start.isPvp)
                {
                    StopSearch(session);
                    session.search = new Timer(state => GiveBot(peer, session), null, GameParameters.pvpMaxMatchMakingTime * 1000, Timeout.Infinite);
                    return new AbstractResponse(code);
                }
                StartMatch(peer, session, operation, MissionsDB.Get(start.missionId), false);
                return null;
            case OperationCodes.AbortMatchMaking:
                // the request's class is internal to the game: its one field read by name
                bool playWithBot = (bool) operation.GetType().GetField("playWithBot").GetValue(operation);
                bool searching = session.search != null;
                StopSearch(session);
                if (searching && playWithBot)
                {
                    StartMatch(peer, session, null, FindPvpMission(), true);
                }
                return new AbortMatchMakingResponse { isAborted = searching && !playWithBot };
            case OperationCodes.ReceiveSuggestion:
                return new ReceiveSuggestionResponse(Suggestions());
            case OperationCodes.RewardedVideo:
                return RewardedVideo(session.account, ((RewardedVideoRequest) operation).action);
            case OperationCodes.PurchaseCash:
                // no store to check the receipt with: no purchase is granted
                return new PaidOperationResponse(code) { alreadyProcessed = true };
            case OperationCodes.RestartGame:
                StartMatch(peer, session, operation, match.GetMission(), match.IsPvpGame);
                return null;
            case OperationCodes.AbortGame:
                match.LeaveGame(0);
                session.match = null;
                return new AbstractResponse(code);
            case OperationCodes.ClientReady:
                match.Start();
                return MatchResponse(code, match);
            case OperationCodes.ReviveMainHero:
                match.ReviveHero();
                return MatchResponse(code, match);
            case OperationCodes.EndArenaGame:
                match.EndArenaGame();
                return MatchResponse(code, match);
        }

        AbstractGameOperation gameOperation = operation as AbstractGameOperation;
        return gameOperation != null ? gameOperation.Execute(match) : operation.ExecuteLocal();
    }

    private void GiveBot(PhotonPeer peer, Session session)
    {
        lock (_lock)
        {
            if (session.search != null)
            {
                StopSearch(session);
                StartMatch(peer, session, null, FindPvpMission(), true);
            }
        }
    }

    private static void StopSearch(Session session)
    {
        if (session.search != null)
        {
            session.search.Dispose();
            session.search = null;
        }
    }

    private RewardedVideoResponse RewardedVideo(AccountData account, RewardedVideoRequest.Action action)
    {
        int watched;
        long cooldownEnd;
        _videosWatched.TryGetValue(account, out watched);
        _videosCooldownEnd.TryGetValue(account, out cooldownEnd);
        long now = GameUtils.CurrentTime();
        int[] cash = null;
        if (action == RewardedVideoRequest.Action.NotifyOneVideoWatched && now >= cooldownEnd)
        {
            cash = new int[AccountData.CASH_COUNT];
            foreach (RewardItemData item in RewardsDB.TryGetRewards(GameParameters.rewardedVideoRewardId).Where(item => item.IsCash()))
            {
                cash[item.GetCashIndex()] += item.value;
            }
            account.AddCash(cash);
            if (++watched >= GameParameters.rewardedVideoSequenceSize)
            {
                watched = 0;
                cooldownEnd = now + GameParameters.rewardVideoCoolDownSeconds * 1000L;
            }
            _videosWatched[account] = watched;
            _videosCooldownEnd[account] = cooldownEnd;
        }
        return now < cooldownEnd
            ? new RewardedVideoResponse(0, (int) ((cooldownEnd - now) / 1000), cash)
            : new RewardedVideoResponse(GameParameters.rewardedVideoSequenceSize - watched, 0, cash);
    }

    private static List<SuggestionState> Suggestions()
    {
        return SuggestionsDB.Iterator().Where(s => s.IsEnabled() && s.IsActiveByDateInterval()).Select(s => new SuggestionState
        {
            id = s.id, strId = s.strId, rewardId = s.rewardId, expirationTimeSec = s.lifetimeSec, impressDelaySec = s.impressDelaySec,
            discount = s.discount, product = s.GetProduct(), image = s.GetImage(), message = s.GetMessage()
        }).ToList();
    }

    private static LoginResponse Login(LoginRequest request)
    {
        LoginResponse response = new LoginResponse();
        if (request.clientVersion != CLIENT_VERSION)
        {
            response.error = LoginResponse.LoginError.ClientOutdated;
            return response;
        }
        response.gameServerAdress = GAME_SERVER_ADDRESS;
        return response;
    }

    private AuthorizationResponse Authorize(PhotonPeer peer, AuthorizationRequest request)
    {
        string key = request.deviceId ?? request.login;
        AccountData account;
        if (!_accounts.TryGetValue(key, out account))
        {
            account = new AccountData();
            account.id = _accounts.Count + 1;
            _accounts[key] = account;
        }
        _sessions[peer] = new Session { account = account };

        return new AuthorizationResponse
        {
            account = account,
            isDailyRewardAvailable = AccountUtils.GetCurrentDailyReward(account) >= 0
        };
    }

    private static void StartMatch(PhotonPeer peer, Session session, AbstractOperation request, MissionData mission, bool isPvp)
    {
        if (mission == null)
        {
            throw new Exception("No mission to play");
        }
        if (session.match != null)
        {
            session.match.AbortGame();
        }
        session.account.savedMissionId = mission.id;

        ServerGameLogic match = new ServerGameLogic(mission, isPvp);
        match.RegisterUser(new MatchUser(peer, session.account), true);
        GameReadyEvent.OpponentData opponent = null;
        if (isPvp)
        {
            AccountData bot = new AccountData { name = "Bot", pvpRating = session.account.pvpRating };
            match.RegisterUser(new MatchUser(null, bot), false);
            opponent = new GameReadyEvent.OpponentData
            {
                name = bot.name,
                pvpRating = bot.pvpRating,
                deck = bot.GetActiveDeck().ToCardsList().Select(card => card.id).ToArray()
            };
        }
        match.EndRegistration();

        Stream level = Utils.LoadBinary("/Export/" + mission.sceneName);
        Stream events = Utils.LoadBinary("/Export/" + mission.sceneName + "_events");
        if (level == null)
        {
            throw new Exception("No level export for " + mission.sceneName);
        }
        match.Init(level, events, null);
        level.Close();
        if (events != null)
        {
            events.Close();
        }
        session.match = match;

        if (request != null)
        {
            Answer(peer, request, new AbstractResponse(request.operationCode));
        }
        Send(peer, new GameReadyEvent
        {
            missionId = mission.id,
            team = 0,
            teamsHumanity = match.GetTeamsHumanity(),
            opponentData = opponent,
            randomNumber = match.randomNumber,
            precalculatedChallengeRewards = match.GetPrecalculatedChallengeRewards()
        });
    }

    private static MissionData FindPvpMission()
    {
        List<MissionData> missions = MissionsDB.Iterator()
            .Where(mission => mission.sceneName != null && mission.sceneName.IndexOf("pvp", StringComparison.OrdinalIgnoreCase) >= 0)
            .ToList();
        return missions.Count > 0 ? missions[GameUtils.Random(missions.Count)] : null;
    }

    private static AbstractResponse MatchResponse(OperationCodes code, ServerGameLogic match)
    {
        AbstractResponse response = new AbstractResponse(code);
        response.triggeredEvents = match.ProcessDelayedEvents();
        match.ClearDelayedEvents(true);
        return response;
    }

    private static void Answer(PhotonPeer peer, AbstractOperation request, AbstractResponse response)
    {
        response.requestUID = request.requestUID;
        peer.SendOperationResponse(new OperationResponse
        {
            OperationCode = (byte) request.operationCode,
            ReturnCode = (short) ErrorCodes.OK,
            Parameters = Serializer.ToData(response)
        });
    }

    private static void Send(PhotonPeer peer, AbstractEvent e)
    {
        peer.SendEvent(new EventData { Code = (byte) e.id, Parameters = Serializer.ToData(e) });
    }
}
