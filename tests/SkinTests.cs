/*
 * Tests how a picked skin reaches watch models and player bodies. The constructor builds a skin
 * catalogue, a Skins picker that reads from it, and a player data object. The helpers add SkinItem
 * assets to that catalogue, register visual prefabs with Addressables under each skin's id, and
 * build inactive watch models or bodies. Each test picks or applies a skin and advances frames so
 * that destroyed objects are gone. It then checks meshes, visuals and logged errors. Because Skin
 * appends to the shared catalogue, the order of Skin calls decides indices such as _all.Skins[0].
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

// Skins picked by the player, loaded through Addressables by AssetID.
public class SkinTests : SceneTest
{
    /// <summary>
    /// Objects parented under this inactive root are inactive in the hierarchy, so they act as
    /// prefab sources whose components do not wake until cloned.
    /// </summary>
    private readonly GameObject _content = new GameObject("Content");
    /// <summary>
    /// Every SkinItem made by Skin is appended here, so _all.Skins[0] is the first one created in a
    /// test.
    /// </summary>
    private readonly AllSkins _all = ScriptableObject.CreateInstance<AllSkins>();
    private readonly Skins _skins;
    private readonly Mesh _mesh = new Mesh(), _tpvMesh = new Mesh();
    /// <summary>
    /// Both the offline watch models and the offline bodies share this player data.
    /// </summary>
    private readonly PlayerData _data = new GameObject("Player").AddComponent<PlayerData>();

    public SkinTests()
    {
        // It is deactivated before anything is parented under it, so later children never wake
        // there.
        _content.SetActive(false);
        _skins = new GameObject("Skins").AddComponent<Skins>().Set("_allSkins", _all);
        _data.Set("_networkPlayer", _data.gameObject.AddComponent<NetworkPlayer>());
    }

    // A watch skin comes from its source model, a body skin from none.
    private SkinItem Skin(string id, Component source = null, bool isDefault = false)
    {
        var skin = ScriptableObject.CreateInstance<SkinItem>();
        (skin.name, skin.AssetID, skin.Default) = (id, id, isDefault);
        (skin.Category, skin.SourceModel) = source ? (ItemCategory.Watch, source.gameObject) : (ItemCategory.Body, null);
        _all.Skins.Add(skin);
        return skin;
    }

    // A prefab lives under the inactive content, as the catalogue holds it; a scene object is built inactive.
    private GameObject Inactive(string name, bool prefab = false)
    {
        var go = new GameObject(name);
        if (prefab) go.transform.SetParent(_content.transform);
        else go.SetActive(false);
        return go;
    }

    // A skin's prefab with each renderer's first- and third-person look.
    private T Visuals<T>(string id, int renderers = 1) where T : SkinInfo
    {
        // The prefab name and the Addressables key are the skin's id, which is also its AssetID,
        // so loading by AssetID finds this prefab.
        var prefab = Inactive(id, true);
        var tpvRoot = new GameObject("TPV").transform;
        tpvRoot.SetParent(prefab.transform);
        Addressables.Register(id, prefab);
        // Every renderer slot gets the same mesh, _mesh for first person and _tpvMesh for third,
        // so the mesh on a renderer tells which view was applied.
        List<RendererInfo> Info(Mesh mesh) => Enumerable.Range(0, renderers).Select(i => new RendererInfo { Mesh = mesh }).ToList();
        return prefab.AddComponent<T>().Set("_fpvInfo", Info(_mesh)).Set("_tpvInfo", Info(_tpvMesh)).Set("_tpvRoot", tpvRoot);
    }

    /// <summary>
    /// Builds an inactive watch with a Visuals child and an offline Watch-category skin aimed at
    /// it. It stays inactive so a test can set its start skin before it wakes.
    /// </summary>
    private EquipmentSkinOffline WatchModel(string name)
    {
        var model = Inactive(name);
        var visuals = new GameObject("Visuals");
        visuals.transform.SetParent(model.transform);
        var watch = model.AddComponent<Watch>().Set("visuals", visuals);
        return model.AddComponent<EquipmentSkinOffline>().Set("_data", _data).Set("_category", ItemCategory.Watch).Set("_skinTarget", watch);
    }

    [Fact]
    public void EquipmentSkinLoadsSameSourceVisualsOrSpawnsAnotherModelAndLogsErrors()
    {
        var (model, otherModel) = (WatchModel("Model"), WatchModel("OtherModel"));
        // w1 has Model as its source, so w2 and w3 share that source and w4 does not.
        model.Set("_startSkin", Skin("w1", model, true));
        var (same, missing, other) = (Skin("w2", model), Skin("w3", model), Skin("w4", otherModel));
        var watch = model.GetComponent<Watch>();
        // The old visuals are moved so the test can check that the replacement takes the same
        // local position.
        var old = watch.Visuals;
        old.transform.localPosition = Vector3.up;
        // Only w2 gets a registered prefab; w3 has none, which later yields the VisualsInfo error.
        Visuals<WatchSkinInfo>("w2");
        model.gameObject.SetActive(true);
        otherModel.transform.SetParent(_content.transform);
        otherModel.gameObject.SetActive(true);

        _skins.PickSkin(same);
        Frames(1);
        // After one frame the old visuals are destroyed, the new ones carry w2's WatchSkinInfo
        // with a null TPVRoot, and they sit at (0,1,0).
        Assert.True(old == null && watch.Visuals.GetComponent<WatchSkinInfo>().TPVRoot == null && watch.Visuals.transform.localPosition == Vector3.up);

        // OtherModel has no start skin yet, which logs the null error; once its start skin is w2,
        // whose source is Model, w4's source differs.
        _skins.PickSkin(other);
        otherModel.Set("_startSkin", same);
        _skins.PickSkin(other);
        _skins.PickSkin(missing);
        foreach (var error in new[] { "start skin or source is null", "source are different", "VisualsInfo from w3" })
            Assert.Contains(Logs, log => log.StartsWith("Error") && log.Contains(error));
        // None of the three failing picks replaced w2 as the picked watch skin.
        Assert.True(_skins.TryGetPickedSkin(ItemCategory.Watch, out var picked) && picked == same);

        otherModel.Set("_startSkin", other);
        // OtherModel's start skin now shares w4's source, so the pick spawns an OtherModel clone
        // and Model is destroyed within the frame.
        _skins.PickSkin(other);
        Frames(1);
        Assert.True(model == null && _skins.TryGetPickedSkin(ItemCategory.Watch, out picked) && picked == other);
        new GameObject().AddComponent<NetworkManager>().StartHost();
        // The clone is the only model left. With a host running it refuses a skin from another
        // source and reports through the callback, here Logs.Add.
        Object.FindObjectsOfType<EquipmentSkinOffline>().Single().Apply(same, Logs.Add, null);
        Assert.EndsWith("OtherModel(Clone) Tried to apply skin with different source model while being Online!", Logs.Last());
    }

    /// <summary>
    /// Only the offline variant gets _data. The object is activated last, so the skin component
    /// wakes with every field already filled.
    /// </summary>
    private T Body<T>(PersonViews view, int renderers = 1) where T : MonoBehaviour
    {
        var body = Inactive("Body");
        body.AddComponent<NetworkObject>();
        var list = Enumerable.Range(0, renderers).Select(i => (Renderer)body.AddComponent<SkinnedMeshRenderer>()).ToList();
        var skin = body.AddComponent<T>();
        if (skin is PlayerSkinOffline) skin.Set("_data", _data);
        skin.Set("_category", ItemCategory.Body).Set("_view", view).Set("_renderers", list);
        body.SetActive(true);
        return skin;
    }

    [Fact]
    public void PlayerSkinSharesTheLocalPickAndOthersApplyWhatTheNetworkNames()
    {
        var network = new GameObject("Network").AddComponent<NetworkManager>();
        network.StartHost();
        // Client 1 lets a body be spawned as another player's object.
        network.ConnectClient(1);
        Skin("b1", null, true);
        Visuals<SkinInfo>("b1");
        var local = Body<PlayerSkin>(PersonViews.FirstPerson);
        // Spawned for client 0, the body puts the default id b1 on NetworkSkin and shows the
        // first-person mesh.
        local.NetworkObject.SpawnAsPlayerObject(0);
        Assert.True(local.NetworkSkin.Value.ToString() == "b1" && local.GetComponent<SkinnedMeshRenderer>().sharedMesh == _mesh);

        var remote = Body<PlayerSkin>(PersonViews.ThirdPerson);
        remote.NetworkObject.SpawnAsPlayerObject(1);
        // A body owned by client 1 shows nothing until its NetworkSkin names b1, after which it
        // takes the third-person mesh.
        Assert.Null(remote.GetComponent<SkinnedMeshRenderer>().sharedMesh);
        remote.NetworkSkin.Value = "b1";
        Assert.Same(_tpvMesh, remote.GetComponent<SkinnedMeshRenderer>().sharedMesh);

        var twoRenderers = Body<PlayerSkin>(PersonViews.ThirdPerson, 2);
        // Two renderers meet an info list of one entry, and spawning logs the count mismatch.
        twoRenderers.NetworkSkin.Value = "b1";
        twoRenderers.NetworkObject.SpawnAsPlayerObject(1);
        Assert.EndsWith("Renderers counts are different! Count: 2; infoRenderers count: 1", Logs.Last());

        var noRenderers = Body<PlayerSkin>(PersonViews.FirstPerson, 0);
        // A body with zero renderers ends up disabled after Apply.
        noRenderers.Apply(_all.Skins[0], null, null);
        Assert.False(noRenderers.enabled);
    }

    [Fact]
    public void OfflinePlayerSkinAppliesEachPickAndReleasesThePreviousOne()
    {
        Skin("b1", null, true);
        Visuals<SkinInfo>("b1");
        // b2's first-person mesh becomes _tpvMesh, so its pick shows on the renderer.
        Visuals<SkinInfo>("b2").FPVInfo[0].Mesh = _tpvMesh;
        var renderer = Body<PlayerSkinOffline>(PersonViews.FirstPerson).GetComponent<SkinnedMeshRenderer>();
        // On waking, the offline body applies the default b1 in first person.
        Assert.Same(_mesh, renderer.sharedMesh);
        var first = renderer.GetComponentsInChildren<SkinInfo>(true).Single();

        _skins.PickSkin(Skin("b2"));
        Frames(1);
        // Picking b2 swaps the mesh, and b1's loaded visuals are destroyed within one frame.
        Assert.True(renderer.sharedMesh == _tpvMesh && first == null);
    }

    [Fact]
    public void CatalogueFindsPacksGradesViewsAndOneSkinsProvider()
    {
        var pack = ScriptableObject.CreateInstance<Pack>();
        var item = Skin("b9");
        item.Source = pack;
        item.AddToSource();
        pack.Unlock();
        Assert.Equal((item, true), (pack.Skins.Single(), pack.Unlocked));

        var grades = ScriptableObject.CreateInstance<PackGrades>();
        grades.List.Add(new PackGrade { Name = "Gold" });
        // A name lookup returns the matching grade, or false with null for an unknown name.
        Assert.True(grades.TryGetGradeByName("Gold", out var gold) && gold == grades.List[0] && !grades.TryGetGradeByName("Silver", out gold) && gold == null);

        var info = Visuals<SkinInfo>("b9");
        Assert.Equal((info.FPVInfo, info.TPVInfo), (info.GetInfoForView(PersonViews.FirstPerson), info.GetInfoForView(PersonViews.ThirdPerson)));

        var provider = new GameObject().AddComponent<ServerSkinsProvider>();
        var second = new GameObject().AddComponent<ServerSkinsProvider>();
        Frames(1);
        // The first provider stays Instance; the later one is destroyed within a frame.
        Assert.True(ServerSkinsProvider.Instance == provider && second == null);
    }
}
