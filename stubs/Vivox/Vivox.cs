// Stand-in for the Vivox voice SDK and Unity Services (a voice server, not rebuilt): the types and members that
// VoiceChat* call. Nothing a voice server would do happens; the client's input device can be muted.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using UnityEngine;
using VivoxUnity;

namespace VivoxUnity
{
    /// <summary>
    /// Imitates the voice SDK's types and Unity Services so the voice code compiles and runs
    /// without a server; services report success where the code allows, while login and sign-in
    /// throw.
    /// </summary>
    public enum AudioFadeModel { None, InverseByDistance, LinearByDistance, ExponentialByDistance }
    public enum ChannelType { NonPositional, Positional, Echo }
    public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting }
    public enum LoginState { LoggedOut, LoggingIn, LoggedIn, LoggingOut }
    public enum TransmissionMode { None, Single, All }
    public enum SubscriptionMode { Accept, Block, Defer }

    public class AccountId
    {
        public AccountId(string displayName) => DisplayName = displayName;
        public string DisplayName { get; }
    }

    public class ChannelId { }

    public class Channel3DProperties
    {
        public Channel3DProperties(int audibleDistance, int conversationalDistance, float audioFadeIntensityByDistance, AudioFadeModel audioFadeModel) { }
    }

    public class KeyEventArg<T> : EventArgs { public T Key { get; set; } }

    public interface IReadOnlyDictionary<TKey, TValue>
    {
        event EventHandler<KeyEventArg<TKey>> AfterKeyAdded;
        event EventHandler<KeyEventArg<TKey>> BeforeKeyRemoved;
        System.Collections.Generic.ICollection<TKey> Keys { get; }
        TValue this[TKey key] { get; }
    }

    public interface IAudioDevice { string Name { get; } }

    public interface IAudioDevices
    {
        IAudioDevice ActiveDevice { get; }
        IReadOnlyDictionary<string, IAudioDevice> AvailableDevices { get; }
        bool Muted { get; set; }
        IAsyncResult BeginRefresh(AsyncCallback callback);
        IAsyncResult BeginSetActiveDevice(IAudioDevice device, AsyncCallback callback);
        void EndSetActiveDevice(IAsyncResult result);
    }

    public interface IParticipant { AccountId Account { get; } }

    public interface IChannelSession
    {
        ConnectionState ChannelState { get; }
        IReadOnlyDictionary<string, IParticipant> Participants { get; }
        void Set3DPosition(Vector3 speakerPos, Vector3 listenerPos, Vector3 listenerAtOrient, Vector3 listenerUpOrient);
        IAsyncResult BeginConnect(bool connectAudio, bool connectText, bool switchTransmission, string accessToken, AsyncCallback callback);
        void EndConnect(IAsyncResult result);
        IAsyncResult Disconnect(AsyncCallback callback);
    }

    public interface ILoginSession : INotifyPropertyChanged
    {
        LoginState State { get; }
        TransmissionMode TransmissionType { get; }
        IAsyncResult BeginLogin(string accessToken, SubscriptionMode subscriptionMode, object presenceSubscriptions, object blockedPresenceSubscriptions, object allowedPresenceSubscriptions, AsyncCallback callback);
        void EndLogin(IAsyncResult result);
        IChannelSession GetChannelSession(ChannelId channelId);
    }

    public class Client
    {
        private class Devices : IAudioDevices
        {
            /// <summary>
            /// No device is ever reported, and the refresh and switch calls return a completed task
            /// without running their callbacks, unlike the SDK.
            /// </summary>
            public IAudioDevice ActiveDevice => null;
            public IReadOnlyDictionary<string, IAudioDevice> AvailableDevices => null;
            public bool Muted { get; set; }
            public IAsyncResult BeginRefresh(AsyncCallback callback) => Task.CompletedTask;
            public IAsyncResult BeginSetActiveDevice(IAudioDevice device, AsyncCallback callback) => Task.CompletedTask;
            public void EndSetActiveDevice(IAsyncResult result) { }
        }

        public IAudioDevices AudioInputDevices { get; } = new Devices();
        public IAudioDevices AudioOutputDevices { get; } = new Devices();
        /// <summary>
        /// Unlike the SDK, which returns a login session, this always throws, so no login or
        /// channel connection can start.
        /// </summary>
        public ILoginSession GetLoginSession(AccountId accountId) => throw new NotSupportedException("No voice server here.");
        public static void Cleanup() { }
        public void Uninitialize() { }
    }
}

namespace Unity.Services.Vivox
{
    public class Account : AccountId { public Account(string displayName) : base(displayName) { } }

    public class Channel : ChannelId
    {
        public Channel(string name, ChannelType type, Channel3DProperties properties) { }
    }

    public interface IVivoxService
    {
        Client Client { get; }
        void Initialize(Client client);
    }

    public class VivoxService : IVivoxService
    {
        public static IVivoxService Instance { get; } = new VivoxService();
        public Client Client { get; private set; } = new Client();
        public void Initialize(Client client) => Client = client ?? Client;
    }

    public static class VivoxTokenExtensions
    {
        public static string GetLoginToken(this ILoginSession session) => "";
        public static string GetConnectToken(this IChannelSession session) => "";
    }
}

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }
        public static Task InitializeAsync()
        {
            // The state becomes Initialized at once, without contacting any service.
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Authentication
{
    public interface IAuthenticationService
    {
        bool IsAuthorized { get; }
        Task SignInAnonymouslyAsync();
    }

    public class AuthenticationService : IAuthenticationService
    {
        public static IAuthenticationService Instance { get; } = new AuthenticationService();
        public bool IsAuthorized => false;
        /// <summary>
        /// This stub always throws and never authorizes, while the real service signs the player
        /// in.
        /// </summary>
        public Task SignInAnonymouslyAsync() => throw new NotSupportedException("No sign-in service here.");
    }
}
