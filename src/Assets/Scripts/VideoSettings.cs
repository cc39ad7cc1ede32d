/*
 * Applies and saves headset video options chosen through UI toggles: quality level, fixed foveated
 * rendering, sharpening and frame rate. Awake lets every child toggle group be switched fully off.
 * Start pushes the inspector CPU/GPU performance levels to OVRManager, restores toggle states from
 * saved values in Load, then locks the groups again. Each public Change method applies its setting
 * only when it differs from the current one, then saves it, so Load on a later run reflects the
 * last applied choice.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class VideoSettings : MonoBehaviour
{
    /// <summary>
    /// Pairs a UI toggle with the integer it stands for; Load turns on each toggle whose Value
    /// equals the saved integer and turns the rest off.
    /// </summary>
    [System.Serializable]
    public struct SettingToggle
    {
        public Toggle Toggle;
        public int Value;
    }

    [System.Serializable]
    public struct SharpenToggle
    {
        public Toggle Toggle;
        public bool Value;
    }

    public List<SettingToggle> FidelityToggles = new List<SettingToggle>();
    public List<SettingToggle> FFRToggles = new List<SettingToggle>();
    public List<SettingToggle> FPSToggles = new List<SettingToggle>();
    public List<SharpenToggle> SharpenToggles = new List<SharpenToggle>();

    public OVRManager.ProcessorPerformanceLevel TargetCPUPerfLevel;
    public OVRManager.ProcessorPerformanceLevel TargetGPUPerfLevel;

    private const string _logStart = "[VideoSettings]";
    /// <summary>
    /// Filled in Awake and read again in Start, which depends on Awake having already run.
    /// </summary>
    ToggleGroup[] _toggleGroups;
    private void Awake()
    {
        // While allowSwitchOff is true, Load can set a toggle's isOn to false even when it is the
        // only one on in its group; with it false the group forces that toggle back on.
        _toggleGroups = GetComponentsInChildren<ToggleGroup>();

        for (int i = 0; i < _toggleGroups.Length; i++)
        {
            _toggleGroups[i].allowSwitchOff = true;
        }
    }
    private void Start()
    {
        // The inspector levels are set as suggestions before Load runs, and are logged as their
        // integer enum values.
        OVRManager.suggestedCpuPerfLevel = TargetCPUPerfLevel;
        OVRManager.suggestedGpuPerfLevel = TargetGPUPerfLevel;

        Logger.Log($"{_logStart} Default cpu level: {(int)OVRManager.suggestedCpuPerfLevel}");
        Logger.Log($"{_logStart} Default gpu level: {(int)OVRManager.suggestedGpuPerfLevel}");

        // Load must run between unlocking and relocking the groups. If it ran after relocking and
        // no toggle matched the saved value, the previously selected toggle would stay on.
        Load();

        for (int i = 0; i < _toggleGroups.Length; i++)
        {
            _toggleGroups[i].allowSwitchOff = false;
        }
    }

    /// <summary>
    /// A setting with no saved value leaves its toggles unchanged. Example: FPSToggles holding 72
    /// and 90 with a saved 90 ends with the 90 toggle on and the 72 toggle off.
    /// </summary>
    private void Load()
    {
        if (DataSerializer.TryLoadValue(GeneralSettings.Fidelity, out int fidelityResult))
        {
            for (int i = 0; i < FidelityToggles.Count; i++)
            {
                FidelityToggles[i].Toggle.isOn = FidelityToggles[i].Value == fidelityResult;
            }
        }

        if (DataSerializer.TryLoadValue(GeneralSettings.FFR, out int ffrResult))
        {
            for (int i = 0; i < FFRToggles.Count; i++)
            {
                FFRToggles[i].Toggle.isOn = FFRToggles[i].Value == ffrResult;
            }
        }

        if (DataSerializer.TryLoadValue(GeneralSettings.FPS, out int fpsResult))
        {
            for (int i = 0; i < FPSToggles.Count; i++)
            {
                FPSToggles[i].Toggle.isOn = FPSToggles[i].Value == fpsResult;
            }
        }

        if (DataSerializer.TryLoadValue(GeneralSettings.Sharpen, out bool sharpenResult))
        {
            for (int i = 0; i < SharpenToggles.Count; i++)
            {
                SharpenToggles[i].Toggle.isOn = SharpenToggles[i].Value == sharpenResult;
            }
        }
    }

    public void ChangeFidelity(int id)
    {
        // id is a quality level index; when it is already current, both the log and the save are
        // skipped.
        if (QualitySettings.GetQualityLevel() == id)
        {
            return;
        }

        // Passing true applies the expensive quality changes immediately instead of deferring
        // them.
        QualitySettings.SetQualityLevel(id, true);
        Logger.Log($"{_logStart} Changing quality level to {id}");

        DataSerializer.Save(GeneralSettings.Fidelity, id);
    }

    public void ChangeFoveation(int id)
    {
        // The int is cast straight to the enum, so id should match one of its values; the raw int,
        // not the enum, is what gets saved.
        OVRManager.FoveatedRenderingLevel level = (OVRManager.FoveatedRenderingLevel)id;
        if (OVRManager.foveatedRenderingLevel == level)
        {
            return;
        }

        OVRManager.foveatedRenderingLevel = level;
        Logger.Log($"{_logStart} Changing ffr to {level}");

        DataSerializer.Save(GeneralSettings.FFR, id);
    }

    public void ChangeSharpen(bool on)
    {
        // Before the plugin is initialized, the choice is only saved and not applied; Load reads
        // that stored value back into the sharpen toggles.
        if(OVRPlugin.initialized == false)
        {
            DataSerializer.Save(GeneralSettings.Sharpen, on);
            return;
        }

        OVRPlugin.LayerSharpenType sharpen = on == true ? OVRPlugin.LayerSharpenType.Normal : OVRPlugin.LayerSharpenType.None;
        if (OVRManager.instance.sharpenType == sharpen)
        {
            return;
        }

        OVRManager.instance.sharpenType = sharpen;
        Logger.Log($"{_logStart} Changing sharpen to {OVRManager.instance.sharpenType}");

        DataSerializer.Save(GeneralSettings.Sharpen, on);
    }

    public void ChangeFPS(int fps)
    {
        if(Application.targetFrameRate == fps)
        {
            return;
        }

        // The engine frame cap and the headset display frequency receive the same number, but the
        // early-return check above looks only at targetFrameRate.
        Application.targetFrameRate = fps;
        OVRPlugin.systemDisplayFrequency = fps;
        Logger.Log($"{_logStart} Changing FPS to {Application.targetFrameRate}");

        DataSerializer.Save(GeneralSettings.FPS, fps);
    }
}
