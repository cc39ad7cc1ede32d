using TMPro;
using Xunit;

public class WatchTests : SceneTest
{
    [Fact]
    public void RoundTimerShowsTheStatesTimeAndCountsDownToZero()
    {
        var scene = MatchScene.Build();
        scene.Spawn();
        var mode = new GameMode(GameMode.Modes.Classic, scene.ModeInfo, scene.Room);
        scene.Interactor.Init(mode);
        var text = PlayerUtils.LocalPlayer.GetComponentInChildren<TMP_Text>();

        mode.State = new FirstPreparation();
        Assert.Equal("0:20", text.text);
        mode.State = new Preparation();
        Assert.Equal("0:10", text.text);
        Frames(3);
        Assert.Equal("0:07", text.text);
        Frames(10, 0.5f);
        Assert.Equal("0:02", text.text);
        Frames(5);
        Assert.Equal("0:00", text.text);

        mode.State = new InRound();
        Assert.Equal("2:00", text.text);
    }
}
