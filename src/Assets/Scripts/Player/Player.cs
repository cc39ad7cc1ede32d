/*
 * Links a player's network state, camera and eyelids, and finds the local player. AliveInRound is
 * the negation of the spawn-kill flag. LocalPlayer scans every active Player on each call and
 * returns the first that is local or passes Utils.IsOffline, or null if none does.
 */
using Unity.Netcode;
using UnityEngine;

public enum PlayerPrefabType
{
    Player,
    InvisiblePlayer,
    Spectator
}

public class Player : NetworkBehaviour
{
    [SerializeField] private NetworkPlayer _network;
    [SerializeField] private Camera _camera;
    [SerializeField] private Blink _blink;

    public NetworkPlayer Network => _network;
    public Camera Camera => _camera;
    public Blink Blink => _blink;
    public bool AliveInRound => !_network.SpawnKilled;
    public bool IsLocalOrOffline => Utils.IsOffline || IsLocalPlayer;
}

// The player's eyelids: closed until the player is initialized.
public class Blink : MonoBehaviour
{
    public bool EyesOpen { get; private set; }

    public void OpenEyes(bool open, bool instant)
    {
        EyesOpen = open;
    }
}

public static class PlayerUtils
{
    public static Player LocalPlayer
    {
        get
        {
            foreach (var player in Object.FindObjectsOfType<Player>())
            {
                if (player.IsLocalOrOffline) return player;
            }

            return null;
        }
    }
}
