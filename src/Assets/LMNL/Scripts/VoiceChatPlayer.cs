/*
 * Joins a positional voice channel and keeps sending the local camera's position to it. Init
 * checks for a voice ban, platform support and login, then asks the server for a channel name. The
 * ChannelNameInitialized reply joins the channel, and once it is connected FixedUpdate sends
 * throttled position updates. A player who is not alive in the round has the death offset added to
 * the position. Dispose can be reached through destruction, a voice ban or a failed connect; it
 * detaches handlers and, for local or offline players, leaves the channel and disables the
 * component.
 */
using UnityEngine;
using Unity.Services.Vivox;
using System;
using VivoxUnity;

public class VoiceChatPlayer : MonoBehaviour
{
	[SerializeField] private Player _player;

	private const string _logStart = "[VoiceChatPlayer]";

	private IChannelSession _activeChannelSession;
	private bool _initialized;
	private ClientServerInteractor _interactor;
	private bool _disabled;
	private bool _disposed;
	/// <summary>
	/// Time.time after which the next position may be sent.
	/// </summary>
	private float _positionSendThreshold;

	/// <summary>
	/// Added to the sent position only while the player is not alive in the round.
	/// </summary>
	private Vector3 _deathOffset;

	private void Start()
	{
		if (Utils.IsServer) return;

		ActivateDeathOffset();

		Violations.Instance.VoiceBanApplied += OnVoiceBanApplied;
	}

	public void Init()
	{
		if (Utils.IsServer) return;
		// _initialized is set only when the interactor is found, so a failed lookup lets a later
		// Init retry; after Dispose, Init does nothing.
		if (_initialized || _disposed) return;

		if (Violations.Instance.HasVoiceBan)
		{
			Dispose();
			return;
		}

		if (VoiceChat.PlatformNotSupported)
		{
			Logger.LogError(_logStart + " Current platform is not supported!", this);
			Dispose();
			return;
		}

        if (!VoiceChat.Instance.LoggedIn)
        {
			Logger.LogError(_logStart + " Not logged in!", this);
			Dispose();
			return;
        }
			
		if (ObjectsRegistry.TryGetObjectOfType(typeof(ClientServerInteractor), out MonoBehaviour mono))
        {
            _interactor = (ClientServerInteractor)mono;
            _interactor.VoiceChatNetwork.ChannelNameInitialized += OnChannelNameInitialized;
            // The join continues in OnChannelNameInitialized when the server answers.
            _interactor.VoiceChatNetwork.RequestChannelNameServerRpc();

			_initialized = true;
		}
	}

	private void FixedUpdate()
	{
		if (!CanSendPosition()) return;

		// With PositionSendDelay 0.2 and a send at Time.time 10.05, the next send waits until
		// Time.time passes 10.25.
		if (Time.time > _positionSendThreshold)
		{
			Send3DPosition();
			_positionSendThreshold = Time.time + VoiceChat.Instance.PositionSendDelay;
		}
	}

	private bool CanSendPosition()
	{
		if (Utils.IsServer) return false;
		if (_disposed || _activeChannelSession == null) return false;
		// The session is stored before its connect finishes, so this check holds off sends while
		// it is still connecting.
		if (_activeChannelSession.ChannelState != ConnectionState.Connected) return false;
		if (VoiceChat.Instance.Muted) return false;

		return true;
	}

	private void Send3DPosition()
	{
		Vector3 offset = _player.AliveInRound ? Vector3.zero : _deathOffset;

		Vector3 pos = _player.Camera.transform.position + offset;
		Vector3 fwd = _player.Camera.transform.forward;
		Vector3 up = _player.Camera.transform.up;

		// The speaker and listener positions are both set to the offset camera position.
		_activeChannelSession.Set3DPosition(pos, pos, fwd, up);
	}

	private void OnChannelNameInitialized(string channel)
	{
		JoinChannel(channel, ChannelType.Positional, true, false, true, VoiceChat.Instance.Channel3DProperties);
	}

