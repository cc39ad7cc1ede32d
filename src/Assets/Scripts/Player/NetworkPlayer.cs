/*
 * Holds a networked player's team, start position and match flags, plus a static registry that
 * each player joins on network spawn and leaves on destroy. The hit count lives in a
 * NetworkVariable, so values the server sets reach the clients. The move RPC runs on clients and
 * sets the transform directly. Alongside are a holder that links a GameObject to its NetworkPlayer
 * and a voice-ban flag with its event.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

public class NetworkPlayer : NetworkBehaviour
{
    [SerializeField] private TeamName _teamName;
    [SerializeField] private bool _inTeam;
    [SerializeField] private Vector3 _targetStartPos;

    private const string _logStart = "[NetworkPlayer]";

    /// <summary>
    /// With Netcode's default permissions every client can read this and only the server can write
    /// it.
    /// </summary>
    public NetworkVariable<int> NetworkHitCount = new NetworkVariable<int>();

    public event UnityAction<NetworkPlayer> PlayerKicked;

    public TeamName TeamName => _teamName;
    public bool InTeam => _inTeam;
    public Vector3 TargetStartPos => _targetStartPos;
    public bool PreparationFinished { get; set; }
    public bool SpawnKilled { get; private set; }
    public bool MidGameJoinInitFinished { get; private set; }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        // Registering at network spawn rather than in Awake means Count covers only the players
        // the network has spawned.
        PlayersRegistry.Register(this);
    }

    public override void OnDestroy()
    {
        // Removing a player that was never registered does nothing, since List.Remove just returns
        // false.
        PlayersRegistry.Unregister(this);
        base.OnDestroy();
    }

    [ClientRpc]
    public void MoveToPointClientRpc(Vector3 point, bool log)
    {
        if (log) Logger.Log($"{_logStart} [Player {OwnerClientId}] Moving to {point}");
        transform.position = point;
    }

    public void SpawnKill()
    {
        // Once this runs, Player.AliveInRound reads false.
        SpawnKilled = true;
    }

    public void OnMidGameJoinInitFinished(ClientServerInteractor interactor)
    {
        MidGameJoinInitFinished = true;
        Logger.Log($"{_logStart} [Player {OwnerClientId}] Mid-game join init finished");
    }

    public void Kick()
    {
        PlayerKicked?.Invoke(this);
    }
}

// The players spawned in this match.
public static class PlayersRegistry
{
    private static readonly List<NetworkPlayer> _players = new List<NetworkPlayer>();

    public static int Count => _players.Count;

    public static void Register(NetworkPlayer player)
    {
        _players.Add(player);
    }

    public static void Unregister(NetworkPlayer player)
    {
        _players.Remove(player);
    }
}

public class PlayerData : MonoBehaviour
{
    [SerializeField] private NetworkPlayer _networkPlayer;

    public NetworkPlayer NetworkPlayer => _networkPlayer;
}

public class Paintball_Marker : NetworkBehaviour { }

public class Violations : MonoBehaviour
{
    public static Violations Instance { get; private set; }

    public event UnityAction VoiceBanApplied;

    public bool HasVoiceBan { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void ApplyVoiceBan()
    {
        HasVoiceBan = true;
        VoiceBanApplied?.Invoke();
    }
}
