/*
 * Counts a game-mode phase timer down on a text label. Each mode state change from the interactor
 * looks up that phase's duration in GameModeInfo and restarts the countdown. Tick, which the owner
 * calls every frame, subtracts frame time and redraws until the timer reaches zero. The
 * constructor subscribes to the interactor, so Dispose must be called to unsubscribe.
 */
using System;
using TMPro;
using UnityEngine;

public class WatchUpdater : IDisposable
{
    private DateTime _time;

    protected TMP_Text TimeText;
    protected bool IsLeft;
    protected ClientServerInteractor Interactor;
    protected GameModeInfo ModeInfo;

    protected bool IsRight => !IsLeft;

    public WatchUpdater(TMP_Text text, bool isLeft, ClientServerInteractor interactor, GameModeInfo modeInfo)
    {
        TimeText = text;
        IsLeft = isLeft;
        Interactor = interactor;
        ModeInfo = modeInfo;

        Interactor.ModeStateChanged += OnStateChanged;
    }

    public void UpdateTextSource(TMP_Text text)
    {
        TimeText = text;
    }

    public virtual void Dispose()
    {
        if (Interactor != null)
        {
            Interactor.ModeStateChanged -= OnStateChanged;
        }
    }

    private void OnStateChanged(State state)
    {
        SetTimeForState(state);
    }

    private void SetTimeForState(State state)
    {
        var time = GetTimeForState(state);
        
        Logger.Log($"[{nameof(WatchUpdater)}] Setting timer to {time} seconds");

        SetTime(time);
    }

    protected virtual float GetTimeForState(State state)
    {
        float time;

        switch (state)
        {
            case FirstPreparation _:
                time = ModeInfo.TimeForFirstPreparation;
                break;
            case Preparation _:
                time = ModeInfo.TimeForPreparation;
                break;
            case PlayersReady _:
                time = ModeInfo.TimeForPlayersReady;
                break;
            case InRound _:
                time = ModeInfo.TimeForRound;
                break;
            // Any other state yields 0, which shows 0:00 and leaves Tick idle.
            default:
                time = 0;
                break;
        }

        return time;
    }

    protected void SetTime(float time)
    {
        // The remaining time is kept as an offset from DateTime's zero value: 90 seconds becomes
        // 0:01:30 and shows as 1:30. Hours are not in the format, so 3700 seconds shows as 1:40.
        _time = new DateTime().AddSeconds(time);
        UpdateTimers();
    }

    protected virtual void UpdateTimers()
    {
        var text = _time.ToString("m:ss");
        TimeText.text = text;
    }

    public virtual void Tick()
    {
        // Stops once the whole hours, minutes and seconds are all zero, so any fraction under one
        // second is left over and 0:00 stays shown.
        if (_time.Hour > 0 || _time.Minute > 0 || _time.Second > 0)
        {
            _time = _time.AddSeconds(Time.deltaTime * -1);
            UpdateTimers();
        }
    }
}
