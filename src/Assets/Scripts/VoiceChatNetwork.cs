/*
 * Hands the server's voice channel name to clients over Netcode RPCs. A client calls
 * RequestChannelNameServerRpc and later receives the server's name through ChannelNameInitialized.
 */
using System;
using Unity.Netcode;
using UnityEngine.Events;
using UnityEngine;

public class VoiceChatNetwork : NetworkBehaviour
{
    public event UnityAction<string> ChannelNameInitialized;
    private string _channelName;

    private void Awake()
    {
        // Every instance makes its own name from the first 29 of the 32 hex characters of a new
        // GUID; a client replaces its name with the server's when the reply arrives.
        _channelName = Guid.NewGuid().ToString("N").Substring(0, 29);
    }

    /// <summary>
    /// RequireOwnership = false lets any client call this, not just the object's owner.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void RequestChannelNameServerRpc(ServerRpcParams serverRpcParams = default)
    {
        var requesterId = serverRpcParams.Receive.SenderClientId;
        ulong[] targetClients = new ulong[] { requesterId };
        // Targets only the requesting client, so no other client receives the reply.
        ClientRpcParams clientRpcParams = new ClientRpcParams { Send = new ClientRpcSendParams { TargetClientIds = targetClients } };

        InitChannelNameClientRpc(_channelName, clientRpcParams);
    }

    [ClientRpc]
    private void InitChannelNameClientRpc(string channelName, ClientRpcParams clientRpcParams = default)
    {
        _channelName = channelName;
        ChannelNameInitialized?.Invoke(_channelName);
    }
}
