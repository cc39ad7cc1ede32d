/*
 * Assembles a whole match in code: a NetworkManager started as host or dedicated server, an
 * inactive root holding the room data, the two start areas, the player and spectator templates,
 * the ClientServerInteractor with its network parts and game events, and an admin panel. The
 * public fields keep the pieces that callers drive afterwards. Spawn must come after Build, since
 * it uses the Interactor and InteractorInitialized that Build fills. Every game event is shared by
 * reference between a scene field and the matching interactor field.
 */
using System.Collections.Generic;
using System.Linq;
using MasterServerToolkit.MasterServer;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

// Builds one match scene as Unity would load it: every object inactive while its serialized fields are set,
// then activated. The network is started first (host, or the dedicated server) and the interactor spawned.
public class MatchScene
{
    public NetworkManager Network;
    public ClientServerInteractor Interactor;
    public GameModeInfo ModeInfo;
    /// <summary>
    /// Build hands this same instance to the RoomController and edits it afterwards, so IsPublic
    /// and the roomLevel option are seen through Room.Options. Its Password is what
    /// AdminPanelServer sends back as the join code.
    /// </summary>
    public RoomOptions RoomOptions = new RoomOptions { Password = "4821" };
    public RoomController Room;
    /// <summary>
    /// Each event is made by Event and is also stored in the interactor's field of that name, so
    /// listeners added here reach the instance the interactor raises.
    /// </summary>
    public GameEvent InteractorAvailable, InteractorInitialized, NetworkRestartHappened, ShouldQuitHappened, XBallBuzzerPressed, XBallTeamConceded;
    public StartArea RedArea, BlueArea;
    public AdminPanel AdminPanel;
    public GameObject PlayerTemplate;

    public static MatchScene Build(bool dedicatedServer = false, PlayerPrefabType prefabType = PlayerPrefabType.Player, bool publicRoom = false)
    {
        var scene = new MatchScene();
        scene.Network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        if (dedicatedServer) scene.Network.StartServer();
        else scene.Network.StartHost();

        var root = new GameObject("Match");
        // While the root is inactive, the added components do not run Awake or OnEnable, so they
        // wake only once every field is set and the root is activated.
        root.SetActive(false);
        var prefabs = Child(root, "Prefabs");
        // Prefabs stays inactive after the root is activated, so the templates under it never
        // wake. Instantiate without a parent puts the clone at the scene root with its own active
        // flag set, so the clones come up active.
        prefabs.SetActive(false);

        scene.ModeInfo = ScriptableObject.CreateInstance<GameModeInfo>()
            .Set("_timeForFirstPreparation", 20f).Set("_timeForPreparation", 10f)
            .Set("_timeForPlayersReady", 5f).Set("_timeForRound", 120f).Set("_hitCount", 3);
        scene.RoomOptions.IsPublic = publicRoom;
        scene.Room = new RoomController(scene.RoomOptions);
        scene.RoomOptions.CustomOptions.Set("roomLevel", "Field");
        var gameInfo = new GameInfoPacket();
        // This key carries the same public flag as RoomOptions.IsPublic for this room.
        gameInfo.Properties.Set("mst.roomIsPublic", publicRoom);
        Child(root, "ClientMasterInteractor").AddComponent<ClientMasterInteractor>()
            .Set("_gameInfo", gameInfo).Set("_modeInfo", scene.ModeInfo).Set("_playerPrefabType", prefabType);
        Child(root, "GameScenes").AddComponent<GameScenes>()
            .Set("_allMaps", new List<Map> { new Map(0, "CommonRoom"), new Map(1, "Field") });
        Child(root, "CommonRoom").AddComponent<CommonRoom>();
        scene.RedArea = Child(root, "RedStartArea").AddComponent<StartArea>().Set("_team", TeamName.Red);
        scene.BlueArea = Child(root, "BlueStartArea").AddComponent<StartArea>().Set("_team", TeamName.Blue);
        // The start areas are 40 units apart on z, red at -20 and blue at +20.
        scene.RedArea.transform.position = new Vector3(0, 0, -20);
        scene.BlueArea.transform.position = new Vector3(0, 0, 20);

        scene.PlayerTemplate = BuildPlayer(prefabs);
        // This is a second, separate object built the same way, used as the invisible template.
        // Both templates are named Player.
        var invisiblePlayer = BuildPlayer(prefabs);
        var spectator = Child(prefabs, "Spectator");
        spectator.AddComponent<NetworkObject>();

        // The interactor's network parts are added to the object that holds its NetworkObject, so
        // spawning that object reaches all of them.
        var interactorObject = Child(root, "ClientServerInteractor");
        interactorObject.AddComponent<NetworkObject>();
        scene.Interactor = interactorObject.AddComponent<ClientServerInteractor>();
        scene.InteractorAvailable = Event(scene.Interactor, "_interactorAvailableEvent");
        scene.InteractorInitialized = Event(scene.Interactor, "_interactorInitializedEvent");
        scene.NetworkRestartHappened = Event(scene.Interactor, "_networkRestartHappenedEvent");
        scene.ShouldQuitHappened = Event(scene.Interactor, "_shouldQuitHappenedEvent");
        scene.XBallBuzzerPressed = Event(scene.Interactor, "_xBallBuzzerPressed");
        scene.XBallTeamConceded = Event(scene.Interactor, "_xBallTeamConceded");
        scene.Interactor
            .Set("_mapVotingServer", interactorObject.AddComponent<MapVotingServer>().Set("_maps", new List<Map> { new Map(1, "Field"), new Map(2, "Forest") }))
            .Set("_concedeVoting", interactorObject.AddComponent<ConcedeVoting>())
            .Set("_adminPanelServer", interactorObject.AddComponent<AdminPanelServer>())
            .Set("_voiceChatNetwork", interactorObject.AddComponent<VoiceChatNetwork>())
            .Set("_rpcCallbacks", interactorObject.AddComponent<RpcCallbacks>())
            .Set("_tokenSpawner", interactorObject.AddComponent<TagSpawner>())
            .Set("_playerTemplate", scene.PlayerTemplate)
            .Set("_invisiblePlayerTemplate", invisiblePlayer)
            .Set("_spectatorTemplate", spectator);

        var panel = Child(root, "AdminPanel");
        var settings = Child(panel, "Settings");
        Child(settings, "HitCount").AddComponent<AdminPanelSetting>().Set("_control", settings.AddComponent<Toggle>());
        var joinSection = Child(panel, "JoinSection");
        // The join code view sits on JoinSection and the go-public button on the panel itself.
        scene.AdminPanel = panel.AddComponent<AdminPanel>()
            .Set("_joinSection", joinSection).Set("_joinCodeView", joinSection.AddComponent<TextMeshProUGUI>())
            .Set("_goPublicButton", panel.AddComponent<Button>()).Set("_settingsContainer", settings.transform);

        root.SetActive(true);
        // This listener is added after activation, so the admin panel gets InteractorInitialized
        // only from here on.
        scene.InteractorInitialized.AddListener(scene.AdminPanel.InitServerInteractor);
        return scene;
    }

