/*
 * Client-only panel that lets a room admin make a private room public and shows its join code.
 * Awake hides the panel on the server or when the room property already marks the room public;
 * otherwise it wires the button, collects the child settings and locks every control.
 * InitServerInteractor, called later, finds the server interactor, subscribes to the public flag,
 * requests the join code while the room is private, and unlocks the controls. Going public updates
 * the UI and the local room property first, then asks the server.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AdminPanel : MonoBehaviour {
    [SerializeField]
    GameObject _joinSection = default;
    [SerializeField]
    TMP_Text _joinCodeView = default;
    [SerializeField]
    Button _goPublicButton = default;
    [SerializeField]
    Transform _settingsContainer = default;

    const string _logStart = "[AdminPanel]";

    ClientServerInteractor _interactor;
    List<AdminPanelSetting> _settings = new List<AdminPanelSetting>();

    void Awake() {
        if (Utils.IsServer) {
            gameObject.SetActive(false);
            return;
        }
        if (!ClientMasterInteractor.Instance.GameInfo.Properties.AsBool("mst.roomIsPublic")) {
            _goPublicButton.onClick.AddListener(GoPublic);
            // Controls stay locked until InitServerInteractor finds the ClientServerInteractor.
            UpdateInteractableState(false);
            _settings = _settingsContainer.GetComponentsInChildren<AdminPanelSetting>().ToList();
            Logger.Log($"{_logStart} room private: {!ClientMasterInteractor.Instance.GameInfo.Properties.AsBool("mst.roomIsPublic")}");
        } else {
            gameObject.SetActive(false);
        }
    }

    void UpdateInteractableState(bool state) {
        _joinSection.SetActive(state);
        _goPublicButton.interactable = state;
        if (_settings.Count > 0) {
            for (int i = 0; i < _settings.Count; i++) {
                _settings[i].UpdateInteractableState(state);
            }
        }
    }

    void OnDestroy() {
        _goPublicButton.onClick.RemoveAllListeners();
        for (int i = 0; i < _settings.Count; i++) {
            _settings[i].Dispose();
        }
        if (_interactor != null) {
            _interactor.AdminPanelServer.MadePublic.OnValueChanged -= OnMadePublicChanged;
        }
    }

    public void InitServerInteractor() {
        if (Utils.IsServer) {
            return;
        }
        // Repeat calls return here, so the handlers are subscribed only once.
        if (_interactor != null) {
            return;
        }
        if (ObjectsRegistry.TryGetObjectOfType(typeof(ClientServerInteractor), out MonoBehaviour res)) {
            _interactor = (ClientServerInteractor)res;
            _interactor.AdminPanelServer.MadePublic.OnValueChanged += OnMadePublicChanged;

            bool isPrivate = !_interactor.AdminPanelServer.MadePublic.Value;
            if (isPrivate) {
                _interactor.AdminPanelServer.JoinCodeChanged += OnJoinCodeChanged;
                _interactor.AdminPanelServer.RequestJoinCodeServerRpc();
            }
            InitSettings(isPrivate);
            UpdateInteractableState(isPrivate);
            Logger.Log("[AdminPanel] Initialized!");
        }
    }

    void InitSettings(bool interactable) {
        GameModeInfo info = ClientMasterInteractor.Instance.ModeInfo;
        for (int i = 0; i < _settings.Count; i++) {
            _settings[i].Init(_interactor, info, interactable);
        }
    }

    void OnJoinCodeChanged(string value) {
        // The handler unsubscribes after the first value, so only the first join code received is
        // shown.
        _interactor.AdminPanelServer.JoinCodeChanged -= OnJoinCodeChanged;
        _joinCodeView.text = value;
    }

    void GoPublic() {
        // The public state is applied locally before the RPC; if MadePublic later changes, the
        // subscribed handler runs again with that value.
        OnMadePublicChanged(true, true);
        _interactor.AdminPanelServer.GoPublicServerRpc();
    }

    void OnMadePublicChanged(bool prev, bool cur) {
        bool statusPrivate = !cur;
        UpdateInteractableState(statusPrivate);
        // Keeps the local room property in step, so a panel created later with Awake sees the room
        // as public and hides itself.
        ClientMasterInteractor.Instance.GameInfo.Properties.Set("mst.roomIsPublic", cur);
    }
}
