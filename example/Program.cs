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

        Console.WriteLine("== Server: Preparation ==");
        mode.State = new Preparation();
        Show(player);
        for (int second = 0; second < 11; second++)
        {
            Engine.Frame(1f);
            Show(player);
        }

        Console.WriteLine("== Server: InRound ==");
        mode.State = new InRound();
        Show(player);
        for (int second = 0; second < 3; second++)
        {
            Engine.Frame(1f);
            Show(player);
        }

        Console.WriteLine("== Server: the player is hit ==");
        player.Network.NetworkHitCount.Value = 1;
        Show(player);

        Engine.Quit();
    }

    private static void Show(Player player)
    {
        foreach (var watch in player.GetComponentsInChildren<Watch>())
        {
            var time = watch.GetComponentInChildren<TMPro.TMP_Text>().text;
            var lit = watch.Visuals.transform.GetComponentsInChildren<Transform>(true).Count(t => t.name.StartsWith("Indicator") && t.gameObject.activeSelf);
            Console.WriteLine($"  {watch.name,-10} {time,5}   hit indicators lit: {new string('o', lit)}");
        }
    }
}
