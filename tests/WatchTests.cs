/*
 * Tests the local player's wrist watches in a built match scene. Start spawns the scene, starts
 * the interactor with a game mode and collects the watches. Each test then drives the mode state,
 * the hit counts or a hand collider, and reads a watch's text, its count of lit indicators or its
 * scale. Which watch shows which value depends on state and mode, as the asserts record.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// The wrist watches of the local player.
public class WatchTests : SceneTest
{
    /// <summary>
    /// Each test gets a fresh scene, and Start must run before Text or Lit.
    /// </summary>
    private readonly MatchScene _scene = MatchScene.Build();
    private GameMode _mode;
    private Watch[] _watches;

    private void Start(GameMode mode)
    {
        _scene.Spawn();
        // The mode is kept so that tests can change its State after Start.
        _scene.Interactor.Init(_mode = mode);
        _watches = PlayerUtils.LocalPlayer.GetComponentsInChildren<Watch>();
    }

    private string Text(int watch) => _watches[watch].GetComponentInChildren<TMP_Text>().text;
    /// <summary>
    /// Without includeInactive only active objects are found, so this counts the indicators that
    /// are lit.
    /// </summary>
    private int Lit(int watch) => _watches[watch].Visuals.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("Indicator"));

    [Fact]
    public void RoundTimerShowsTheStatesTimeAndCountsDownToZero()
    {
        Start(new GameMode(GameMode.Modes.Classic, _scene.ModeInfo, _scene.Room));
        _mode.State = new FirstPreparation();
        // FirstPreparation starts at 20 seconds and Preparation at 10.
        Assert.Equal("0:20", Text(0));
        _mode.State = new Preparation();
        Assert.Equal("0:10", Text(0));
        // Frames default to 1 s each, so 10 - 3 = 7. Ten half-second frames take 5 more, leaving
        // 2. Five more seconds would pass zero, but the display stops at 0:00.
        Frames(3);
        Assert.Equal("0:07", Text(0));
        Frames(10, 0.5f);
        Assert.Equal("0:02", Text(0));
        Frames(5);
        Assert.Equal("0:00", Text(0));
        _mode.State = new InRound();
        // In round, the second watch shows the 2:00 round time.
        Assert.Equal("2:00", Text(1));
    }

    [Fact]
    public void KothShowsEachTeamsHoldTimeInRoundWithoutCountingDown()
    {
        Start(new GameModeKOTH(_scene.ModeInfo, _scene.Room, 60));
        var (red, blue) = (new Team(TeamName.Red, _scene.RedArea), new Team(TeamName.Blue, _scene.BlueArea));
        _mode.State = new CommonRoomFull();
        _mode.CreateTeams(red, blue);
        _mode.InitTeams();
        _mode.State = new Preparation();
        Frames(1);
        // One frame of Preparation counts 10 down to 9, shown on the second watch.
        Assert.Equal("0:09", Text(1));

        _mode.State = new InRound();
        red.HoldTime = 30;
        blue.HoldTime = 45;
        Frames(2);
        // Each watch shows one team's hold time, with its colon tinted red or blue. The two frames
        // do not count these values down.
        Assert.Equal("0<color=#FF0000>:</color>30", Text(0));
        Assert.Equal("0<color=#0000FF>:</color>45", Text(1));
    }

    [Fact]
    public void IndicatorsShowTheHitsLeftAndTheWatchGrowsWhileAHandIsNear()
    {
        _scene.ModeInfo.HitCount = 2;
        Start(new GameMode(GameMode.Modes.Classic, _scene.ModeInfo, _scene.Room));
        // Lit indicators equal HitCount minus NetworkHitCount: 2 - 0 = 2, then 2 - 1 = 1, then 3 -
        // 1 = 2 on the second watch.
        Assert.Equal(2, Lit(0));
        var network = PlayerUtils.LocalPlayer.Network;
        network.NetworkHitCount.Value = 1;
        Assert.Equal(1, Lit(0));
        _scene.ModeInfo.HitCount = 3;
        Assert.Equal(2, Lit(1));

        var watch = _watches[0].transform;
        var hand = new GameObject("Hand") { layer = LayerMask.NameToLayer("Hands") };
        hand.AddComponent<SphereCollider>().radius = 0.1f;
        // The hand collider lies 0.8 units along the watch's up axis.
        hand.transform.position = watch.position + watch.up * 0.8f;
        Frames(2);
        // With the hand near, the watch scales to 1.375 after two frames. Moved to 1.2 units away,
        // it scales to 1.1875 after one more.
        Assert.Equal(1.375f, watch.localScale.x, 3);
        hand.transform.position = watch.position + watch.up * 1.2f;
        Frames(1);
        Assert.Equal(1.1875f, watch.localScale.x, 3);
    }

    [Fact]
    public void WatchSkinBringsItsVisualsTextAndIndicators()
    {
        Start(new GameMode(GameMode.Modes.Classic, _scene.ModeInfo, _scene.Room));
        var skin = new GameObject("Skin");
        var indicators = Enumerable.Range(0, 2).Select(i => new GameObject($"Indicator{i}")).ToList();
        indicators.ForEach(indicator => indicator.transform.SetParent(skin.transform));
        var time = skin.AddComponent<TextMeshPro>();
        // The skin's info hands the watch its own time text and indicator list.
        _watches[0].UpdateVisualsInfo(skin.AddComponent<WatchSkinInfo>().Set("_time", time).Set("_hitIndicators", indicators));

        _mode.State = new Preparation();
        PlayerUtils.LocalPlayer.Network.NetworkHitCount.Value = 2;
        Assert.Same(skin, _watches[0].Visuals);
        Assert.Equal("0:10", time.text);
        // With two hits recorded, only the first of the two indicators stays active.
        Assert.Equal(new[] { true, false }, indicators.Select(i => i.activeSelf));

        _watches[0].UpdateVisualsInfo(skin.GetComponent<WatchSkinInfo>().Set("_hitIndicators", new System.Collections.Generic.List<GameObject>()));
        // The assert shows that the first indicator list object itself is emptied when the new
        // info arrives.
        Assert.Empty(indicators);
    }
}
