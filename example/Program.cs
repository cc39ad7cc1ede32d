using System;
using System.Linq;
using UnityEngine;

// The start: Unity's part (the scene, the frames) and the game server's part (the GameMode and its states).
public static class Program
{
    public static void Main()
    {
        var scene = MatchScene.Build();
        scene.Spawn();
        var player = PlayerUtils.LocalPlayer;
        var mode = new GameMode(GameMode.Modes.Classic, scene.ModeInfo, scene.Room);
        scene.Interactor.Init(mode);

        Play(player, mode, new Preparation(), 11);
        Play(player, mode, new InRound(), 3);

        Console.WriteLine("== Server: the player is hit ==");
        player.Network.NetworkHitCount.Value = 1;
        Show(player);

        Engine.Quit();
    }

    // The server sets the state, then the given seconds pass one frame each.
    private static void Play(Player player, GameMode mode, State state, int seconds)
    {
        Console.WriteLine($"== Server: {state.GetType().Name} ==");
        mode.State = state;
        Show(player);
        for (int second = 0; second < seconds; second++)
        {
            Engine.Frame(1f);
            Show(player);
        }
    }

    private static void Show(Player player)
    {
        foreach (var watch in player.GetComponentsInChildren<Watch>())
        {
            var time = watch.GetComponentInChildren<TMPro.TMP_Text>().text;
            var lit = watch.Visuals.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("Indicator"));
            Console.WriteLine($"  {watch.name,-10} {time,5}   hit indicators lit: {new string('o', lit)}");
        }
    }
}
