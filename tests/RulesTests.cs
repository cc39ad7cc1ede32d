/*
 * Checks two rules in a running match. A server pulls a team player back to its start area, and
 * the admin panel lets a private room's client make the room public. Start builds a scene, as a
 * host unless dedicatedServer is set, spawns it and initialises a classic mode. Player builds a
 * red-team player whose target start position is (0, 0, -18) and whose maximum distance is 5.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The server's start-area rule and the private room's admin panel.
public class RulesTests : SceneTest
{
    private static MatchScene Start(bool dedicatedServer = false, bool publicRoom = false)
    {
        var scene = MatchScene.Build(dedicatedServer, publicRoom: publicRoom);
        scene.Spawn();
        scene.Interactor.Init(new GameMode(GameMode.Modes.Classic, scene.ModeInfo, scene.Room));
        return scene;
    }

    private static AC Player(bool inTeam)
    {
        var player = new GameObject("Player");
        // Unity defers Awake and OnEnable of components added to an inactive object until it is
        // activated, so every field below is set before they run.
        player.SetActive(false);
        var network = player.AddComponent<NetworkPlayer>().Set("_teamName", TeamName.Red).Set("_inTeam", inTeam).Set("_targetStartPos", new Vector3(0, 0, -18));
        network.PreparationFinished = true;
        var ac = player.AddComponent<AC>().Set("_player", network).Set("_maxDistance", 5f);
        player.SetActive(true);
        return ac;
    }

    [Fact]
    public void ServerMovesATeamPlayerFarFromHisStartAreaBackAtMostOnceASecond()
    {
        foreach (bool dedicatedServer in new[] { true, false })
        {
            var mode = Start(dedicatedServer).Interactor.GameMode;
            // ac is in a team, while outsider is not, so only ac should ever be moved.
            var (ac, outsider) = (Player(true), Player(false));
            Frames(1);
            ac.InitCSI();
            outsider.InitCSI();
            mode.State = new FirstPreparation();
            Frames(1);
            // In FirstPreparation nobody is moved yet.
            Assert.Equal(Vector3.zero, ac.transform.position);

            mode.State = new Preparation();
            Frames(1, 0.5f);
            // After the first 0.5 step of Preparation, a dedicated server moves ac to its start z
            // of -18. A host leaves it at 0, and outsider stays at 0 either way.
            Assert.Equal((dedicatedServer ? -18 : 0, 0f), (ac.transform.position.z, outsider.transform.position.z));
            ac.transform.position = Vector3.zero;
            Frames(2, 0.5f);
            // After the reset to the origin, two more 0.5 steps are not enough for another move.
            Assert.Equal(0, ac.transform.position.z);
            Frames(1, 0.5f);
            // The third step moves ac back again on a dedicated server. On a host, the AC
            // component ends up disabled.
            Assert.Equal((dedicatedServer ? -18 : 0, dedicatedServer), (ac.transform.position.z, ac.enabled));
            Engine.Quit();
        }
    }

    [Fact]
    public void AdminPanelShowsTheJoinCodeAndGoesPublicOnlyInAPrivateRoomOnAClient()
    {
        var scene = Start();
        var (code, setting, button) = (scene.AdminPanel.GetComponentInChildren<TMP_Text>(), scene.AdminPanel.GetComponentInChildren<Toggle>(), scene.AdminPanel.GetComponent<Button>());
        // The panel is expected to show join code 4821 with both the setting toggle and the button
        // usable.
        Assert.Equal(("4821", true, true), (code.text, setting.interactable, button.interactable));

        button.onClick.Invoke();
        Assert.True(scene.RoomOptions.IsPublic && scene.Interactor.AdminPanelServer.MadePublic.Value);
        // After going public, the toggle and button are locked and the code is hidden.
        Assert.False(setting.interactable || button.interactable || code.gameObject.activeSelf);
        Assert.True(ClientMasterInteractor.Instance.GameInfo.Properties.AsBool("mst.roomIsPublic"));

        foreach (bool server in new[] { false, true })
        {
            Engine.Quit();
            // server false gives a client in a public room, and server true gives a server in a
            // private room. The panel is expected to be hidden in both.
            Assert.False(Start(server, publicRoom: !server).AdminPanel.gameObject.activeSelf);
        }
    }
}
