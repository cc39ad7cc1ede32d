/*
 * Keeps a team player near their team's StartArea on the server while a Preparation state is
 * active. InitCSI subscribes to ModeStateChanged, and each state change switches the check on or
 * off and looks up the team's area if it is not yet known. FixedUpdate then measures distance on
 * every physics step, and on a violation moves the player to TargetStartPos.
 */
using UnityEngine;

public class AC : MonoBehaviour {
    [SerializeField]
    NetworkPlayer _player = default;
    [SerializeField]
    float _maxDistance = default;

    const string _logStart = "[AC]";
    ClientServerInteractor _csi;

    bool _startAreaCheck;
    StartArea _startArea;
    bool _tpInProcess;

    /// <summary>
    /// Clients disable the component, so FixedUpdate effectively runs only on the server.
    /// </summary>
    void Start() {
        if (Utils.IsNotServer) {
            enabled = false;
        }
    }

    void FixedUpdate() {
        if (Utils.IsNotServer) {
            return;
        }
        if (!_startAreaCheck
            || _startArea == null) {
            return;
        }
        // While a teleport is pending, the check pauses, so one violation sends one RPC instead of
        // one per physics step.
        if (_tpInProcess) {
            return;
        }
        if (!_player.PreparationFinished) {
            return;
        }

        float dist = Vector3.Distance(transform.position, _startArea.transform.position);
        // The comparison is strict, so a distance exactly equal to _maxDistance counts as a
        // violation.
        if (dist < _maxDistance) {
            // all right here
        } else {
            Logger.Log($"{_logStart} [Player {_player.OwnerClientId}] Start area distance violation detected!");
            _player.MoveToPointClientRpc(_player.TargetStartPos, true);
            _tpInProcess = true;
            // After one second the flag clears and the check is re-armed.
            Utils.WaitAndPerform(1f, () => _tpInProcess = false, false);
        }
    }

    public void InitCSI() {
        if (Utils.IsNotServer) {
            return;
        }
        // This stops a repeat call from subscribing the handler twice.
        if (_csi != null) {
            return;
        }
        if (ObjectsRegistry.TryGetObjectOfType(typeof(ClientServerInteractor), out MonoBehaviour res)) {
            _csi = (ClientServerInteractor)res;
            _csi.ModeStateChanged += OnModeStateChanged;
            Logger.Log($"{_logStart} [Player {_player.OwnerClientId}] Initialized!");
        }
    }

    void OnDestroy() {
        if (_csi != null) {
            _csi.ModeStateChanged -= OnModeStateChanged;
        }
    }

    void OnModeStateChanged(State state) {
        // A player outside a team keeps its previous check flag.
        if (!_player.InTeam) {
            return;
        }
        bool canCheck = false;
        // FirstPreparation is tested first, so it yields false even if it is also a Preparation,
        // and any other state also turns the check off.
        if (state is FirstPreparation) {
            canCheck = false;
        } else if (state is Preparation) {
            canCheck = true;
        }
        _startAreaCheck = canCheck;
        if (_startArea == null) {
            InitStartArea();
        }
    }

    void InitStartArea() {
        ObjectsRegistry.TryGetObjectsOfType(typeof(StartArea), out var areas);
        // The first area matching the team wins; with no match, _startArea stays null and the
        // lookup is retried on the next state change.
        for (int i = 0; i < areas.Count; i++) {
            StartArea a = (StartArea)areas[i];
            if (a.Team == _player.TeamName) {
                _startArea = a;
                Logger.Log($"{_logStart} [Player {_player.OwnerClientId}] Start area initialized");
                break;
            }
        }
    }
}
