/*
 * Keeps the input and output device dropdowns in step with the voice client, and applies and
 * stores the user's choice. After login, and then every _refreshDelay seconds while logged in, it
 * asks VoiceChat to refresh the device lists. Each callback rebuilds one dropdown from the
 * available devices and selects the active one. The first completed refresh also applies the
 * devices saved through DataSerializer. Picking a different entry switches to that device, saves
 * its name and restarts the refresh timer.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using VivoxUnity;

public class VoiceChatSettings : MonoBehaviour
{
	[SerializeField] private TMP_Dropdown _inputDropdown;
	[SerializeField] private TMP_Dropdown _outputDropdown;
	[SnapRange(0.5f, 5f, 0.1f)][SerializeField] private float _refreshDelay;

	private const string _logStart = "[VoiceChatSettings]";

	/// <summary>
	/// Cleared at the start of Load, so saved devices are applied at most once, even when nothing
	/// was saved.
	/// </summary>
	private bool _loadRequired = true;

	private float _passedTime;
	private Client Client => Unity.Services.Vivox.VivoxService.Instance.Client;

	private void Awake()
	{
		if (!VoiceChat.Exists) return;
		if (VoiceChat.PlatformNotSupported) return;
		
		_inputDropdown.onValueChanged.AddListener(UpdateInputDevice);
		_outputDropdown.onValueChanged.AddListener(UpdateOutputDevice);

		VoiceChat.Instance.LoginHappened += OnLoginHappened;
	}

	private void OnDestroy()
	{
		_inputDropdown.onValueChanged.RemoveListener(UpdateInputDevice);
		_outputDropdown.onValueChanged.RemoveListener(UpdateOutputDevice);

		if (VoiceChat.Exists)
        {
			VoiceChat.Instance.LoginHappened -= OnLoginHappened;
		}
	}

	private void Update()
	{
		if (!VoiceChat.Exists) return;
		if (VoiceChat.PlatformNotSupported) return;
		if (!VoiceChat.Instance.LoggedIn) return;

		// Once the delay is reached, Refresh resets the timer in the same frame instead of adding
		// deltaTime.
		if (_passedTime >= _refreshDelay)
		{
			Refresh();
		}
		else
		{
			_passedTime += Time.deltaTime;
		}
	}

	private void OnLoginHappened()
    {
		Refresh();
    }

	private void Refresh()
	{
        VoiceChat.Instance.RefreshDevices(UpdateDevicesDropdown);
		_passedTime = 0;
	}

	private void Save(string device, bool input)
	{
		if (VoiceChat.Exists && !VoiceChat.PlatformNotSupported && VoiceChat.Instance.LoggedIn)
		{
			GeneralSettings setting = input ? GeneralSettings.VCInputDevice : GeneralSettings.VCOutputDevice;
            DataSerializer.Save(setting, device);

            Logger.Log($"{_logStart} [Save] Type: {setting}; Device: {device}");
			Logger.Log(_logStart + " Saved!");
		}
	}

	private void Load()
	{
		_loadRequired = false;

		if(DataSerializer.TryLoadValue(GeneralSettings.VCInputDevice, out string device))
        {
			SetDevice(device, true);
			Logger.Log(_logStart + " Loading input device");
		}

		if (DataSerializer.TryLoadValue(GeneralSettings.VCOutputDevice, out device))
        {
			SetDevice(device, false);
			Logger.Log(_logStart + " Loading output device");
		}
	}

	private void UpdateDevicesDropdown(System.IAsyncResult result, string type)
	{
		if (!result.IsCompleted)
		{
			Logger.LogError(_logStart + " " + type +" devices list was not refreshed!", this);
			return;
		}

		VivoxUnity.IReadOnlyDictionary<string, IAudioDevice> devices;
		IAudioDevice activeDevice;
		TMP_Dropdown dropdown;

		// The callback runs once per device type; any type other than "Input" is handled as
		// output.
		if (type == "Input")
		{
			activeDevice = Client.AudioInputDevices.ActiveDevice;
			devices = Client.AudioInputDevices.AvailableDevices;
			dropdown = _inputDropdown;
		}
		else
		{
			activeDevice = Client.AudioOutputDevices.ActiveDevice;
			devices = Client.AudioOutputDevices.AvailableDevices;
			dropdown = _outputDropdown;
		}
		List<TMP_Dropdown.OptionData> options = dropdown.options;

		options.Clear();
		foreach (var device in devices.Keys)
		{
			options.Add(new TMP_Dropdown.OptionData(devices[device].Name));
		}

		// Falls back to the first entry when no option matches the active device's name.
		int selectedId = 0;

		for (int i = 0; i < options.Count; i++)
		{
			if (options[i].text == activeDevice.Name)
			{
				selectedId = i;
				break;
			}
		}

		dropdown.options = options;
		// If the index changes, this raises onValueChanged. UpdateActiveDevice then returns early
		// when the chosen entry names the active device.
		dropdown.value = selectedId;

		if (_loadRequired)
        {
			Load();
        }
	}

	private void UpdateInputDevice(int value)
	{
		UpdateActiveDevice(true, value);
	}

	private void UpdateOutputDevice(int value)
	{
		UpdateActiveDevice(false, value);
	}

	private void UpdateActiveDevice(bool input, int value)
	{
		if (!VoiceChat.Instance.LoggedIn)
		{
			Logger.LogError("[VoiceChatSettings] Not logged in. Active device can't be changed", this);
			return;
		}

		TMP_Dropdown dropdown;
		IAudioDevice active;

		if (input)
		{
			dropdown = _inputDropdown;
			active = Client.AudioInputDevices.ActiveDevice;
        }
		else
		{
			dropdown = _outputDropdown;
			active = Client.AudioOutputDevices.ActiveDevice;
		}

		// value is an index into the options as last rebuilt by UpdateDevicesDropdown.
		string selectedDevice = dropdown.options[value].text;

		if (selectedDevice == active.Name) return;

		SetDevice(selectedDevice, input);
	}

	private void SetDevice(string deviceName, bool input)
	{
		// Saving happens before the lookup, so the name is stored even if TryFindDevice fails.
		// During Load, this rewrites the value that was just loaded.
		Save(deviceName, input);

		string type = input ? "Input" : "Output";

		if (VoiceChat.Instance.TryFindDevice(deviceName, type, true, out IAudioDevice device))
		{
			if (input)
			{
                VoiceChat.Instance.SetAudioDevices(device, null);
			}
			else
			{
                VoiceChat.Instance.SetAudioDevices(null, device);
			}
			// Restarting the timer delays the next periodic refresh by a full _refreshDelay after
			// a device change.
			_passedTime = 0f;
		}
	}
}
