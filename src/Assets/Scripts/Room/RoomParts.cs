/*
 * Room parts the interactor holds. Most only store the interactor or game mode passed to their
 * Init. The map voting shuffles its map list, and the admin panel server sends the join code to
 * the client that asks and can make the room public. AdminPanelServer's RPCs read the
 * RoomController, so its Init must run first.
 */
using System.Collections.Generic;
using MasterServerToolkit.MasterServer;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MapVotingServer : NetworkBehaviour
{
    [SerializeField] private List<Map> _maps = new List<Map>();

    public ClientServerInteractor Interactor { get; private set; }

    public void Init(ClientServerInteractor interactor)
    {
        Interactor = interactor;
    }

    // Offers the maps in a new order.
    public void PerformShuffle()
    {
        // This is a Fisher–Yates shuffle. From the end, each index swaps with a random index at or
        // below it, so every order is equally likely. With zero or one map, nothing moves. With
        // two maps, i=1 and j is 0 or 1, giving a swap or none.
        var random = new System.Random();
        for (int i = _maps.Count - 1; i > 0; i--)
        {
            int j = random.Next(i + 1);
            (_maps[i], _maps[j]) = (_maps[j], _maps[i]);
        }

        Logger.Log("[MapVotingServer] Maps shuffled");
    }
}

public class ConcedeVoting : NetworkBehaviour
{
    public ClientServerInteractor Interactor { get; private set; }

    public void InitInteractor(ClientServerInteractor interactor)
    {
        Interactor = interactor;
    }
}

public class TagSpawner : NetworkBehaviour
{
    public GameMode GameMode { get; private set; }

    public void Init(GameMode mode)
    {
        GameMode = mode;
    }
}

public class CommonRoom : MonoBehaviour
{
    public ClientServerInteractor Interactor { get; private set; }

    public void InitServerInteractor(ClientServerInteractor interactor)
    {
        Interactor = interactor;
    }
}

public class RpcCallbacks : NetworkBehaviour { }

public class AdminPanelServer : NetworkBehaviour
{
    private const string _logStart = "[AdminPanelServer]";

    private RoomController _roomController;

    public NetworkVariable<bool> MadePublic = new NetworkVariable<bool>();

    public event UnityAction<string> JoinCodeChanged;

    public ClientServerInteractor Interactor { get; private set; }

    public void Init(GameModeInfo modeInfo, RoomController roomController, ClientServerInteractor interactor)
    {
        _roomController = roomController;
        Interactor = interactor;
        // This starts from the room's current flag, so a room built public already shows as
        // public.
        MadePublic.Value = roomController.Options.IsPublic;
    }

    [ServerRpc(RequireOwnership = false)]
    public void RequestJoinCodeServerRpc(ServerRpcParams serverRpcParams = default)
    {
        var clientId = serverRpcParams.Receive.SenderClientId;
        // The reply targets only the requesting client.
        var rpcParams = new ClientRpcParams
        {
            Send = new ClientRpcSendParams
            {
                TargetClientIds = new ulong[] { clientId }
            }
        };
        // The room password serves as the join code.
        JoinCodeClientRpc(_roomController.Options.Password, rpcParams);
    }

    [ClientRpc]
    private void JoinCodeClientRpc(string joinCode, ClientRpcParams rpcParams = default)
    {
        JoinCodeChanged?.Invoke(joinCode);
    }

    [ServerRpc(RequireOwnership = false)]
    public void GoPublicServerRpc()
    {
        // Both the room option and the network variable are set, so the room and the clients
        // agree.
        _roomController.Options.IsPublic = true;
        MadePublic.Value = true;
        Logger.Log($"{_logStart} Room is public now");
    }
}

// The control of one room setting in the admin panel.
public class AdminPanelSetting : MonoBehaviour
{
    [SerializeField] private Selectable _control;

    public void Init(ClientServerInteractor interactor, GameModeInfo modeInfo, bool interactable)
    {
        // Only the interactable flag is applied; interactor and modeInfo are not read.
        UpdateInteractableState(interactable);
    }

    public void UpdateInteractableState(bool state)
    {
        _control.interactable = state;
    }

    public void Dispose() { }
}
