/*
 * Holds a mode's settings asset: preparation, ready and round durations and a hit count. The
 * durations are read-only. Only HitCount can change at runtime, and its event fires only on a real
 * change.
 */
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "NewGameModeInfo", menuName = "SO/GameModeInfo", order = 51)]
public class GameModeInfo : ScriptableObject
{
    [SerializeField] private float _timeForFirstPreparation;
    [SerializeField] private float _timeForPreparation;
    [SerializeField] private float _timeForPlayersReady;
    [SerializeField] private float _timeForRound;
    [SerializeField] private int _hitCount;

    public event UnityAction<int> HitCountChanged;

    public float TimeForFirstPreparation => _timeForFirstPreparation;
    public float TimeForPreparation => _timeForPreparation;
    public float TimeForPlayersReady => _timeForPlayersReady;
    public float TimeForRound => _timeForRound;

    public int HitCount
    {
        get => _hitCount;
        set
        {
            // Setting 3 and then 3 again raises HitCountChanged once.
            if (_hitCount == value) return;
            _hitCount = value;
            HitCountChanged?.Invoke(_hitCount);
        }
    }
}
