/*
 * Connects a server-side game mode to every client over Netcode. In Init the server subscribes to
 * mode and team events and caches the latest state, round, points, hold times, tags, winner and
 * player counts. It raises matching C# events locally and repeats each change to clients through a
 * ClientRpc, which sets the same fields and raises the same events there. A client first calls
 * SpawnRoutine, which asks for a spawn and, half a second later, for an init snapshot; it can also
 * ask the server to finish player setup, resync team counts or upload a custom layout. Init has to
 * run before the mode creates and inits its teams, or the team subscriptions never happen.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

public partial class ClientServerInteractor : NetworkBehaviour
{
    /// <summary>
    /// Raised with true when this interactor can be used. The server raises it from SpawnRoutine, a
    /// client one frame after Start, and both raise it again from InitModeStateChangedListeners
    /// once the mode level is ready.
    /// </summary>
    [SerializeField]
    private GameEvent _interactorAvailableEvent;
    [SerializeField]
    private GameEvent _interactorInitializedEvent;
    [SerializeField] 
    private GameEvent _networkRestartHappenedEvent;
    [SerializeField]
    private GameEvent _shouldQuitHappenedEvent;
    [SerializeField]
    private GameEvent _xBallBuzzerPressed;
    [SerializeField]
    private GameEvent _xBallTeamConceded;
    [SerializeField]
    private MapVotingServer _mapVotingServer;
    [SerializeField] 
    private ConcedeVoting _concedeVoting;
    [SerializeField]
    private AdminPanelServer _adminPanelServer;
    [SerializeField] 
    private VoiceChatNetwork _voiceChatNetwork;
    [SerializeField]
    private RpcCallbacks _rpcCallbacks;
    [SerializeField] 
    private GameObject _playerTemplate;
    [SerializeField] 
    private GameObject _invisiblePlayerTemplate;
    [SerializeField] 
    private GameObject _spectatorTemplate;
    [SerializeField] 
    private TagSpawner _tokenSpawner;

    /// <summary>
    /// Raised once at the end of Init, after Initialized is already true.
    /// </summary>
    public event UnityAction InitHappened;
    public event UnityAction<State> ModeStateChanged;
    public event UnityAction<TeamName, int> WinningPointsChanged;
    public event UnityAction<TeamName> GameWinnerSet;
    public event UnityAction<TeamName, int> TeamPlayersChanged;
    public event UnityAction<TeamName> TeamKilled;
    public event UnityAction<byte> CommonRoomIsFull;
    public event UnityAction<TeamName, float> TeamHoldTimeChanged;
    public event UnityAction<float> CommonRoomWaitingTimeChanged;
    public event UnityAction<int> ConnectedPlayersChanged;
    public event UnityAction<TeamName> TeamChangerOpenning;
    public event UnityAction<TeamName> TeamChangerClosing;
    public event UnityAction<int> ModeRoundChanged;
    /// <summary>
    /// Arguments are client id, prefab type, connected clients and connected players, in that
    /// order, as OnClientDisconnected fills them for ClientDisconnected.
    /// </summary>
    public event UnityAction<ulong, PlayerPrefabType, int, int> ClientConnected;
    public event UnityAction<ulong> PlayerConnected;
    public event UnityAction<ulong, PlayerPrefabType, int, int> ClientDisconnected;
    public event UnityAction<ulong> PlayerDisconnected;
    public event UnityAction<float> XBallTimeChanged;
    public event UnityAction<TeamName, int> TeamTagsChanged;
    public event UnityAction CoverFeatureDisabled;
    public event UnityAction<NetworkPlayer> PlayerKicked;

    /// <summary>
    /// Prefix added to the log messages written by this class.
    /// </summary>
    private const string _logStart = "[ClientServerInteractor]";

    private GameMode _gameMode;
    private CommonRoom _commonRoom;
    private Map _modeLevelMap;

    private GameMode.Modes _mode;
    /// <summary>
    /// The setter logs only when the value becomes true, so clearing it is silent.
    /// </summary>
    public bool Initialized
    {
        get => _initialized;
        private set
        {
            _initialized = value;
            if (_initialized)
            {
                Logger.Log($"{_logStart} Interactor is initialized!");
            }
        }
    }
    private bool _initialized;
    /// <summary>
    /// The most recent mode state. The server sets it in OnModeStateChanged and clients set it when
    /// they resolve the state sent by type name.
    /// </summary>
    private State _curState;

    public GameMode GameMode => _gameMode;
    public GameMode.Modes Mode => _mode;
    public State CurrentState => _curState;
    public Team TeamA => _gameMode.TeamA;
    public Team TeamB => _gameMode.TeamB;

    /// <summary>
    /// The per-team fields follow one mapping: TeamName.Red fills the A fields and any other team
    /// name fills the B fields.
    /// </summary>
    private int _teamAPlayers = 0, _teamBPlayers = 0;
    private int _teamAPoints, _teamBPoints;
    private float _teamAHoldTime, _teamBHoldTime;
    private float _timeToHoldKOTH;
    private int _teamATags, _teamBTags;
    private int _tagsToWinKC;
    private TeamName _gameWinner;
    private int _connectedClients;
    private int _connectedPlayers;

    /// <summary>
    /// Client-side cache of the two start areas, filled on the first swap request and reused after
    /// that.
    /// </summary>
    private StartArea _teamAStartArea;
    private StartArea _teamBStartArea;

    private int _round;

    public int TeamAPoints => _teamAPoints;
    public int TeamBPoints => _teamBPoints;
    public int Round => _round;
    public float TeamAHoldTime => _teamAHoldTime;
    public float TeamBHoldTime => _teamBHoldTime;
    public float TimeToHoldKOTH => _timeToHoldKOTH;
    public int TeamATags => _teamATags;
    public int TeamBTags => _teamBTags;
    public int TagsToWinKC => _tagsToWinKC;
    public int ConnectedClients => _connectedClients;

    /// <summary>
    /// The setter does nothing when the value is unchanged. ConnectedPlayersChanged therefore fires
    /// only on a real change, for example going from 4 to 3 but not from 3 to 3.
    /// </summary>
    public int ConnectedPlayers
    {
        get => _connectedPlayers;
        set
        {
            if (_connectedPlayers == value) return;
            _connectedPlayers = value;
            OnConnectedPlayersChanged(_connectedPlayers);
        }
    }

    public MapVotingServer MapVotingServer => _mapVotingServer;
    public VoiceChatNetwork VoiceChatNetwork => _voiceChatNetwork;
    public ConcedeVoting ConcedeVoting => _concedeVoting;
    public AdminPanelServer AdminPanelServer => _adminPanelServer;
    public RpcCallbacks RpcCallbacks => _rpcCallbacks;

    /// <summary>
    /// Set by the first upload request that is accepted. After that, further requests are ignored
    /// even if the layout is still not loaded.
    /// </summary>
    private bool _customLayoutUploadAttempted;

    /// <summary>
    /// Binds the interactor to a mode. It copies the KOTH hold time and the Kill Confirmed tag goal
    /// when the mode is of that type, and subscribes to the mode's events. Team-level subscriptions
    /// wait for TeamsCreated and TeamsInited, because the teams may not exist yet.
    /// </summary>
    public void Init(GameMode mode)
    {
        _gameMode = mode;
        _mode = _gameMode.ModeName;
        if (mode is GameModeKOTH kothMode)
        {
            _timeToHoldKOTH = kothMode.CapturePointInfo.TimeToHold;
        }

        if (mode is GameModeKillConfirmed killConfirmed)
        {
            _tagsToWinKC = killConfirmed.TagsToWin;
        }

        if (mode is GameModeXBall xBallMode)
        {
            xBallMode.TimeChanged += OnXBallTimeChanged;
        }

        _gameMode.StateChanged += OnModeStateChanged;
        _gameMode.TeamsCreated += OnTeamsCreated;
        _gameMode.TeamsInited += OnTeamsInited;
        _gameMode.GameWinnerSet += OnGameWinnerSet;
        _gameMode.CommonRoomWaitingTimeChanged += OnCommonRoomWaitingTimeChanged;
        _gameMode.RoundChanged += OnModeRoundChanged;

        // A CommonRoom is optional; when none is registered, that setup step is skipped.
        if (ObjectsRegistry.TryGetObjectOfType(typeof(CommonRoom), out var commonRoom)) _commonRoom = (CommonRoom)commonRoom;
        if(_commonRoom != null) _commonRoom.InitServerInteractor(this);

        _concedeVoting.InitInteractor(this);

        _adminPanelServer.Init(_gameMode.ModeInfo, _gameMode.RoomController, this);

        _mapVotingServer.Init(this);

        _tokenSpawner.Init(_gameMode);

        // Initialized is set before the events are raised, so listeners that check it see true.
        Initialized = true;
        
        InitHappened?.Invoke();

        _interactorInitializedEvent.Raise(true);
    }

    /// <summary>
    /// Only the server tracks disconnects. Removing the handler before adding it keeps a re-enable
    /// from subscribing twice.
    /// </summary>
    private void OnEnable()
    {
        if (!Utils.IsServer) return;

        NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnected;
        NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnected;
    }

    private void OnDisable()
    {
        // The team checks cover the case where the interactor is disabled before the mode has
        // created its teams.
        if (_gameMode != null)
        {
            if (_gameMode is GameModeXBall xBallMode)
            {
                xBallMode.TimeChanged -= OnXBallTimeChanged;
            }

            _gameMode.StateChanged -= OnModeStateChanged;
            _gameMode.TeamsCreated -= OnTeamsCreated;
            _gameMode.TeamsInited -= OnTeamsInited;
            _gameMode.GameWinnerSet -= OnGameWinnerSet;
            _gameMode.RoundChanged -= OnModeRoundChanged;

            if (_gameMode.TeamA != null)
            {
                _gameMode.TeamA.TeamPlayersChanged -= OnTeamPlayersChanged;
                _gameMode.TeamA.TeamHoldTimeChanged -= OnTeamHoldTimeChanged;
                _gameMode.TeamA.WinningPointsChanged -= OnWinningPointsChanged;
                _gameMode.TeamA.TeamKilled -= OnTeamKilled;
                _gameMode.TeamA.TeamTagsChanged -= OnTeamTagsChanged;
            }

            if (_gameMode.TeamB != null)
            {
                _gameMode.TeamB.TeamPlayersChanged -= OnTeamPlayersChanged;
                _gameMode.TeamB.TeamHoldTimeChanged -= OnTeamHoldTimeChanged;
                _gameMode.TeamB.WinningPointsChanged -= OnWinningPointsChanged;
                _gameMode.TeamB.TeamKilled -= OnTeamKilled;
                _gameMode.TeamB.TeamTagsChanged -= OnTeamTagsChanged;
            }
        }
    }

    private void Start()
    {
        // Initialize ClientServerInteractor on client side
        if (!IsServer)
        {
            // Delayed by one frame after Start, so listeners enabled in the same frame can still
            // receive the event.
            Utils.WaitFrameAndPerform(() =>
            {
                _interactorAvailableEvent.Raise(true);
            });
        }
    }

    /// <summary>
    /// Runs on the server for each mode transition. It caches the state, raises the local event and
    /// sends the state's full type name to clients.
    /// </summary>
    private void OnModeStateChanged(State prevState, State state)
    {
        _curState = state;

        if (state is CommonRoomFull)
        {
            // The level name comes from the room's "roomLevel" custom option, and the matching map
            // is then looked up by name.
            var mapName = _gameMode.RoomOptions.CustomOptions.AsString("roomLevel", "");
            _modeLevelMap = GameScenes.Instance.Maps[mapName];
            // The map is sent by its Id cast to byte, so map ids must fit in 0..255 to reach
            // clients unchanged. Clients look the id up in AllMaps, not in Maps by name.
            CommonRoomIsFull?.Invoke((byte)_modeLevelMap.Id);
            OnCommonRoomFullClientRpc((byte)_modeLevelMap.Id);
        }
        ModeStateChanged?.Invoke(state);
        OnModeStateChangedClientRpc(state.GetType().ToString());
    }

    /// <summary>
    /// Runs the listener setup on the server and asks every client to do the same. Clients wait for
    /// the mode level scene before they run it.
    /// </summary>
    private void InitModeLevelObjects()
    {
        InitModeStateChangedListeners();
        InitModeStateChangedListenersClientRpc();
    }

    #region Event Handlers

    /// <summary>
    /// Only the player-count events are hooked at team creation; the other team events are hooked
    /// in OnTeamsInited.
    /// </summary>
    private void OnTeamsCreated()
    {
        _gameMode.TeamA.TeamPlayersChanged += OnTeamPlayersChanged;
        _gameMode.TeamB.TeamPlayersChanged += OnTeamPlayersChanged;
    }

    /// <summary>
    /// Hooks points, hold time, kills and tags for both teams, then starts the level setup. The
    /// same handlers serve both teams and tell them apart by the team name passed in.
    /// </summary>
    private void OnTeamsInited()
    {
        _gameMode.TeamA.WinningPointsChanged += OnWinningPointsChanged;
        _gameMode.TeamA.TeamHoldTimeChanged += OnTeamHoldTimeChanged;
        _gameMode.TeamA.TeamKilled += OnTeamKilled;
        _gameMode.TeamA.TeamTagsChanged += OnTeamTagsChanged;

        _gameMode.TeamB.WinningPointsChanged += OnWinningPointsChanged;
        _gameMode.TeamB.TeamHoldTimeChanged += OnTeamHoldTimeChanged;
        _gameMode.TeamB.TeamKilled += OnTeamKilled;
        _gameMode.TeamB.TeamTagsChanged += OnTeamTagsChanged;
        
        InitModeLevelObjects();
    }

    #region
    
    /// <summary>
    /// The server caches the round and raises the event before it mirrors both to clients, so each
    /// side ends with the same _round.
    /// </summary>
    private void OnModeRoundChanged(int round)
    {
        _round = round;
        ModeRoundChanged?.Invoke(round);
        OnModeRoundChangedClientRpc(round);
    }

    [ClientRpc]
    private void OnModeRoundChangedClientRpc(int round)
    {
        _round = round;
        ModeRoundChanged?.Invoke(round);
    }
    
    #endregion

    #region Winning Points
    
    /// <summary>
    /// Example: a call with (Red, 3) sets _teamAPoints to 3, and any other team name with 3 sets
    /// _teamBPoints, before both the local event and the ClientRpc run.
    /// </summary>
    private void OnWinningPointsChanged(TeamName teamName, int winningPoints)
    {
        if (teamName == TeamName.Red)
        {
            _teamAPoints = winningPoints;
        }
        else
        {
            _teamBPoints = winningPoints;
        }
        WinningPointsChanged?.Invoke(teamName, winningPoints);
        OnWinningPointsChangedClientRpc(teamName, winningPoints);
    }

    #endregion

    private void OnGameWinnerSet(TeamName teamName)
    {
        _gameWinner = teamName;
        GameWinnerSet?.Invoke(_gameWinner);
        OnGameWinnerSetClientRpc(teamName);
    }

    /// <summary>
    /// Stores the count and forwards it through OnTeamPlayersChangedClientRpc; this method does not
    /// raise the local TeamPlayersChanged event itself.
    /// </summary>
    private void OnTeamPlayersChanged(TeamName team, int amount)
    {
        if (team == TeamName.Red)
        {
            _teamAPlayers = amount;
        }
        else
        {
            _teamBPlayers = amount;
        }

        OnTeamPlayersChangedClientRpc(team, amount);
    }

    private void OnTeamHoldTimeChanged(TeamName teamName, float time)
    {
        if (teamName == TeamName.Red)
        {
            _teamAHoldTime = time;
        }
        else
        {
            _teamBHoldTime = time;
        }
        TeamHoldTimeChanged?.Invoke(teamName, time);
        OnTeamHoldTimeChangedClientRpc(teamName, time);
    }

    private void OnTeamKilled(TeamName team)
    {
        TeamKilled?.Invoke(team);
        OnTeamKilledClientRpc(team);
    }

    private void OnConnectedPlayersChanged(int players)
    {
        ConnectedPlayersChanged?.Invoke(players);
    }

    /// <summary>
    /// Sends the given count to all clients without changing the server's own ConnectedPlayers.
    /// </summary>
    public void SyncConnectedPlayers(int players)
    {
        OnConnectedPlayersChangedClientRpc(players);
    }

    /// <summary>
    /// Writes the backing field directly, skipping the setter's equality check, so clients raise
    /// ConnectedPlayersChanged even when the count is unchanged.
    /// </summary>
    [ClientRpc]
    private void OnConnectedPlayersChangedClientRpc(int players)
    {
        _connectedPlayers = players;
        ConnectedPlayersChanged?.Invoke(players);
    }
    
    #endregion

    #region Client Connaction

    /// <summary>
    /// Server handler for a disconnecting client. It works out whether the client was a player or a
    /// spectator, updates the counters and raises the disconnect events.
    /// </summary>
    private void OnClientDisconnected(ulong id)
    {
        // Expects the id to still be listed in ConnectedClients when the callback runs.
        var client = NetworkManager.Singleton.ConnectedClients[id];

        var prefabType = PlayerPrefabType.Player;

        var playerObject = client.PlayerObject;
        if (playerObject != null)
        {
            var player = playerObject.GetComponent<NetworkPlayer>();
            // A player object without a NetworkPlayer component is treated as a spectator.
            // Otherwise the kick handler is removed so the leaving player no longer reports to
            // this interactor.
            if (player == null)
            {
                prefabType = PlayerPrefabType.Spectator;
            }
            else
            {
                player.PlayerKicked -= OnPlayerKicked;
            }
        }

        _connectedClients--;

        // The && binds before the ||. The client counts as a player when it had a player object
        // with a NetworkPlayer, or when ConnectedPlayers is larger than PlayersRegistry.Count.
        // Example: no player object, ConnectedPlayers 5 and registry count 4 means a player is
        // counted, and ConnectedPlayers drops to 4.
        if (playerObject != null && prefabType == PlayerPrefabType.Player || ConnectedPlayers > PlayersRegistry.Count)
        {
            prefabType = PlayerPrefabType.Player;
            ConnectedPlayers--;
        }
        else
        {
            prefabType = PlayerPrefabType.Spectator;
        }

        // Reports the counts after the decrements. PlayerDisconnected fires only in the player
        // case.
        ClientDisconnected?.Invoke(id, prefabType, _connectedClients, _connectedPlayers);

        if (prefabType == PlayerPrefabType.Player) PlayerDisconnected?.Invoke(id);
    }

    /// <summary>
    /// Reply to SyncTeamPlayersServerRpc. It overwrites both team counts and raises
    /// TeamPlayersChanged once for Red and once for Blue.
    /// </summary>
    [ClientRpc]
    private void ClientSyncStateClientRpc(int teamAPlayers, int teamBPlayers)
    {
        Logger.Log($"{_logStart} [ClientSyncStateClientRpc] State is synced!");
        _teamAPlayers = teamAPlayers;
        _teamBPlayers = teamBPlayers;
        TeamPlayersChanged?.Invoke(TeamName.Red, _teamAPlayers);
        TeamPlayersChanged?.Invoke(TeamName.Blue, _teamBPlayers);
    }

    private void OnCommonRoomWaitingTimeChanged(float time)
    {
        CommonRoomWaitingTimeChanged?.Invoke(time);
        OnCommonRoomWaitingTimeChangedClientRpc(time);
    }

    [ClientRpc]
    private void OnCommonRoomWaitingTimeChangedClientRpc(float time)
    {
        CommonRoomWaitingTimeChanged?.Invoke(time);
    }

    [ClientRpc]
    private void OnModeStateChangedClientRpc(string stateTypeName)
    {
        // Turns the type name sent by the server back into a Type and asks ModesInfoProvider for
        // the matching state instance, so the state object itself never crosses the network.
        var state = ModesInfoProvider.FindState(System.Type.GetType(stateTypeName));
        _curState = state;
        Logger.Log($"{_logStart} [OnModeStateChangedClientRpc] StateTypeName: {stateTypeName}; " +
                   $"Found state type: {state.GetType()}");
        ModeStateChanged?.Invoke(state);
    }

    [ClientRpc]
    private void OnCommonRoomFullClientRpc(byte mapId)
    {
        _modeLevelMap = GameScenes.Instance.AllMaps[mapId];
        CommonRoomIsFull?.Invoke(mapId);
    }

    /// <summary>
    /// Any client may call this. It recounts both teams from the live team objects, not from the
    /// cached fields, and sends the result to all clients.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void SyncTeamPlayersServerRpc()
    {
        _teamAPlayers = TeamA.Count;
        _teamBPlayers = TeamB.Count;
        ClientSyncStateClientRpc(_teamAPlayers, _teamBPlayers);
    }
    
    #region Team Tags

    private void OnTeamTagsChanged(Team team, int count)
    {
        TeamTagsChanged?.Invoke(team.Name, count);
        OnTeamTagsChangedClientRpc(team.Name, count);
    }
    
    #endregion

    /// <summary>
    /// Raises the local event on the calling side and sends the same team to clients; the close
    /// method works the same way.
    /// </summary>
    public void OpenTeamChanger(TeamName teamName)
    {
        TeamChangerOpenning?.Invoke(teamName);
        OpenTeamChangerClientRpc(teamName);
    }

    public void CloseTeamChanger(TeamName teamName)
    {
        TeamChangerClosing?.Invoke(teamName);
        CloseTeamChangerClientRpc(teamName);
    }
    
    #endregion

    #region Client-Server Interaction

    /// <summary>
    /// Starts SpawnRoutine on both server and clients; the routine itself chooses the branch.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        if(!IsServer) Logger.Log($"{_logStart} In local OnNetworkSpawn");
        StartCoroutine(SpawnRoutine());
    }

    public override void OnNetworkDespawn()
    {
        Logger.Log($"{_logStart} [OnNetworkDespawn]");
        base.OnNetworkDespawn();
    }

    /// <summary>
    /// On the server, it only marks the interactor as available. On a client, it asks to be spawned
    /// as its chosen prefab type, links the CommonRoom if one exists, waits half a second, then
    /// asks for the init snapshot.
    /// </summary>
    private IEnumerator SpawnRoutine()
    {
        if (Utils.IsServer)
        {
            _interactorAvailableEvent.Raise(true);
            yield break;
        }

        Logger.Log($"{_logStart} Requesting to spawn as {ClientMasterInteractor.Instance.PlayerPrefabType}");
        RequestSpawnServerRpc(ClientMasterInteractor.Instance.PlayerPrefabType);

        if (ObjectsRegistry.TryGetObjectOfType(typeof(CommonRoom), out var commonRoom)) _commonRoom = (CommonRoom)commonRoom;
        if(_commonRoom != null) _commonRoom.InitServerInteractor(this);

        yield return Utils.WaitForSeconds(.5f);
        RequestInitServerRpc();
    }

    #region Server Requests

    /// <summary>
    /// Builds the snapshot from the cached fields. When both teams exist, it reads live points and
    /// tags from them instead.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void RequestInitServerRpc()
    {
        var teamAPoints = _teamAPoints;
        var teamAKills = _teamATags;
        var teamBPoints = _teamBPoints;
        var teamBKills = _teamBTags;

        if (TeamA != null && TeamB != null)
        {
            teamAPoints = _gameMode.TeamA.WinningPoints;
            teamAKills = _gameMode.TeamA.Tags;
            teamBPoints = _gameMode.TeamB.WinningPoints;
            teamBKills = _gameMode.TeamB.Tags;
        }

        // Each value is cast to ushort, so it must lie in 0..65535. The KOTH hold time also loses
        // its fraction: 12.7 is sent as 12.
        InitClientRpc(_mode, (ushort)_timeToHoldKOTH, (ushort)_tagsToWinKC, 
            (ushort)teamAPoints, (ushort)teamBPoints, (ushort)teamAKills, (ushort)teamBKills, (ushort)_gameMode.Round);
    }

    /// <summary>
    /// Raises the available and initialized events only when Initialized is true; otherwise it only
    /// logs.
    /// </summary>
    private void InitModeStateChangedListeners()
    {
        if (Initialized)
        {
            _interactorAvailableEvent.Raise(true);
            _interactorInitializedEvent.Raise(true);
        }
        else
        {
            Logger.Log($"{_logStart} [InitModeStateChangedListeners] _initialized == false !");
        }
    }

    [ClientRpc]
    private void InitModeStateChangedListenersClientRpc()
    {
        // _modeLevelMap must already be set; on clients that happens in OnCommonRoomFullClientRpc.
        // The listener setup runs once that map's scene is active.
        StartCoroutine(
            Utils.WaitUntilSceneIsActiveRoutine(_modeLevelMap.SceneName, InitModeStateChangedListeners));
    }

    // Send to a client the FinishPlayerInitClientRpc()
    [ServerRpc(RequireOwnership = false)]
    public void RequestPlayerInitServerRpc(ServerRpcParams serverRpcParams = default)
    {
        // The reply goes only to the calling client, whose id is taken from the RPC parameters.
        var clientId = serverRpcParams.Receive.SenderClientId;
        var rpcParams = new ClientRpcParams
        {
            Send = new ClientRpcSendParams
            {
                TargetClientIds = new ulong[] { clientId }
            }
        };
        var midGameJoin = _gameMode.GameInProgress;

        if (Utils.NetworkManagerExists && NetworkManager.Singleton.ConnectedClients.ContainsKey(clientId))
        {
            var player = NetworkManager.Singleton.ConnectedClients[clientId].PlayerObject
                .GetComponent<Player>();

            // Before the game is in progress, setup finishes at once. A client joining mid-game
            // first has its player spawn-killed, and the reply waits one frame after that.
            if (!midGameJoin)
            {
                FinishPlayerInitClientRpc(midGameJoin, rpcParams);
                return;
            }
            
            player.Network.SpawnKill();
            Utils.WaitFrameAndPerform(() =>
            {
                FinishPlayerInitClientRpc(midGameJoin, rpcParams);
            });
        }
    }

    /// <summary>
    /// On the target client, it opens the local player's eyes. For a mid-game join, it also hands
    /// this interactor to the player's network component. Nothing happens if there is no local
    /// player yet.
    /// </summary>
    [ClientRpc]
    private void FinishPlayerInitClientRpc(bool midGameJoin, ClientRpcParams rpcParams = default)
    {
        if (PlayerUtils.LocalPlayer != null)
        {
            PlayerUtils.LocalPlayer.Blink.OpenEyes(true, false);
            if (midGameJoin)
            {
                PlayerUtils.LocalPlayer.Network.OnMidGameJoinInitFinished(this);
            }
        }
    }

    /// <summary>
    /// Server-only: on a non-server it returns at once. Otherwise it has every client raise the
    /// quit event. NetworkRestart follows the same pattern.
    /// </summary>
    public void SendQuitEvent()
    {
        if (Utils.IsNotServer) return;
        
        SendQuitEventClientRpc();
    }

    [ClientRpc]
    private void SendQuitEventClientRpc()
    {
        _shouldQuitHappenedEvent.Raise(true);
    }

    public void NetworkRestart()
    {
        if (Utils.IsNotServer) return;
        
        NetworkRestartClientRpc();
    }
    
    [ClientRpc]
    private void NetworkRestartClientRpc()
    {
        _networkRestartHappenedEvent.Raise(true);
    }

    /// <summary>
    /// Swaps the areas on the server, then sends Team A's new position as the target, not a "swap"
    /// flag.
    /// </summary>
    public void SwapStartAreasRequest()
    {
        SwapStartAreas(TeamA.StartArea, TeamB.StartArea);
        SwapStartAreasRequestClientRpc(TeamA.StartArea.transform.position);
    }
    
    [ClientRpc]
    private void SwapStartAreasRequestClientRpc(Vector3 teamATarget)
    {
        // Client-side lookup. It takes the first two registered start areas and assigns them by
        // their Team, with Red going to A and the other to B.
        if (_teamAStartArea == null || _teamBStartArea == null)
        {
            ObjectsRegistry.TryGetObjectsOfType(typeof(StartArea), out var objects);
            
            var start1 = (StartArea)objects[0];
            var start2 = (StartArea)objects[1];

            _teamAStartArea = start1.Team == TeamName.Red ? start1 : start2;
            _teamBStartArea = start1.Team == TeamName.Red ? start2 : start1;
        }
        
        // Swapping only when Team A's area is more than 0.1 units from the target makes the call
        // idempotent. An instance whose areas already match the server, or a repeated RPC, does
        // not swap them back.
        if (SwapRequired(teamATarget))
        {
            SwapStartAreas(_teamAStartArea, _teamBStartArea);
        }
    }

    private bool SwapRequired(Vector3 teamATarget)
    {
        return Vector3.Distance(_teamAStartArea.transform.position, teamATarget) > .1f;
    }

    /// <summary>
    /// Exchanges the two positions. It turns each area 180 degrees about world Y and negates its
    /// local Z scale, which mirrors the area in place.
    /// </summary>
    private void SwapStartAreas(StartArea left, StartArea right)
    {
        var temp = left.transform.position;
        left.transform.position = right.transform.position;
        left.transform.Rotate(0, 180, 0, Space.World);
        var scale = left.transform.localScale;
        scale.z *= -1;
        left.transform.localScale = scale;

        right.transform.position = temp;
        right.transform.Rotate(0, 180, 0, Space.World);
        scale = right.transform.localScale;
        scale.z *= -1;
        right.transform.localScale = scale;
    }
    
    #endregion
    
    #region XBall

    private void OnXBallTimeChanged(float time)
    {
        XBallTimeChanged?.Invoke(time);
        // Local listeners get the float time. Clients get it truncated to a ushort, so fractions
        // are lost and the value must fit in 0..65535.
        OnXBallTimeChangedClientRpc((ushort)time);
    }

    [ClientRpc]
    private void OnXBallTimeChangedClientRpc(ushort time)
    {
        XBallTimeChanged?.Invoke(time);
    }
    
    #endregion

    /// <summary>
    /// Server-only, and it has effect only in public rooms; in private rooms it only logs the
    /// check.
    /// </summary>
    public void DisableCoverFeature()
    {
        if (Utils.IsNotServer) return;
        
        var isPublic = _gameMode.RoomOptions.IsPublic;
        
        Logger.Log($"{_logStart} [{nameof(DisableCoverFeature)}] room public: {isPublic}");
        
        if(isPublic) DisableCoverFeatureClientRpc();
    }

    [ClientRpc]
    private void DisableCoverFeatureClientRpc()
    {
        CoverFeatureDisabled?.Invoke();
    }

    private void OnPlayerKicked(NetworkPlayer player)
    {
        Logger.Log($"{_logStart} Player {player.OwnerClientId} was kicked!");
        PlayerKicked?.Invoke(player);
    }
    
    [ServerRpc(RequireOwnership = false)]
    public void CustomLayoutUploadRequestServerRpc(ServerRpcParams serverRpcParams = default)
    {
        var sender = serverRpcParams.Receive.SenderClientId;
        // Only the first request that arrives while the mode's custom layout is not loaded is
        // accepted, and only the sender is asked to upload.
        if (!_gameMode.CustomLayout.Loaded && !_customLayoutUploadAttempted)
        {
            _customLayoutUploadAttempted = true;
            var rpcParams = new ClientRpcParams
            {
                Send = new ClientRpcSendParams
                {
                    TargetClientIds = new ulong[] { sender }
                }
            };
            CustomLayoutUploadRequestClientRpc(rpcParams);
        }
    }

    [ClientRpc]
    private void CustomLayoutUploadRequestClientRpc(ClientRpcParams rpcParams = default)
    {
        Logger.Log($"{_logStart} CustomLayoutUploadRequestClientRpc");
        
        // The client cannot answer without a loaded PlayerLayout, and then it only logs an error.
        if (!PlayerLayout.ExistsAndLoaded)
        {
            Logger.LogError($"{_logStart} PlayerLayout ExistsAndLoaded is false!");
            return;
        }

        // Splits the layout text into at most three parts of up to 4001 characters each, at
        // 0..4001, 4001..8001 and 8001..12001. Example: 9000 characters are sent as 4001, 4000 and
        // 999 characters in three parts.
        int maxSize = 4000;
        int length = PlayerLayout.Instance.LayoutTxt.Length;
        int end = length > maxSize ? maxSize + 1 : length;
        var part1 = PlayerLayout.Instance.LayoutTxt[0..end];

        if (length > maxSize)
        {
            end = length > maxSize * 2 ? maxSize * 2 + 1 : length;
            var part2 = PlayerLayout.Instance.LayoutTxt[(maxSize + 1)..end];

            if (length > maxSize * 2)
            {
                end = length > maxSize * 3 ? maxSize * 3 + 1 : length;
                var part3 = PlayerLayout.Instance.LayoutTxt[(maxSize * 2 + 1)..end];
                UploadCustomLayoutServerRpc(part1, part2, part3);
                return;
            }
            UploadCustomLayoutServerRpc(part1, part2);
            return;
        }
        UploadCustomLayoutServerRpc(part1);
    }

    /// <summary>
    /// Any client may call this. It joins the parts in order and rejects text over 12000
    /// characters.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void UploadCustomLayoutServerRpc(params FixedString4096Bytes[] parts)
    {
        Logger.Log($"{_logStart} UploadCustomLayoutServerRpc");

        string layout = string.Empty;
        for (int i = 0; i < parts.Length; i++)
        {
            layout += parts[i].ToString();
        }

        if (layout.Length > 12000)
        {
            Logger.LogError($"{_logStart} Couldn't upload custom layout 'cause its length is > MaxSize!");
            return;
        }

        // After the layout is saved, the callback reshuffles map voting so it can take the new
        // layout into account.
        _gameMode.CustomLayout.Save(layout, parts, () => _mapVotingServer.PerformShuffle());
    }

    /// <summary>
    /// Server-only, and it acts only in X-Ball mode. It raises the concede event on the server and
    /// has every client raise it too; OnBuzzerPressed works the same way for the buzzer event.
    /// </summary>
    public void OnTeamConceded()
    {
        if (Utils.IsNotServer) return;

        if (_gameMode is GameModeXBall)
        {
            _xBallTeamConceded.Raise(true);
            OnTeamConcededClientRpc();
        }
    }

    public void OnBuzzerPressed()
    {
        if (Utils.IsNotServer) return;
        
        if (_gameMode is GameModeXBall)
        {
            _xBallBuzzerPressed.Raise(true);
            OnBuzzerPressedClientRpc();
        }
    }

    [ClientRpc]
    private void OnTeamConcededClientRpc()
    {
        _xBallTeamConceded.Raise(true);
    }

    [ClientRpc]
    public void OnBuzzerPressedClientRpc()
    {
        _xBallBuzzerPressed.Raise(true);
    }
    
    #endregion
}
