/*
 * Holds maps listed in the inspector and indexes them by scene name in Awake. One instance
 * survives scene loads, and later copies destroy themselves before indexing.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Map
{
    [SerializeField] private int _id;
    [SerializeField] private string _sceneName;

    public Map(int id, string sceneName)
    {
        _id = id;
        _sceneName = sceneName;
    }

    public int Id => _id;
    public string SceneName => _sceneName;
}

// The maps of the game, by scene name and by id.
public class GameScenes : MonoBehaviour
{
    [SerializeField] private List<Map> _allMaps = new List<Map>();

    public static GameScenes Instance { get; private set; }

    public List<Map> AllMaps => _allMaps;
    public Dictionary<string, Map> Maps { get; } = new Dictionary<string, Map>();

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        foreach (var map in _allMaps)
        {
            // The indexer is used instead of Add, so two maps with the same scene name don't
            // throw; the later one in the list wins.
            Maps[map.SceneName] = map;
        }

        DontDestroyOnLoad(gameObject);
    }
}
