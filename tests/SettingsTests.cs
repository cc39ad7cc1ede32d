/*
 * Covers video settings loaded from saved values into toggles and then changed, a vignette scaled
 * from a stat, a currency view fed by the Xsolla inventory, and a VFX play rate set on start.
 * Settings are saved through DataSerializer before the components exist, so their first frame has
 * something to load. The currency test sets the inventory's static balances and failure and clears
 * the failure again, since static state outlives the test.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VFX;
using Xsolla.Core;
using Xsolla.Inventory;
using Xunit;

// Video settings and the HUD.
public class SettingsTests : SceneTest
{
    /// <summary>
    /// Each call makes a separate root object holding one new component.
    /// </summary>
    private static T Add<T>(string name = "Object") where T : Component => new GameObject(name).AddComponent<T>();

    [Fact]
    public void VideoSettingsLoadIntoTheTogglesAndChangesApplyAndSave()
    {
        // With saved values 2, 90 and true, the second toggle of each group matches: fidelity 1
        // and 2, FPS 45 and 90, sharpen false and true. This gives the expected pattern false,
        // true, false, true, false, true.
        DataSerializer.Save(GeneralSettings.Fidelity, 2);
        DataSerializer.Save(GeneralSettings.FPS, 90);
        DataSerializer.Save(GeneralSettings.Sharpen, true);
        var settings = Add<VideoSettings>();
        settings.TargetCPUPerfLevel = OVRManager.ProcessorPerformanceLevel.SustainedHigh;
        foreach (int value in new[] { 1, 2 })
        {
            var toggle = Add<Toggle>();
            toggle.onValueChanged.AddListener(on => Logs.Add($"toggle {value} {on}"));
            // Only the fidelity toggles go under the settings object and log their changes.
            // "toggle 2 True" shows that loading switched one on through its change event.
            toggle.transform.SetParent(settings.transform);
            settings.FidelityToggles.Add(new VideoSettings.SettingToggle { Toggle = toggle, Value = value });
            settings.FPSToggles.Add(new VideoSettings.SettingToggle { Toggle = Add<Toggle>(), Value = value * 45 });
            settings.SharpenToggles.Add(new VideoSettings.SharpenToggle { Toggle = Add<Toggle>(), Value = value == 2 });
        }
        Frames(1);
        Assert.Equal(OVRManager.ProcessorPerformanceLevel.SustainedHigh, OVRManager.suggestedCpuPerfLevel);
        Assert.Equal(new[] { false, true, false, true, false, true },
            settings.FidelityToggles.Concat(settings.FPSToggles).Select(t => t.Toggle.isOn).Concat(settings.SharpenToggles.Select(t => t.Toggle.isOn)));
        Assert.Contains("toggle 2 True", Logs);

        settings.ChangeFidelity(3);
        // Changing to the same fidelity twice must log the quality change only once.
        settings.ChangeFidelity(3);
        settings.ChangeFoveation(4);
        settings.ChangeFPS(72);
        settings.ChangeSharpen(false);
        // Foveation level 4 is expected as HighTop, and 72 FPS sets both the target frame rate and
        // the display frequency.
        Assert.Equal((3, OVRManager.FoveatedRenderingLevel.HighTop, 72, 72f), (QualitySettings.GetQualityLevel(), OVRManager.foveatedRenderingLevel, Application.targetFrameRate, OVRPlugin.systemDisplayFrequency));
        Assert.Single(Logs, log => log.Contains("Changing quality level to 3"));
        // The foveation, sharpen and FPS changes are all expected to be saved.
        Assert.True(DataSerializer.TryLoadValue(GeneralSettings.FFR, out int ffr) && ffr == 4);
        Assert.True(DataSerializer.TryLoadValue(GeneralSettings.Sharpen, out bool sharpen) && !sharpen && DataSerializer.TryLoadValue(GeneralSettings.FPS, out int fps) && fps == 72);
    }

    [Fact]
    public void VignetteScalesWithTheStatWithinItsRange()
    {
        var hud = new GameObject("Hud");
        // The hud stays inactive while the vignette and stat are wired, so both start with these
        // fields set. The scaled object is a separate root, not a child of the scaled hud.
        hud.SetActive(false);
        hud.transform.localScale = Vector3.one * 2;
        var vignette = hud.AddComponent<Vignette>();
        var scaled = new GameObject("Scaled").transform;
        vignette.Set("_scaleObject", scaled.gameObject).Set("_minScaleFactor", 0.5f).Set("_lerpSpeed", 0.5f);
        var stat = vignette.gameObject.AddComponent<Stat>().Set("_vignette", vignette).Set("_valueMinMax", new Vector2(0, 10));
        vignette.gameObject.SetActive(true);
        Frames(1);
        // The first frame gives the scaled object an x scale of 1.25.
        Assert.Equal(1.25f, scaled.localScale.x, 3);
        stat.Value = 10;
        // Setting the stat to its maximum of 10 changes the scale to 1.625 at once, with no frame
        // in between.
        Assert.Equal(1.625f, scaled.localScale.x, 3);
        Assert.Throws<System.ArgumentOutOfRangeException>(() => stat.Value = -1);
        // Values outside 0 to 10 are rejected, and so is an Init range whose minimum equals its
        // maximum.
        Assert.Throws<System.ArgumentException>(() => vignette.Init(stat, new Vector2(1, 1), 1));
    }

    [Fact]
    public void CurrencyViewAsksForLoginThenShowsTheBalanceOfItsSkuEachRefresh()
    {
        var auth = Add<Auth>();
        // Each view gets its own text, "Coins: #", in which # is replaced, and a refresh delay of
        // 2.
        TMP_Text View(string sku)
        {
            var view = Add<VirtualCurrencyView>();
            var text = view.gameObject.AddComponent<TextMeshProUGUI>();
            text.text = "Coins: #";
            view.Set("_sku", sku).Set("_view", text).Set("_symbolToReplace", "#").Set("_loginRequiredMsg", "log in").Set("_refreshDelay", 2f);
            return text;
        }
        var (coins, unknown) = (View("GC"), View("XX"));
        XsollaInventory.AddBalance("GC", 150);
        Frames(1);
        // Before login, the placeholder shows the login message.
        Assert.Equal("Coins: log in", coins.text);
        auth.FinishLogin();
        // Finishing login puts the original text back before any balance arrives.
        Assert.Equal("Coins: #", coins.text);
        Frames(2);
        Assert.Equal(("Coins: #", "Coins: #"), (coins.text, unknown.text));
        Frames(1);
        // Only on the third frame after login does GC show its 150. XX has no balance, so its view
        // stays unchanged and logs that the SKU is missing.
        Assert.Equal(("Coins: 150", "Coins: #"), (coins.text, unknown.text));
        Assert.Contains("Log: [VirtualCurrencyView] There is no currency with sku XX!", Logs);

        XsollaInventory.Failure = new Error("token expired");
        Frames(3);
        // Failure is static, so it is cleared right away to keep later tests from seeing the
        // error. The view logs the store's message as an error.
        XsollaInventory.Failure = null;
        Assert.Contains("Error: [VirtualCurrencyView] token expired", Logs);
    }

    [Fact]
    public void PlayRateChangerSetsThePlayRateOnStart()
    {
        var effect = Add<VisualEffect>();
        effect.gameObject.AddComponent<VFXGraphPlayRateChanger>().Set("_playRate", 2.5f).Set("_effect", effect);
        Frames(1);
        // The 2.5 play rate must be on the effect after the first frame.
        Assert.Equal(2.5f, effect.playRate);
    }
}
