/*
 * Drives a watch face for the king-of-the-hill mode. Before a round, it counts down the base
 * class's timer for the current state. During a round, it instead shows a team's hold time, which
 * arrives through the interactor's TeamHoldTimeChanged event. The left watch follows the red team
 * and the right watch follows any other team, and during a round the colon is tinted with that
 * team's color. Dispose must run to detach the event handler.
 */
using System;
using TMPro;
using UnityEngine;

public class WatchUpdaterKOTH : WatchUpdater
{
    private string _redHex;
    private string _blueHex;

    /// <summary>
    /// Colors are stored as RRGGBB hex without a leading '#', ready to be placed in TextMeshPro
    /// color tags.
    /// </summary>
    public WatchUpdaterKOTH(TMP_Text text, bool isLeft, ClientServerInteractor interactor, GameModeInfo modeInfo, Color red, Color blue) : base(text, isLeft, interactor, modeInfo)
    {
        _redHex = ColorUtility.ToHtmlStringRGB(red);
        _blueHex = ColorUtility.ToHtmlStringRGB(blue);

        interactor.TeamHoldTimeChanged += OnHoldTimeChanged;
    }

    /// <summary>
    /// InRound and any unlisted state give 0, because in-round time comes from hold-time events
    /// rather than from a countdown.
    /// </summary>
    protected override float GetTimeForState(State state)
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
                time = 0;
                break;
            default:
                time = 0;
                break;
        }

        return time;
    }

    public override void Dispose()
    {
        if (Interactor != null)
        {
            Interactor.TeamHoldTimeChanged -= OnHoldTimeChanged;
        }

        base.Dispose();
    }

    public override void Tick()
    {
        // During a round the shown value comes only from OnHoldTimeChanged through SetTime, so the
        // base tick is skipped.
        if (Interactor.CurrentState is InRound) return;

        base.Tick();
    }

    protected override void UpdateTimers()
    {
        base.UpdateTimers();

        if (Interactor.CurrentState is InRound)
        {
            // Example: on the left watch with red FF0000, "01:23" becomes
            // "01<color=#FF0000>:</color>23".
            var parts = TimeText.text.Split(':');
            var color = IsLeft ? _redHex : _blueHex;

            var coloredColon = $"<color=#{color}>:</color>";

            TimeText.text = parts[0] + coloredColon + parts[1];
        }
        
    }

    private void OnHoldTimeChanged(TeamName team, float time)
    {
        if (Interactor.CurrentState is InRound)
        {
            // Red goes to the left watch; every other team value goes to the right watch.
            if (team == TeamName.Red)
            {
                OnHoldTimeChangedTeamA(time);
            }
            else
            {
                OnHoldTimeChangedTeamB(time);
            }
        }
    }

    private void OnHoldTimeChangedTeamA(float time)
    {
        if (IsRight) return;

        SetTime(time);
    }

    private void OnHoldTimeChangedTeamB(float time)
    {
        if (IsLeft) return;

        SetTime(time);
    }
}
