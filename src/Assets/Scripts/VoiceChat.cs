/*
 * Runs a persistent singleton that brings up Vivox voice chat and offers device, mute and
 * login-state helpers. Awake keeps the first instance across scene loads and destroys later ones.
 * When the platform is supported, Start listens for scene loads, and the first load of the
 * configured init scene initializes Unity Services, signs in anonymously, initializes Vivox and
 * logs in. Login progress returns through the session's PropertyChanged event, which raises
 * LoginHappened on reaching LoggedIn. Dispose unhooks handlers and shuts the client down; it is
 * called on quit, on a failed login, or when Start finds the platform unsupported.
 */
using System;
using VivoxUnity;
using Unity.Services.Vivox;
using Unity.Services.Core;
using Unity.Services.Authentication;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class VoiceChat : MonoBehaviour
{
    public static VoiceChat Instance { get; private set; }
    public static bool Exists { get => Instance != null; }
    /// <summary>
    /// The getter is a constant true, so as written Start takes the unsupported path and never
    /// subscribes to scene loads.
    /// </summary>
    public static bool PlatformNotSupported { get => true; }

    public ILoginSession LoginSession { get => _loginSession; }
    /// <summary>
    /// False until Login has created a session, since the field starts null.
    /// </summary>
    public bool LoggedIn { get => _loginSession != null && _loginSession.State == LoginState.LoggedIn; }
    /// <summary>
    /// Reads the login session without a null check, so it can only be used after Login has run.
    /// </summary>
    public bool Muted { get => _loginSession.TransmissionType == TransmissionMode.None; }
    public float PositionSendDelay { get => _positionSendDelay; }
    public Channel3DProperties Channel3DProperties { get => _3DProperties; }

    public int AudibleDistance { get => _audibleDistance; }
    public bool Disposed { get => _disposed; }

    /// <summary>
    /// Looked up from the Vivox service on every access rather than stored.
    /// </summary>
    private Client Client { get => VivoxService.Instance.Client; }

    [SerializeField, Scene]
    private string _initScene;

    [SerializeField, SnapRange(0.2f, 5, 0.1f)]
    private float _positionSendDelay;

    [SerializeField, Tooltip("The maximum distance from the listener that a speaker can be heard. You stop receiving audio from participants beyond this range. The value of this property is measured in arbitrary “distance units” so it can be set to any scale and does not need to conform to any real units. The default value is 32.    MUST BE > 0")]
    private int _audibleDistance = 32;

    [SerializeField, Tooltip("The distance from the listener within which a speaker's voice is heard at its original volume, and beyond which the speaker's voice begins to fade. This property is measured in arbitrary “distance units,” but should use the same scale as audibleDistance. Your 3D audio experience sounds the most realistic when the value of this property is set to half the height of a typical player avatar in your game. For near-human-sized entities, this means about 1 meter, 90 centimeters, or 3 feet. The default value is 1.    MUST BE > 0 AND < [Audible Distance]")]
    private int _conversationalDistance = 1;

    [SerializeField, Tooltip("The strength of the audio fade effect as the speaker moves away from the listener past the conversational distance. For example: .5=half strength, 1=normal strength, 2=double strength. The default value is 1.0.    MUST BE > 0")]
    private float _audioFadeIntensityByDistance = 1f;

    [SerializeField, Tooltip("__Inverse By Distance__: Fades voice quickly at first, but slows down as you get further from the [Conversational Distance]. The attenuation increases in inverse proportion to the distance.    __Linear By Distance__: Fades voice slowly at first, but speeds up as you get further from the [Conversational Distance]. The attenuation increases in linear proportion to the distance. The [Audio Fade Intensity By Distance] factor is the negative slope of the attenuation curve.    __Exponential By Distance__: Fades voice extremely quickly beyond the [Conversational Distance] + 1. The attenuation increases in inverse proportion to the distance raised to the power of the [Audio Fade Intensity By Distance] factor. This shares a curve shape similar to realistic attenuation, but allows for much steeper rolloff.")]
    private AudioFadeModel _audioFadeModel = AudioFadeModel.InverseByDistance;

    private const string _logStart = "[VoiceChat]";
    private ILoginSession _loginSession;
    /// <summary>
    /// Built once in Awake from the serialized distance and fade values; changing those fields
    /// later does not rebuild it.
    /// </summary>
    private Channel3DProperties _3DProperties;

    /// <summary>
    /// Set once InitVoice gets past its awaits, so later scene loads skip initialization.
    /// </summary>
    private bool _initialized;
    private bool _disposed;

    public event UnityAction LoginHappened;

    private void Awake()
    {
        // A second VoiceChat destroys its own GameObject and leaves Instance pointing at the first
        // one.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        Setup3DProperties();
    }

    void Start()
    {
        if (PlatformNotSupported)
        {
            Logger.LogError($"{_logStart} this platfom is not supported!", this);
            Dispose();
            return;
        }
        
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnApplicationQuit()
    {
        // Only the surviving singleton disposes; destroyed duplicates never became Instance.
        if (Instance == this)
        {
            Dispose();
        }
    }

    private void Dispose()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        // On an unsupported platform the Vivox client is never initialized, so only the scene hook
        // is removed and the disposed flag set.
        if (!PlatformNotSupported)
        {
            if(_loginSession != null)
                _loginSession.PropertyChanged -= LoginSession_PropertyChanged;
            Client.Cleanup();
            VivoxService.Instance?.Client?.Uninitialize();
        }
        _disposed = true;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode lsm)
    {
        // Once voice is initialized, every further scene load is ignored; before that, only a
        // scene whose name equals _initScene starts initialization.
        if(_initialized)
        {
            return;
        }

        if (scene.name == _initScene)
        {
            InitVoice();
            return;
        }
    }

    private void Setup3DProperties()
    {
        _3DProperties = new Channel3DProperties(_audibleDistance, _conversationalDistance, _audioFadeIntensityByDistance, _audioFadeModel);
    }

    /// <summary>
    /// Declared async void, so no task is returned for a caller to await or observe. Unity Services
    /// initialization and sign-in are each skipped when already done, so either can be reused if it
    /// was set up elsewhere.
    /// </summary>
    private async void InitVoice()
    {
        if (UnityServices.State != ServicesInitializationState.Initialized)
        {
            await UnityServices.InitializeAsync();
        }

        if (!AuthenticationService.Instance.IsAuthorized)
        {
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }

        VivoxService.Instance.Initialize(null);
        _initialized = true;
        Login();
    }

    private void Login(string displayName = null)
    {
        Account account = new Account(displayName);
        // The handler is attached before BeginLogin so the LoggedIn state change raised during
        // login is not missed.
        _loginSession = Client.GetLoginSession(account);
        _loginSession.PropertyChanged += LoginSession_PropertyChanged;

        // The callback finishes the login with EndLogin. A failure there detaches the handler and
        // disposes the whole voice chat; no retry is attempted.
        _loginSession.BeginLogin(_loginSession.GetLoginToken(), SubscriptionMode.Accept, null, null, null, ar =>
        {
            try
            {
                _loginSession.EndLogin(ar);
            }
            catch(Exception e)
            {
                Logger.LogError($"{_logStart} Exception occured during login process!");
                Logger.LogError($"{_logStart} {nameof(e)}:{e}");
                _loginSession.PropertyChanged -= LoginSession_PropertyChanged;
                Dispose();
            }
        });
    }

    private void LoginSession_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        ILoginSession loginSession = (ILoginSession)sender;
        // Only State changes matter; every other property notification is ignored.
        if (e.PropertyName == nameof(loginSession.State))
        {
            if (loginSession.State == LoginState.LoggedIn)
            {
                Logger.Log($"{_logStart} LoggedIn!");
                LoginHappened?.Invoke();
            }
        }
    }

    public void RefreshDevices(Action<IAsyncResult, string> onFinish)
    {
        // Both refreshes start at once and finish independently, so onFinish runs twice, tagged
        // "Input" or "Output", in whichever order they complete.
        Client.AudioInputDevices.BeginRefresh(ar => 
        {
            onFinish?.Invoke(ar, "Input");
        });
        Client.AudioOutputDevices.BeginRefresh(ar => 
        {
            onFinish?.Invoke(ar, "Output");
        });
    }

    public void SetAudioDevices(IAudioDevice targetInput = null, IAudioDevice targetOutput = null)
    {
        Logger.Log($"{_logStart} In SetAudioDevices");
        IAudioDevices inputDevices = Client.AudioInputDevices;

        // A null target, or one that is already active, leaves that side untouched; input and
        // output are handled independently.
        if (targetInput != null && targetInput != inputDevices.ActiveDevice)
        {
            inputDevices.BeginSetActiveDevice(targetInput, ar =>
            {
                // EndSetActiveDevice and the log run only when the result reports completion.
                if (ar.IsCompleted)
                {
                    inputDevices.EndSetActiveDevice(ar);
                    Logger.Log($"{_logStart} Active Input Device is: " + targetInput.Name);
                }
            });
        }

        IAudioDevices outputDevices = Client.AudioOutputDevices;
        if (targetOutput != null && targetOutput != outputDevices.ActiveDevice)
        {
            outputDevices.BeginSetActiveDevice(targetOutput, ar =>
            {
                if (ar.IsCompleted)
                {
                    outputDevices.EndSetActiveDevice(ar);
                    Logger.Log($"{_logStart} Active Output Device is: " + targetOutput.Name);
                }
            });
        }
    }

    public bool TryFindDevice(string name, string type, bool exactName, out IAudioDevice device)
    {
        Logger.Log($"{_logStart} Trying to find device " + name);
        device = null;

        VivoxUnity.IReadOnlyDictionary<string, IAudioDevice> devices;
        // Any type other than exactly "Input" searches the output devices.
        if (type == "Input")
        {
            devices = Client.AudioInputDevices.AvailableDevices;
        }
        else
        {
            devices = Client.AudioOutputDevices.AvailableDevices;
        }

        // Returns the first match in the dictionary's key order. With exactName false the test is
        // a case-sensitive substring check: "Mic" matches "USB Mic 2" but not "usb mic".
        foreach (string key in devices.Keys)
        {
            Logger.Log($"{_logStart} Comparing " + name + " and " + devices[key].Name);
            bool success = false;
            if (exactName)
            {
                success = devices[key].Name == name;
            }
            else
            {
                success = devices[key].Name.Contains(name);
            }

            if (success)
            {
                Logger.Log($"{_logStart} Device " + name + " found!");
                device = devices[key];
                return true;
            }
        }

        return false;
    }

    public void Mute()
    {
        // Sets the client-wide input mute flag; Unmute clears the same flag.
        if(Client != null)
        {
            Client.AudioInputDevices.Muted = true;
            Logger.Log($"{_logStart} mute self is <color=red>true!</color>");
        }
    }

    public void Unmute()
    {
        if (Client != null)
        {
            Client.AudioInputDevices.Muted = false;
            Logger.Log($"{_logStart} mute self is <color=green>false!</color>");
        }
    }
}
