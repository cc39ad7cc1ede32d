/*
 * Keeps the joined room's game info, mode settings and player prefab type, all set in the
 * inspector, on one instance that survives scene loads and is reached through the static Instance.
 */
using MasterServerToolkit.MasterServer;
using UnityEngine;

// The room this client joined on the master server.
public class ClientMasterInteractor : MonoBehaviour
{
    [SerializeField] private GameInfoPacket _gameInfo = new GameInfoPacket();
    [SerializeField] private GameModeInfo _modeInfo;
    [SerializeField] private PlayerPrefabType _playerPrefabType;

    public static ClientMasterInteractor Instance { get; private set; }

    public GameInfoPacket GameInfo => _gameInfo;
    public GameModeInfo ModeInfo => _modeInfo;
    public PlayerPrefabType PlayerPrefabType => _playerPrefabType;

    private void Awake()
    {
        if (Instance != null)
        {
            // The first instance wins: any later one destroys its whole GameObject and returns
            // before it can replace Instance.
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
