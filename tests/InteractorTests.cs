/*
 * Builds match scenes as a dedicated server or a host, optionally choosing a prefab type or a
 * public room, then spawns and initialises their ClientServerInteractor with a game mode. Each
 * test changes mode states, team values, client connections or layouts and compares the
 * interactor's mirrored values and the events it raises, logged as strings in _events. In many
 * expected lists each entry appears twice, consistent with a change being reported on the server
 * and again on the clients. Tests that build several scenes in one method call Engine.Quit before
 * building the next one.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

// ClientServerInteractor relays the dedicated server's match to the clients.
public class InteractorTests : SceneTest
{
    /// <summary>
    /// Because xUnit creates a fresh instance per test, this log starts empty in each test. Only
    /// the looping test clears it by hand between rounds.
    /// </summary>
    private readonly List<string> _events = new List<string>();

    /// <summary>
    /// Spawns the scene's networked objects first and then hands the mode to the interactor's Init.
    /// Returning the mode lets callers keep it in one line.
    /// </summary>
    private GameMode StartServerMatch(MatchScene scene, GameMode mode)
    {
        scene.Spawn();
        scene.Interactor.Init(mode);
        return mode;
    }

    /// <summary>
    /// Red is built on the red area and blue on the blue area. The state becomes CommonRoomFull
    /// before CreateTeams and InitTeams run, and later assertions read red as team A and blue as
    /// team B.
    /// </summary>
    private (Team, Team) StartTeams(MatchScene scene, GameMode mode)
    {
        var teams = (new Team(TeamName.Red, scene.RedArea), new Team(TeamName.Blue, scene.BlueArea));
        mode.State = new CommonRoomFull();
        mode.CreateTeams(teams.Item1, teams.Item2);
        mode.InitTeams();
        return teams;
    }

    [Fact]
    public void ServerInitTakesTheModeAndInitialisesTheRoomParts()
    {
        var scene = MatchScene.Build(dedicatedServer: true);
        var interactor = scene.Interactor;
        // The C# event InitHappened is expected to fire before the InteractorInitialized
        // UnityEvent, as the "init", "event" order shows.
        interactor.InitHappened += () => _events.Add("init");
        scene.InteractorInitialized.AddListener(() => _events.Add("event"));
        // The KOTH mode is given 90, which the interactor exposes as TimeToHoldKOTH.
        var mode = StartServerMatch(scene, new GameModeKOTH(scene.ModeInfo, scene.Room, 90));

        Assert.Equal(GameMode.Modes.KOTH, interactor.Mode);
        Assert.Equal(90, interactor.TimeToHoldKOTH);
        Assert.True(interactor.Initialized);
        Assert.Equal(new[] { "init", "event" }, _events);
        // Init is expected to hand the interactor to each room part: concede voting, map voting,
        // the common room and the admin panel. The tag spawner receives the mode instead.
        Assert.Same(interactor, interactor.ConcedeVoting.Interactor);
        Assert.Same(interactor, interactor.MapVotingServer.Interactor);
        Assert.Same(interactor, Object.FindObjectOfType<CommonRoom>().Interactor);
        Assert.Same(mode, interactor.GetComponent<TagSpawner>().GameMode);
        Assert.Same(interactor, interactor.AdminPanelServer.Interactor);

        Engine.Quit();
        scene = MatchScene.Build(dedicatedServer: true);
        StartServerMatch(scene, new GameModeKillConfirmed(scene.ModeInfo, scene.Room, 7));
        // For kill confirmed, the mode's 7 reappears as TagsToWinKC.
        Assert.Equal(7, scene.Interactor.TagsToWinKC);
    }

    [Fact]
    public void ModeStatesReachServerAndClientsAndCommonRoomFullSendsTheLevelMap()
    {
        var scene = MatchScene.Build(dedicatedServer: true);
        var mode = StartServerMatch(scene, new GameMode(GameMode.Modes.Classic, scene.ModeInfo, scene.Room));
        var states = new List<State>();
        scene.Interactor.ModeStateChanged += states.Add;
        scene.Interactor.CommonRoomIsFull += id => _events.Add($"map {id}");

        var preparation = new Preparation();
        mode.State = preparation;
        // The first state received is the very instance assigned. The second is only required to
        // be a Preparation, and CurrentState is the shared instance that
        // ModesInfoProvider.FindState returns for that type.
        Assert.Same(preparation, states[0]);
        Assert.IsType<Preparation>(states[1]);
        Assert.Same(ModesInfoProvider.FindState(typeof(Preparation)), scene.Interactor.CurrentState);

        mode.State = new CommonRoomFull();
        // Entering CommonRoomFull reports level map id 1 twice.
        Assert.Equal(new[] { "map 1", "map 1" }, _events);
        Assert.IsType<CommonRoomFull>(scene.Interactor.CurrentState);
    }

    [Fact]
    public void ScoresReachTheClientsCopyAndEvents()
    {
        var scene = MatchScene.Build(dedicatedServer: true);
        var mode = StartServerMatch(scene, new GameModeXBall(scene.ModeInfo, scene.Room));
        var interactor = scene.Interactor;
        interactor.WinningPointsChanged += (team, points) => _events.Add($"points {team} {points}");
        interactor.TeamHoldTimeChanged += (team, time) => _events.Add($"hold {team} {time}");
        interactor.TeamTagsChanged += (team, tags) => _events.Add($"tags {team} {tags}");
        interactor.TeamKilled += team => _events.Add($"killed {team}");
        interactor.ModeRoundChanged += round => _events.Add($"round {round}");
        interactor.GameWinnerSet += team => _events.Add($"winner {team}");
        interactor.TeamPlayersChanged += (team, count) => _events.Add($"players {team} {count}");
        interactor.CommonRoomWaitingTimeChanged += time => _events.Add($"waiting {time}");
        interactor.XBallTimeChanged += time => _events.Add($"xball {time}");
        var (red, blue) = StartTeams(scene, mode);

        red.WinningPoints = 2;
        blue.HoldTime = 12.5f;
        red.Tags = 4;
        blue.Kill();
        mode.Round = 3;
        mode.GameWinner = TeamName.Blue;
        red.Count = 5;
        mode.CommonRoomWaitingTime = 30;
        ((GameModeXBall)mode).Time = 42.7f;

        // Red's 2 points and 4 tags land in the team A fields and blue's 12.5 hold time in team B,
        // while TeamBPoints stays 0 because blue's points were never set.
        Assert.Equal((2, 0, 12.5f, 4, 3), (interactor.TeamAPoints, interactor.TeamBPoints, interactor.TeamBHoldTime, interactor.TeamATags, interactor.Round));
        // Most entries come in pairs. The team count shows up only once, and the XBall time shows
        // up as 42.7 and then as 42, with the fraction dropped in its second report.
        Assert.Equal(new[]
        {
            "points Red 2", "points Red 2", "hold Blue 12.5", "hold Blue 12.5", "tags Red 4", "tags Red 4",
            "killed Blue", "killed Blue", "round 3", "round 3", "winner Blue", "winner Blue", "players Red 5",
            "waiting 30", "waiting 30", "xball 42.7", "xball 42",
        }, _events);
    }

    [Fact]
    public void JoiningClientIsSpawnedAsItsPrefabTypeCountedInAndInitialised()
    {
        // Runs the whole join once as a player and once as a spectator, each in a fresh scene.
        foreach (var prefabType in new[] { PlayerPrefabType.Player, PlayerPrefabType.Spectator })
        {
            _events.Clear();
            var scene = MatchScene.Build(prefabType: prefabType);
            var interactor = scene.Interactor;
            interactor.ClientConnected += (id, type, clients, players) => _events.Add($"client {id} {type} {clients} {players}");
            interactor.PlayerConnected += id => _events.Add($"player {id}");
            interactor.InitHappened += () => _events.Add("init");
            var mode = StartServerMatch(scene, new GameModeKOTH(scene.ModeInfo, scene.Room, 60));
            // The team values 1 to 5 are set after Init, so the later assertion shows the
            // interactor picked up these changes, not just its starting values.
            var (red, blue) = StartTeams(scene, mode);
            (red.WinningPoints, blue.WinningPoints, red.Tags, blue.Tags, mode.Round) = (1, 2, 3, 4, 5);

            var playerObject = NetworkManager.Singleton.ConnectedClients[0].PlayerObject;
            bool isPlayer = prefabType == PlayerPrefabType.Player;
            Assert.Equal(isPlayer, playerObject.GetComponent<Player>() != null);
            // A joining player gives "client 0 Player 1 1", meaning one client and one player,
            // then a player event. A spectator gives "client 0 Spectator 1 0" and no player event.
            // Init comes last in both cases.
            Assert.Equal(isPlayer ? new[] { "client 0 Player 1 1", "player 0", "init" } : new[] { "client 0 Spectator 1 0", "init" }, _events);
            Frames(1);
            // One more frame must leave "init" as the last event.
            Assert.Equal("init", _events.Last());
            // TimeToHoldKOTH is 60 from the mode, and the team fields map red to A and blue to B.
            Assert.Equal((GameMode.Modes.KOTH, 60f, 1, 2, 3, 4, 5), (interactor.Mode, interactor.TimeToHoldKOTH,
                interactor.TeamAPoints, interactor.TeamBPoints, interactor.TeamATags, interactor.TeamBTags, interactor.Round));
            Engine.Quit();
        }
    }

    [Fact]
    public void JoiningPlayerOpensItsEyesAndMidGameIsSpawnKilledFirst()
    {
        // Runs once with a player joining before the game and once with one joining mid-game.
        foreach (bool midGame in new[] { false, true })
        {
            var scene = MatchScene.Build();
            var mode = StartServerMatch(scene, new GameMode(GameMode.Modes.Classic, scene.ModeInfo, scene.Room));
            mode.GameInProgress = midGame;
            var player = PlayerUtils.LocalPlayer;
            // The local player's eyes are closed before the first frame.
            Assert.False(player.Blink.EyesOpen);

            Frames(1);
            // After one frame, a player joining before the game has its eyes open. A mid-game
            // joiner is instead spawn-killed with its eyes still closed.
            Assert.Equal(!midGame, player.Blink.EyesOpen);
            Assert.Equal(midGame, player.Network.SpawnKilled);
            Frames(1);
            Assert.True(player.Blink.EyesOpen);
            // By the second frame every player's eyes are open, and only the mid-game joiner
            // reports its join init as finished.
            Assert.Equal(midGame, player.Network.MidGameJoinInitFinished);

            var network = NetworkManager.Singleton;
            // A second client, id 1, joins through the spawn and init RPCs. It is spawn-killed
            // only when the game is already in progress.
            network.ConnectClient(1);
            network.ReceiveRpc(1, scene.Interactor, "RequestSpawnServerRpc", PlayerPrefabType.Player);
            network.ReceiveRpc(1, scene.Interactor, "RequestPlayerInitServerRpc");
            Assert.Equal(midGame, network.ConnectedClients[1].PlayerObject.GetComponent<NetworkPlayer>().SpawnKilled);
            Engine.Quit();
        }
    }

    [Fact]
    public void LeavingClientsAreCountedDownAndKickedPlayersRaised()
    {
        var scene = MatchScene.Build(dedicatedServer: true);
        StartServerMatch(scene, new GameMode(GameMode.Modes.Classic, scene.ModeInfo, scene.Room));
        var network = NetworkManager.Singleton;
        var interactor = scene.Interactor;
        interactor.ClientDisconnected += (id, type, clients, players) => _events.Add($"left {id} {type} {clients} {players}");
        interactor.PlayerDisconnected += id => _events.Add($"player left {id}");
        interactor.PlayerKicked += player => _events.Add($"kicked {player.OwnerClientId}");
        interactor.ConnectedPlayersChanged += players => _events.Add($"players {players}");
        network.ConnectClient(1);
        network.ConnectClient(2);
        network.ReceiveRpc(1, interactor, "RequestSpawnServerRpc", PlayerPrefabType.Player);
        network.ReceiveRpc(2, interactor, "RequestSpawnServerRpc", PlayerPrefabType.Spectator);
        // Client 1 spawned as a player and client 2 as a spectator, so there are 2 clients and 1
        // player.
        Assert.Equal((2, 1), (interactor.ConnectedClients, interactor.ConnectedPlayers));

        network.ConnectedClients[1].PlayerObject.GetComponent<NetworkPlayer>().Kick();
        network.DisconnectClient(2);
        network.DisconnectClient(1);
        // The kick reports players 1 before the kicked event. Client 2 leaving reports 1 client
        // and 1 player. Client 1 leaving drops players to 0 first and then reports both its
        // departure as a client and as a player.
        Assert.Equal(new[] { "players 1", "kicked 1", "left 2 Spectator 1 1", "players 0", "left 1 Player 0 0", "player left 1" }, _events);
    }

    [Fact]
    public void CustomLayoutIsAskedForOnceUploadedInPartsAndShufflesTheMaps()
    {
        // text repeats the alphabet for 9000 characters, while the other layout is 12002
        // characters long. Only the 9000-character layout is expected to load.
        string text = string.Concat(Enumerable.Range(0, 9000).Select(i => (char)('a' + i % 26)));
        foreach (var layoutTxt in new[] { new string('x', 12001) + "y", text })
        {
            var scene = MatchScene.Build();
            var mode = StartServerMatch(scene, new GameMode(GameMode.Modes.Classic, scene.ModeInfo, scene.Room));
            new GameObject("PlayerLayout").AddComponent<PlayerLayout>().Set("_layoutTxt", layoutTxt);
            scene.Interactor.CustomLayoutUploadRequestServerRpc();
            Assert.Equal(layoutTxt == text, mode.CustomLayout.Loaded);
            // Maps are shuffled only when the upload succeeds.
            Assert.Equal(layoutTxt == text, Logs.Contains("Log: [MapVotingServer] Maps shuffled"));

            // The second request offers a different, short layout. The loaded layout must still be
            // the first text, showing it is taken only once. After a failed first upload it stays
            // null.
            PlayerLayout.Instance.Set("_layoutTxt", "short");
            scene.Interactor.CustomLayoutUploadRequestServerRpc();
            Assert.Equal(layoutTxt == text ? text : null, mode.CustomLayout.Layout);
            Engine.Quit();
        }
        // Across both rounds exactly one upload error is logged, and that comes from the
        // 12002-character layout.
        Assert.Single(Logs, log => log.StartsWith("Error: [ClientServerInteractor] Couldn't upload custom layout"));
    }

    [Fact]
    public void StartAreasAreSwappedOnceOnServerAndClients()
    {
        var scene = MatchScene.Build();
        var mode = StartServerMatch(scene, new GameMode(GameMode.Modes.Classic, scene.ModeInfo, scene.Room));
        StartTeams(scene, mode);

        // The expected swap puts red at z 20 facing (0, 0, -1) and gives blue a z scale of -1,
        // placed at z -20.
        scene.Interactor.SwapStartAreasRequest();
        Assert.Equal(new Vector3(0, 0, 20), scene.RedArea.transform.position);
        Assert.Equal(new Vector3(0, 0, -20), scene.BlueArea.transform.position);
        Assert.Equal(new Vector3(0, 0, -1), scene.RedArea.transform.forward);
        Assert.Equal(new Vector3(1, 1, -1), scene.BlueArea.transform.localScale);
    }

    [Fact]
    public void TeamChangerQuitRestartAndPlayerSyncsReachTheClients()
    {
        var scene = MatchScene.Build(dedicatedServer: true);
        var mode = StartServerMatch(scene, new GameMode(GameMode.Modes.Classic, scene.ModeInfo, scene.Room));
        var interactor = scene.Interactor;
        // The team counts 3 and 2 are set before the listeners exist, so they are reported only by
        // the later sync call.
        var (red, blue) = StartTeams(scene, mode);
        (red.Count, blue.Count) = (3, 2);
        interactor.TeamChangerOpenning += team => _events.Add($"open {team}");
        interactor.TeamChangerClosing += team => _events.Add($"close {team}");
        interactor.TeamPlayersChanged += (team, count) => _events.Add($"{team} {count}");
        interactor.ConnectedPlayersChanged += players => _events.Add($"connected {players}");
        scene.ShouldQuitHappened.AddListener(() => _events.Add("quit"));
        scene.NetworkRestartHappened.AddListener(() => _events.Add("restart"));

        interactor.OpenTeamChanger(TeamName.Red);
        interactor.CloseTeamChanger(TeamName.Blue);
        interactor.SendQuitEvent();
        interactor.NetworkRestart();
        interactor.SyncTeamPlayersServerRpc();
        interactor.SyncConnectedPlayers(4);
        // Opening and closing the team changer each report twice, while quit, restart, the red and
        // blue counts and the connected total each report once.
        Assert.Equal(new[] { "open Red", "open Red", "close Blue", "close Blue", "quit", "restart", "Red 3", "Blue 2", "connected 4" }, _events);
        // SyncConnectedPlayers also stores the 4 it sends.
        Assert.Equal(4, interactor.ConnectedPlayers);
    }

    [Fact]
    public void XBallEventsAndCoverFeatureFollowTheModeAndRoom()
    {
        // Runs once with classic mode in a non-public room and once with XBall in a public room.
        foreach (bool xBallPublicRoom in new[] { false, true })
        {
            var scene = MatchScene.Build(dedicatedServer: true, publicRoom: xBallPublicRoom);
            StartServerMatch(scene, xBallPublicRoom ? new GameModeXBall(scene.ModeInfo, scene.Room) : new GameMode(GameMode.Modes.Classic, scene.ModeInfo, scene.Room));
            int raised = 0;
            scene.XBallBuzzerPressed.AddListener(() => raised++);
            scene.XBallTeamConceded.AddListener(() => raised++);
            scene.Interactor.CoverFeatureDisabled += () => raised++;

            scene.Interactor.OnBuzzerPressed();
            scene.Interactor.OnTeamConceded();
            scene.Interactor.DisableCoverFeature();
            // Together the three calls raise 5 listener calls in the XBall public room and none in
            // the classic room.
            Assert.Equal(xBallPublicRoom ? 5 : 0, raised);
            Engine.Quit();
        }
    }
}