	private void JoinChannel(string channelName, ChannelType channelType, bool connectAudio, bool connectText, bool transmissionSwitch = true, Channel3DProperties properties = null)
	{
		if (VoiceChat.Instance.LoggedIn)
		{
			var channelId = new Channel(channelName, channelType, properties);
			var channelSession = VoiceChat.Instance.LoginSession.GetChannelSession(channelId);

			// Stored right away, so CanSendPosition and Dispose already see the session while the
			// connect is still pending.
			_activeChannelSession = channelSession;

			channelSession.BeginConnect(connectAudio, connectText, transmissionSwitch, channelSession.GetConnectToken(),
				(ar) =>
				{
					try
					{
						channelSession.EndConnect(ar);
						BindChannelHandlers(true, channelSession);

						Logger.Log($"{_logStart} Channel joined!");
					}
					catch (Exception e)
					{
						Logger.LogError($"{_logStart} Could not connect to channel: {e.Message}", this);
						// A failed connect disposes the component, so later Init calls do nothing.
						Dispose();
					}
				});
		}
		else
		{
			Logger.LogError(_logStart + " Can't join a channel when not logged in.", this);
		}
	}

	private void LeaveChannel(IChannelSession session, AsyncCallback onComplete)
	{
		BindChannelHandlers(false, session);
		session.Disconnect(onComplete);
	}

	private void BindChannelHandlers(bool doBind, IChannelSession channelSession)
	{
		if (doBind)
		{
			channelSession.Participants.AfterKeyAdded += OnParticipantAdded;
			// BeforeKeyRemoved fires while the participant is still in the collection, which
			// OnParticipantRemoved relies on to read its display name.
			channelSession.Participants.BeforeKeyRemoved += OnParticipantRemoved;
		}
		else
		{
			channelSession.Participants.AfterKeyAdded -= OnParticipantAdded;
			channelSession.Participants.BeforeKeyRemoved -= OnParticipantRemoved;
		}
	}

	private void OnParticipantAdded(object sender, KeyEventArg<string> e)
	{
		IParticipant participant = _activeChannelSession.Participants[e.Key];
		Logger.Log($"{_logStart} Participant {participant.Account.DisplayName} joined!");
	}

	private void OnParticipantRemoved(object sender, KeyEventArg<string> e)
	{
		IParticipant participant = _activeChannelSession.Participants[e.Key];
		Logger.Log($"{_logStart} Participant {participant.Account.DisplayName} left!");
	}

	private void OnDestroy()
	{
		Dispose();
	}

	private void Dispose()
	{
		// Set first so that FixedUpdate and Init stop at once, including for players that return
		// early below.
		_disposed = true;

		if (_interactor != null)
		{
            _interactor.VoiceChatNetwork.ChannelNameInitialized -= OnChannelNameInitialized;
		}

		if (Violations.Instance)
		{
			Violations.Instance.VoiceBanApplied -= OnVoiceBanApplied;
		}

		// Players that are neither local nor offline stop here, keeping the component enabled and
		// leaving no channel.
		if (!_player.IsLocalOrOffline) return;

		if (!VoiceChat.PlatformNotSupported && VoiceChat.Exists && !VoiceChat.Instance.Disposed && _activeChannelSession != null)
		{
			LeaveChannel(_activeChannelSession, null);
		}

		enabled = false;

		Logger.Log($"{_logStart} Disposed!");
	}

    private void OnVoiceBanApplied()
    {
		Logger.Log($"{_logStart} in OnVoiceBanApplied; Disposing!");
        Dispose();
    }

    /// <summary>
    /// Flips between muted and unmuted through VoiceChat; while muted, CanSendPosition also stops
    /// position sends. Has no effect after Dispose.
    /// </summary>
    public void ToggleState()
	{
		if (_disposed) return;

		if (_disabled)
		{
			Activate();
		}
		else
		{
			Deactivate();
		}
	}

	private void Activate()
	{
		_disabled = false;
		VoiceChat.Instance.Unmute();
	}

	private void Deactivate()
	{
		_disabled = true;
		VoiceChat.Instance.Mute();
	}

    public void DeactivateDeathOffset()
    {
		_deathOffset = Vector3.zero;
    }

	public void ActivateDeathOffset()
	{
		// Lifts the position straight up by twice the audible distance; with AudibleDistance 30
		// the offset is (0, 60, 0).
		_deathOffset = new Vector3(0, VoiceChat.Instance.AudibleDistance * 2, 0);
	}
}