    // Netcode spawns the interactor; the local player that it spawns gets its watches wired to the interactor's init.
    public void Spawn()
    {
        // The local player is looked up only after the spawn has run the interactor's
        // OnNetworkSpawn.
        Interactor.GetComponent<NetworkObject>().Spawn();
        var localPlayer = PlayerUtils.LocalPlayer;
        // Without a local player, as on a dedicated server, no watch gets wired.
        if (localPlayer != null)
        {
            foreach (var watch in localPlayer.GetComponentsInChildren<Watch>())
            {
                // Each call of Spawn adds both listeners again, so calling it twice doubles them.
                InteractorInitialized.AddListener(watch.Init);
                InteractorInitialized.AddListener(watch.InitPlayer);
            }
        }
    }

    // A player prefab: the network player with its eyes, camera and a watch on each wrist.
    private static GameObject BuildPlayer(GameObject prefabs)
    {
        var player = Child(prefabs, "Player");
        player.AddComponent<NetworkObject>();
        var network = player.AddComponent<NetworkPlayer>();
        player.AddComponent<Player>().Set("_network", network).Set("_blink", player.AddComponent<Blink>())
            .Set("_camera", Child(player, "Camera").AddComponent<Camera>());
        player.AddComponent<PlayerData>().Set("_networkPlayer", network);
        // LeftWatch is built first, then RightWatch.
        foreach (bool isLeft in new[] { true, false })
        {
            var wrist = Child(player, isLeft ? "LeftWatch" : "RightWatch");
            var visuals = Child(wrist, "Visuals");
            // This makes three children, Indicator0 to Indicator2, under Visuals.
            var indicators = Enumerable.Range(0, 3).Select(i => Child(visuals, $"Indicator{i}")).ToList();
            wrist.AddComponent<Watch>()
                .Set("visuals", visuals).Set("timeText", Child(visuals, "Time").AddComponent<TextMeshPro>())
                .Set("isLeft", isLeft).Set("indicators", indicators)
                .Set("red", new Color(1, 0, 0)).Set("blue", new Color(0, 0, 1))
                .Set("increaseScale", 1.5f).Set("_lerpSpeed", 0.5f)
                .Set("layerMask", (LayerMask)(1 << LayerMask.NameToLayer("Hands")));
        }
        return player;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        // With false, the child keeps its local transform as created, so it sits at the parent's
        // origin.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private static GameEvent Event(ClientServerInteractor interactor, string field)
    {
        var gameEvent = ScriptableObject.CreateInstance<GameEvent>();
        // Trim removes leading and trailing underscores, so _xBallBuzzerPressed becomes the name
        // xBallBuzzerPressed.
        gameEvent.name = field.Trim('_');
        interactor.Set(field, gameEvent);
        return gameEvent;
    }
}
