// Stand-in for Unity Netcode for GameObjects: one process holds the server and the client, as host mode does.
// There is no transport: a [ServerRpc] or [ClientRpc] method is a plain call that runs its body at once, and a
// [ServerRpc] called here was sent by this process's client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        private readonly Dictionary<ulong, NetworkClient> _clients = new Dictionary<ulong, NetworkClient>();

        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsListening => IsServer || IsClient;
        public ulong LocalClientId { get; private set; }
        public IReadOnlyDictionary<ulong, NetworkClient> ConnectedClients => _clients;
        public event Action<ulong> OnClientDisconnectCallback;

        private void OnEnable() => Singleton = this;

        public bool StartServer() => IsServer = true;

        public bool StartHost()
        {
            IsServer = IsClient = true;
            ConnectClient(ServerClientId);
            return true;
        }

        /// <summary>Starts a client only; it joins as client 1, the first id a server hands out.</summary>
        public bool StartClient()
        {
            IsClient = true;
            LocalClientId = 1;
            ConnectClient(LocalClientId);
            return true;
        }

        /// <summary>Stand-in call: a further client connects with this id.</summary>
        public void ConnectClient(ulong clientId) => _clients[clientId] = new NetworkClient();

        /// <summary>Stand-in for the transport: an RPC that a remote client sent runs on its target here, its
        /// ServerRpcParams naming that sender.</summary>
        public void ReceiveRpc(ulong senderClientId, NetworkBehaviour target, string rpcName, params object[] args)
        {
            var method = target.GetType().GetMethod(rpcName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var sent = new ServerRpcParams { Receive = new ServerRpcReceiveParams { SenderClientId = senderClientId } };
            method.Invoke(target, method.GetParameters().Length > args.Length ? args.Append(sent).ToArray() : args);
        }

        public void DisconnectClient(ulong clientId)
        {
            OnClientDisconnectCallback?.Invoke(clientId);
            var playerObject = _clients[clientId].PlayerObject;
            _clients.Remove(clientId);
            if (playerObject != null) Destroy(playerObject.gameObject);
        }
    }

    public class NetworkClient
    {
        public NetworkObject PlayerObject { get; internal set; }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; private set; }
        public bool IsPlayerObject { get; private set; }
        /// <summary>
        /// This stub does not check for a server; in Netcode, spawning from a client throws.
        /// </summary>
        public void Spawn()
        {
            foreach (var behaviour in GetComponentsInChildren<NetworkBehaviour>()) behaviour.OnNetworkSpawn();
        }

        public void SpawnAsPlayerObject(ulong clientId)
        {
            OwnerClientId = clientId;
            IsPlayerObject = true;
            NetworkManager.Singleton.ConnectedClients[clientId].PlayerObject = this;
            Spawn();
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        private static NetworkManager Manager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public bool IsServer => Manager != null && Manager.IsServer;
        public bool IsClient => Manager != null && Manager.IsClient;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : 0;
        public bool IsOwner => Manager != null && OwnerClientId == Manager.LocalClientId;
        public bool IsLocalPlayer => NetworkObject != null && NetworkObject.IsPlayerObject && IsOwner;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        public virtual void OnDestroy() { }
    }

    public enum NetworkVariableReadPermission { Everyone, Owner }
    public enum NetworkVariableWritePermission { Server, Owner }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        private T _value;

        /// <summary>
        /// The permissions are ignored here; in Netcode, a client writing a variable with Server
        /// write permission is refused.
        /// </summary>
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server) => _value = value;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                var previous = _value;
                _value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    /// <summary>
    /// RequireOwnership is never checked here; in Netcode, a non-owner's call to such a ServerRpc
    /// is refused with an error.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    /// <summary>
    /// Nothing here reads TargetClientIds; in Netcode, only the listed clients run the ClientRpc.
    /// </summary>
    public struct ClientRpcSendParams { public IReadOnlyList<ulong> TargetClientIds; }
    public struct ClientRpcParams { public ClientRpcSendParams Send; }

    public struct ServerRpcReceiveParams
    {
        private ulong? _senderClientId;
        public ulong SenderClientId
        {
            get => _senderClientId ?? NetworkManager.Singleton.LocalClientId;
            set => _senderClientId = value;
        }
    }

    public struct ServerRpcParams { public ServerRpcReceiveParams Receive; }
}
