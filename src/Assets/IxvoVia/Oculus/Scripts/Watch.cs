/*
 * Drives a wrist watch on the local client: it shows a round countdown through a WatchUpdater,
 * shows remaining hits as a row of indicator objects, and grows when something on the chosen
 * layers is just above it. Init finds the ClientServerInteractor, subscribes to the mode's
 * hit-count changes and picks a KOTH or plain updater. InitPlayer then subscribes to the local
 * player's networked hit count, so both must run before hit events arrive. Update ticks the
 * updater each frame, and UpdateVisualsInfo can swap in a skin's visuals, text and indicators at
 * any time.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class Watch : MonoBehaviour, IVisualsUpdatable
{
    [SerializeField] private GameObject visuals;
    public GameObject Visuals => visuals;
    [SerializeField] private LayerMask layerMask;
    [SerializeField] private TMP_Text timeText;

    [SerializeField] private bool isLeft;
    [SerializeField] private List<GameObject> indicators = new List<GameObject>();
    [SerializeField] private Color red;
    [SerializeField] private Color blue;
    [SerializeField] private float increaseScale;
    [Range(0, 1)]
    [SerializeField] private float _lerpSpeed;

    private const string _logStart = "[Watch]";

    private Player _player;
    private ClientServerInteractor _interactor;

    private GameModeInfo _modeInfo;
    private WatchUpdater _updater;

    private float _startScale;


    private void Awake()
    {
        // Only the x scale is kept, and FixedUpdate lerps all three axes back to it, so a
        // non-uniform starting scale becomes uniform after a few physics steps.
        _startScale = transform.localScale.x;
    }

    public void Init()
    {
        // Servers get no watch logic, and a second call returns once the interactor is set, so the
        // hit-count handler is not subscribed twice.
        if (Utils.IsServer) return;
        if (_interactor != null) return;
        
        if(ObjectsRegistry.TryGetObjectOfType(typeof(ClientServerInteractor), out MonoBehaviour mono))
        {
            _interactor = (ClientServerInteractor)mono;

            _modeInfo = ClientMasterInteractor.Instance.ModeInfo;
            _modeInfo.HitCountChanged += OnMaxHitCountChanged;

            if (_interactor.Mode == GameMode.Modes.KOTH)
            {
                _updater = new WatchUpdaterKOTH(timeText, isLeft, _interactor, _modeInfo, red, blue);
                Logger.Log($"{_logStart} WatchUpdaterKOTH created!");
            }
            else
            {
                _updater = new WatchUpdater(timeText, isLeft, _interactor, _modeInfo);
                Logger.Log($"{_logStart} WatchUpdater created!");
            }

            Logger.Log(_logStart + " Timer " + gameObject.name + " is initialized");
        }
    }

    public void InitPlayer()
    {
        _player = PlayerUtils.LocalPlayer;
        _player.Network.NetworkHitCount.OnValueChanged += OnHitCountChanged;
        // Seeds the indicators with zero hits taken, so every allowed hit shows before any network
        // change arrives.
        OnHitCountChanged(0, 0);
    }

    private void OnDestroy()
    {
        if(_player != null && _player.Network != null)
        {
            _player.Network.NetworkHitCount.OnValueChanged -= OnHitCountChanged;
        }

        if (_modeInfo != null)
        {
            _modeInfo.HitCountChanged -= OnMaxHitCountChanged;
        }

        // The updater subscribed to the interactor in its constructor, so it is disposed here to
        // drop that handler.
        _updater?.Dispose();
    }

    void Update()
    {
        _updater?.Tick();
    }
    
    private void FixedUpdate()
    {
        if (!visuals.activeInHierarchy)
            return;

        RaycastHit hit;
        // Casts 1 unit along the watch's up axis. On a hit the scale eases toward increaseScale,
        // otherwise back to the start scale, closing _lerpSpeed of the gap each physics step.
        if (Physics.Raycast(transform.position, transform.up, out hit, 1f, layerMask))
        {
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * increaseScale, _lerpSpeed);
        }
        else
        {
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * _startScale, _lerpSpeed);
        }
    }

    private void OnMaxHitCountChanged(int value)
    {
        // A new maximum recounts the indicators from the player's current hits. This reads
        // _player, so InitPlayer must already have run.
        OnHitCountChanged(0, _player.Network.NetworkHitCount.Value);
    }

    private void OnHitCountChanged(int prevCount, int curCount)
    {
        var activeAmount = _modeInfo == null
            ? indicators.Count
            : _modeInfo.HitCount;

        // Example: HitCount 5 with 2 hits taken gives 3, so the first three indicators turn on and
        // the rest turn off. Without mode info, the full list count is the maximum.
        var amountOff = activeAmount - curCount;
        UpdateIndicators(amountOff);
    }

    /// <summary>
    /// The argument is used as a countdown. Each indicator, in list order, is on while the count is
    /// still positive, so zero or a negative value leaves all of them off.
    /// </summary>
    private void UpdateIndicators(int activeAmount)
    {
        foreach(var indicator in indicators)
        {
            var active = activeAmount > 0;
            indicator.SetActive(active);
            activeAmount--;
        }
    }

    public void UpdateVisualsInfo(VisualsInfo info)
    {
        if(info is WatchSkinInfo watchSkin)
        {
            visuals = info.gameObject;

            if(watchSkin.Time != null)
            {
                timeText = watchSkin.Time;
                // Passing the new label on keeps the running countdown writing to the visible
                // text.
                _updater?.UpdateTextSource(timeText);
            }

            if(watchSkin.HitIndicators.Count > 0)
            {
                indicators = watchSkin.HitIndicators;
            }

            else
            {
                // Clears whichever list is held now, which after an earlier skin swap is that
                // skin's HitIndicators list itself.
                indicators.Clear();
            }

            Logger.Log(_logStart + " Visuals info was updated!", this);
        }
    }
}
