using System;
using System.Collections.Generic;

// A state of the match; the game's server moves the GameMode from one to the next.
public abstract class State { }

public class Preparation : State { }

public class FirstPreparation : Preparation { }

public class PlayersReady : State { }

public class InRound : State { }

public class CommonRoomFull : State { }

public static class ModesInfoProvider
{
    private static readonly Dictionary<Type, State> _states = new Dictionary<Type, State>();

    public static State FindState(Type stateType)
    {
        if (!_states.TryGetValue(stateType, out var state))
        {
            state = (State)Activator.CreateInstance(stateType);
            _states[stateType] = state;
        }

        return state;
    }
}
