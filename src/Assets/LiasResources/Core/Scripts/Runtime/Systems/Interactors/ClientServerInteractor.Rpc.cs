/*
 * On the server, a spawn request picks a template by prefab type, spawns it as the sender's player
 * object, counts it and raises the connection events. On clients, each ClientRpc writes the
 * received value into its cached field and then raises the matching event, so listeners read the
 * value that was just stored.
 */
using Unity.Netcode;
using UnityEngine;

// The RPCs of ClientServerInteractor: the server spawns and counts the clients in, the clients keep their copy.
public partial class ClientServerInteractor
{
    [ServerRpc(RequireOwnership = false)]
    private void RequestSpawnServerRpc(PlayerPrefabType prefabType, ServerRpcParams serverRpcParams = default)
    {
        var clientId = serverRpcParams.Receive.SenderClientId;
        // Any prefab type other than Player or InvisiblePlayer gets the spectator template.
        var template = prefabType == PlayerPrefabType.Player ? _playerTemplate
            : prefabType == PlayerPrefabType.InvisiblePlayer ? _invisiblePlayerTemplate
            : _spectatorTemplate;

        var playerObject = Instantiate(template);
        // The client that sent the request becomes the owner of the object.
        playerObject.GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId);

        // This count includes spectators, while ConnectedPlayers counts only objects with a
        // NetworkPlayer. For example, one player and one spectator give 2 and 1.
        _connectedClients++;

        var player = playerObject.GetComponent<NetworkPlayer>();
        if (player != null)
        {
            player.PlayerKicked += OnPlayerKicked;
            ConnectedPlayers++;
        }

        Logger.Log($"{_logStart} Client {clientId} spawned as {prefabType}");
        // This is raised after both counts are updated, so listeners receive the new totals.
        ClientConnected?.Invoke(clientId, prefabType, _connectedClients, _connectedPlayers);

        if (player != null) PlayerConnected?.Invoke(clientId);
    }

    [ClientRpc]
    private void InitClientRpc(GameMode.Modes mode, ushort timeToHold, ushort tagsToWin, ushort teamAPoints,
        ushort teamBPoints, ushort teamAKills, ushort teamBKills, ushort round)
    {
        _mode = mode;
        _timeToHoldKOTH = timeToHold;
        _tagsToWinKC = tagsToWin;
        _teamAPoints = teamAPoints;
        _teamBPoints = teamBPoints;
        _teamATags = teamAKills;
        _teamBTags = teamBKills;
        _round = round;
        // This is set before InitHappened, so listeners already see Initialized as true.
        Initialized = true;

        InitHappened?.Invoke();

        // Each client that has a local player then asks the server for its own init.
        if (PlayerUtils.LocalPlayer != null) RequestPlayerInitServerRpc();
    }

    [ClientRpc]
    private void OnWinningPointsChangedClientRpc(TeamName teamName, int winningPoints)
    {
        // Any team other than Red writes the B-side field.
        if (teamName == TeamName.Red) _teamAPoints = winningPoints;
        else _teamBPoints = winningPoints;
        WinningPointsChanged?.Invoke(teamName, winningPoints);
    }

    [ClientRpc]
    private void OnGameWinnerSetClientRpc(TeamName teamName)
    {
        _gameWinner = teamName;
        GameWinnerSet?.Invoke(teamName);
    }

    [ClientRpc]
    private void OnTeamPlayersChangedClientRpc(TeamName team, int amount)
    {
        if (team == TeamName.Red) _teamAPlayers = amount;
        else _teamBPlayers = amount;
        TeamPlayersChanged?.Invoke(team, amount);
    }

    [ClientRpc]
    private void OnTeamHoldTimeChangedClientRpc(TeamName teamName, float time)
    {
        if (teamName == TeamName.Red) _teamAHoldTime = time;
        else _teamBHoldTime = time;
        TeamHoldTimeChanged?.Invoke(teamName, time);
    }

    [ClientRpc]
    private void OnTeamKilledClientRpc(TeamName team)
    {
        TeamKilled?.Invoke(team);
    }

    [ClientRpc]
    private void OnTeamTagsChangedClientRpc(TeamName team, int count)
    {
        if (team == TeamName.Red) _teamATags = count;
        else _teamBTags = count;
        TeamTagsChanged?.Invoke(team, count);
    }

    [ClientRpc]
    private void OpenTeamChangerClientRpc(TeamName teamName)
    {
        TeamChangerOpenning?.Invoke(teamName);
    }

    [ClientRpc]
    private void CloseTeamChangerClientRpc(TeamName teamName)
    {
        TeamChangerClosing?.Invoke(teamName);
    }
}
