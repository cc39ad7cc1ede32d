/*
 * Models the match as the dedicated server holds it: mode kind, settings asset, room, teams,
 * custom layout, current state, round, waiting time and winner. Each setter stores the value and
 * then raises its event, with no check for an unchanged value, so assigning the same state again
 * still fires StateChanged. The subclasses add one per-mode value each: a capture-point hold time,
 * a fixed tag target, or a time with its own event.
 */
using MasterServerToolkit.MasterServer;
using Unity.Collections;
using UnityEngine.Events;

// The match as the dedicated server keeps it. The rules that move it on belong to the game's server:
// each value is set from outside, and setting one raises its event.
public class GameMode
{
    public enum Modes
    {
        Classic,
        KOTH,
        KillConfirmed,
        XBall
    }

    private State _state;
    private int _round;
    private float _commonRoomWaitingTime;
    private TeamName _gameWinner;

    public event UnityAction<State, State> StateChanged;
    public event UnityAction TeamsCreated;
    public event UnityAction TeamsInited;
    public event UnityAction<TeamName> GameWinnerSet;
    public event UnityAction<float> CommonRoomWaitingTimeChanged;
    public event UnityAction<int> RoundChanged;

    public GameMode(Modes modeName, GameModeInfo modeInfo, RoomController roomController)
    {
        ModeName = modeName;
        ModeInfo = modeInfo;
        RoomController = roomController;
    }

    public Modes ModeName { get; }
    public GameModeInfo ModeInfo { get; }
    public RoomController RoomController { get; }
    /// <summary>
    /// This reads the controller's options on every access, and throws if RoomController is null.
    /// </summary>
    public RoomOptions RoomOptions => RoomController.Options;
    public CustomLayout CustomLayout { get; } = new CustomLayout();
    public Team TeamA { get; private set; }
    public Team TeamB { get; private set; }
    public bool GameInProgress { get; set; }

    public State State
    {
        get => _state;
        set
        {
            var prevState = _state;
            _state = value;
            // Listeners get the old and the new state, e.g. (Preparation, InRound) when the round
            // follows preparation; on the first assignment the old state is null.
            StateChanged?.Invoke(prevState, _state);
        }
    }

    public int Round
    {
        get => _round;
        set
        {
            _round = value;
            RoundChanged?.Invoke(_round);
        }
    }

    public float CommonRoomWaitingTime
    {
        get => _commonRoomWaitingTime;
        set
        {
            _commonRoomWaitingTime = value;
            CommonRoomWaitingTimeChanged?.Invoke(_commonRoomWaitingTime);
        }
    }

    public TeamName GameWinner
    {
        get => _gameWinner;
        set
        {
            _gameWinner = value;
            GameWinnerSet?.Invoke(_gameWinner);
        }
    }

    public void CreateTeams(Team teamA, Team teamB)
    {
        // TeamsCreated fires only after both teams are set, so listeners can already read TeamA
        // and TeamB.
        TeamA = teamA;
        TeamB = teamB;
        TeamsCreated?.Invoke();
    }

    public void InitTeams()
    {
        // This only raises the event and changes no state.
        TeamsInited?.Invoke();
    }
}

public class GameModeKOTH : GameMode
{
    public class CapturePoint
    {
        public float TimeToHold { get; set; }
    }

    public GameModeKOTH(GameModeInfo modeInfo, RoomController roomController, float timeToHold)
        : base(Modes.KOTH, modeInfo, roomController)
    {
        // The CapturePointInfo initializer runs before the base constructor, so the object already
        // exists when this line sets it.
        CapturePointInfo.TimeToHold = timeToHold;
    }

    public CapturePoint CapturePointInfo { get; } = new CapturePoint();
}

public class GameModeKillConfirmed : GameMode
{
    public GameModeKillConfirmed(GameModeInfo modeInfo, RoomController roomController, int tagsToWin)
        : base(Modes.KillConfirmed, modeInfo, roomController)
    {
        TagsToWin = tagsToWin;
    }

    public int TagsToWin { get; }
}

public class GameModeXBall : GameMode
{
    private float _time;

    public event UnityAction<float> TimeChanged;

    public GameModeXBall(GameModeInfo modeInfo, RoomController roomController)
        : base(Modes.XBall, modeInfo, roomController) { }

    public float Time
    {
        get => _time;
        set
        {
            _time = value;
            TimeChanged?.Invoke(_time);
        }
    }
}

// A layout of the field that a player uploaded for this match.
public class CustomLayout
{
    public bool Loaded { get; private set; }
    public string Layout { get; private set; }

    public void Save(string layout, FixedString4096Bytes[] parts, UnityAction onSaved)
    {
        // The layout is stored and marked loaded before onSaved runs, so the callback already sees
        // Loaded as true.
        Layout = layout;
        Loaded = true;
        onSaved?.Invoke();
    }
}
