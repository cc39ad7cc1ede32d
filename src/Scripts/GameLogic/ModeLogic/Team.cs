/*
 * Holds one team's counters for a match: player count, winning points, tags and hold time. Each
 * setter stores the value and raises an event with it, even when the value is unchanged. The name
 * and start area are fixed at construction.
 */
using UnityEngine;
using UnityEngine.Events;

public enum TeamName
{
    Red,
    Blue
}

public class Team
{
    private int _count;
    private int _winningPoints;
    private int _tags;
    private float _holdTime;

    public event UnityAction<TeamName, int> TeamPlayersChanged;
    public event UnityAction<TeamName, int> WinningPointsChanged;
    public event UnityAction<TeamName, float> TeamHoldTimeChanged;
    public event UnityAction<TeamName> TeamKilled;
    public event UnityAction<Team, int> TeamTagsChanged;

    public Team(TeamName name, StartArea startArea)
    {
        Name = name;
        StartArea = startArea;
    }

    public TeamName Name { get; }
    public StartArea StartArea { get; }

    public int Count
    {
        get => _count;
        set
        {
            _count = value;
            TeamPlayersChanged?.Invoke(Name, _count);
        }
    }

    public int WinningPoints
    {
        get => _winningPoints;
        set
        {
            _winningPoints = value;
            WinningPointsChanged?.Invoke(Name, _winningPoints);
        }
    }

    public int Tags
    {
        get => _tags;
        set
        {
            _tags = value;
            // Unlike the other events, this one passes the Team itself rather than its name, so
            // listeners can read its other counters.
            TeamTagsChanged?.Invoke(this, _tags);
        }
    }

    public float HoldTime
    {
        get => _holdTime;
        set
        {
            _holdTime = value;
            TeamHoldTimeChanged?.Invoke(Name, _holdTime);
        }
    }

    public void Kill()
    {
        // This only raises TeamKilled and changes no counter.
        TeamKilled?.Invoke(Name);
    }
}

public class StartArea : MonoBehaviour
{
    [SerializeField] private TeamName _team;

    public TeamName Team => _team;
}
