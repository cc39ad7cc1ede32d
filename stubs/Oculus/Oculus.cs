// Stand-in for the Oculus runtime (OVRManager, OVRPlugin, a device): it holds the values set on it; there is no
// headset, so OVRPlugin.initialized is false.
using UnityEngine;

public class OVRManager : MonoBehaviour
{
    public enum ProcessorPerformanceLevel { PowerSavings, SustainedLow, SustainedHigh, Boost }
    public enum FoveatedRenderingLevel { Off, Low, Medium, High, HighTop }

    public static OVRManager instance { get; private set; }
    public static ProcessorPerformanceLevel suggestedCpuPerfLevel { get; set; }
    public static ProcessorPerformanceLevel suggestedGpuPerfLevel { get; set; }
    public static FoveatedRenderingLevel foveatedRenderingLevel { get; set; }
    public OVRPlugin.LayerSharpenType sharpenType { get; set; }

    private void Awake() => instance = this;
}

public static class OVRPlugin
{
    public enum LayerSharpenType { None, Normal }

    public static bool initialized => false;
    public static float systemDisplayFrequency { get; set; }
}
