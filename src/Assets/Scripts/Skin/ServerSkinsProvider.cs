/*
 * Keeps a single instance alive across scene loads so other code can reach the skin collection
 * assigned in the inspector.
 */
using UnityEngine;

public class ServerSkinsProvider : MonoBehaviour
{
    [SerializeField] private AllSkins _allSkins;


    // Instance
    public static ServerSkinsProvider Instance { get; private set; }

    public AllSkins AllSkins => _allSkins;


    // Unity methods
    private void Awake()
    {
        if (Instance != null)
        {
            // A later copy removes its whole GameObject and leaves Instance pointing at the first.
            Destroy(gameObject);
            return;
        }

        Instance = this;

        DontDestroyOnLoad(gameObject);
    }
}
