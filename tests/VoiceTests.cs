/*
 * Tests the Vivox voice components on a platform that reports itself unsupported. The VoiceChat
 * singleton disposes itself and logs once. Players stop on Init. The settings save no device.
 * Muting still goes through VivoxService's input devices, and a server RPC hands a channel name to
 * the ChannelNameInitialized event.
 */
using TMPro;
using Unity.Netcode;
using Unity.Services.Vivox;
using UnityEngine;
using Xunit;

// Voice chat, switched off in this code (PlatformNotSupported).
public class VoiceTests : SceneTest
{
    private readonly VoiceChat _voiceChat = new GameObject("VoiceChat").AddComponent<VoiceChat>();
    private readonly Violations _violations = new GameObject("Violations").AddComponent<Violations>();

    /// <summary>
    /// The player is built inactive so that _player is set before VoiceChatPlayer wakes.
    /// </summary>
    private VoiceChatPlayer Player()
    {
        var player = new GameObject("Player");
        player.SetActive(false);
        var voice = player.AddComponent<VoiceChatPlayer>().Set("_player", player.AddComponent<Player>());
        player.SetActive(true);
        return voice;
    }

    [Fact]
    public void VoiceChatKeepsOneInstanceDisposesOnTheUnsupportedPlatformAndMutes()
    {
        var second = new GameObject().AddComponent<VoiceChat>();
        Frames(1);
        // The later VoiceChat is destroyed within a frame, while the first stays as Instance,
        // already disposed.
        Assert.True(VoiceChat.Instance == _voiceChat && second == null && _voiceChat.Disposed);
        // Exactly one platform error is logged, though two instances were created.
        Assert.Single(Logs, "Error: [VoiceChat] this platfom is not supported!");
        _voiceChat.Mute();
        Assert.True(VivoxService.Instance.Client.AudioInputDevices.Muted);
        _voiceChat.Unmute();
        Assert.False(VivoxService.Instance.Client.AudioInputDevices.Muted);
    }

    [Fact]
    public void VoiceChatPlayerTogglesMuteAndStopsOnTheUnsupportedPlatformOrAVoiceBan()
    {
        var (player, banned) = (Player(), Player());
        Frames(1);
        var deathOffset = typeof(VoiceChatPlayer).GetField("_deathOffset", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // The private offset, read by reflection, starts at 64 units up and is cleared to zero.
        Assert.Equal(new Vector3(0, 64, 0), deathOffset.GetValue(player));
        player.DeactivateDeathOffset();
        Assert.Equal(Vector3.zero, deathOffset.GetValue(player));
        // Each toggle flips the shared input-device mute.
        player.ToggleState();
        Assert.True(VivoxService.Instance.Client.AudioInputDevices.Muted);
        player.ToggleState();
        Assert.False(VivoxService.Instance.Client.AudioInputDevices.Muted);

        player.Init();
        Assert.False(player.enabled);
        Assert.Contains("Error: [VoiceChatPlayer] Current platform is not supported!", Logs);
        // A voice ban disables the other player as well.
        _violations.ApplyVoiceBan();
        Assert.False(banned.enabled);
        Logs.Clear();
        Player().Init();
        // Once a voice ban is in place, Init on a new player no longer logs the platform error.
        Assert.DoesNotContain("Error: [VoiceChatPlayer] Current platform is not supported!", Logs);
    }

    [Fact]
    public void ServersChannelNameReachesTheAskingClient()
    {
        new GameObject().AddComponent<NetworkManager>().StartHost();
        var network = new GameObject().AddComponent<VoiceChatNetwork>();
        string channel = null;
        network.ChannelNameInitialized += name => channel = name;
        network.RequestChannelNameServerRpc();
        // On a host the RPC reaches the local client, and the event fires before it returns.
        Assert.Equal(29, channel.Length);
    }

    [Fact]
    public void VoiceChatSettingsDoNothingWhileVoiceChatIsOff()
    {
        var settings = new GameObject("Settings");
        settings.SetActive(false);
        var input = settings.AddComponent<TMP_Dropdown>();
        settings.AddComponent<VoiceChatSettings>().Set("_inputDropdown", input).Set("_outputDropdown", settings.AddComponent<TMP_Dropdown>());
        settings.SetActive(true);
        // Two frames let the settings finish startup before the dropdown is changed.
        Frames(2);
        input.options.Add(new TMP_Dropdown.OptionData("Mic"));
        input.value = 1;
        Assert.DoesNotContain(Logs, log => log.Contains("VoiceChatSettings"));
        // Nothing is stored under the input-device setting.
        Assert.False(DataSerializer.TryLoadValue(GeneralSettings.VCInputDevice, out string device));
    }
}
