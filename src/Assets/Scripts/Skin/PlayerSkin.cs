/*
 * Networked component that restyles a player's renderers with a skin for its category and view.
 * The owner writes the picked skin's AssetID into NetworkSkin, which everyone may read. Other
 * clients read it on spawn, or wait for its next change, look the ID up in AllSkins and apply it.
 * Offline, the picked skin is applied from Awake and again whenever the pick changes. Apply loads
 * a SkinInfo and copies mesh and materials to each renderer by index. OnApplySuccess keeps the
 * loaded object as an inactive child and unloads the previous one.
 */
using MyExtensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public class PlayerSkin : NetworkBehaviour, ISkinnable
{
    /// <summary>
    /// Owner-written AssetID of the applied skin. A FixedString32Bytes holds at most 29 UTF-8
    /// bytes, so longer IDs don't fit.
    /// </summary>
    public NetworkVariable<FixedString32Bytes> NetworkSkin = new NetworkVariable<FixedString32Bytes>(default, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    [SerializeField] private ItemCategory _category;
    [SerializeField] private PersonViews _view;
    /// <summary>
    /// The order matters: renderer i receives entry i of the SkinInfo's list for _view.
    /// </summary>
    [SerializeField] private List<Renderer> _renderers = new List<Renderer>();
    [SerializeField] private SkinItem _startSkin;
    [SerializeField] private SkinItem _testSkin;

    private const string _logStart = "[PlayerSkin]";
    private SkinItem _curSkin;
    private GameObject _curSkinInstance;

    // Properties
    protected  PersonViews View => _view;
    protected List<Renderer> Renderers => _renderers;
    private string LogPlayer => $"{_logStart} [Player {OwnerClientId}]";


    private void Awake()
    {
        // Starting from _startSkin lets Apply skip a pick that equals the skin already shown.
        _curSkin = _startSkin;

        if (Utils.IsOffline)
        {
            Skins.Instance.PickedSkinChanged += OnPickedSkinChanged;
            OnSpawn();
        }
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        // The server applies no skin; only clients restyle.
        if (Utils.IsServer)
        {
            return;
        }

        OnSpawn();
    }

    public override void OnDestroy()
    {
        // Skins
        if (Skins.Instance != null)
        {
            // Only the picked-skin subscription is removed here, and the loaded skin object is
            // released.
            Skins.Instance.PickedSkinChanged -= OnPickedSkinChanged;
        }

        if (_curSkinInstance != null)
        {
            AssetLoader.Unload(_curSkinInstance);
        }


        base.OnDestroy();
    }

    private void OnSpawn()
    {
        if (Skins.Instance == null)
        {
            Logger.LogError($"{LogPlayer} Skins.Instance is null!", this);
            return;
        }

        Logger.Log($"{LogPlayer} IsLocalPlayer: {IsLocalPlayer}");


        // The local player or any offline instance uses its own pick; remote players follow
        // NetworkSkin instead.
        if (IsLocalPlayer || Utils.IsOffline)
        {
            if (Skins.Instance.TryGetPickedSkin(_category, out SkinItem pickedSkin))
            {
                if (Utils.IsOnline)
                {
                    // Written before applying so remote clients can load the same skin by ID.
                    NetworkSkin.Value = pickedSkin.AssetID;
                    Logger.Log($"{LogPlayer} NetworkSkin changed to picked skin {NetworkSkin.Value}");
                }

                Apply(pickedSkin, OnApplyError, OnApplySuccess);
            }
        }
        else
        {
            // The handler is subscribed before the current value is read: a value already set is
            // applied now, and one written later arrives through the handler.
            NetworkSkin.OnValueChanged += OnNetworkSkinChanged;
            // An empty value means the owner hasn't written an ID yet.
            bool networkSkinnNull = string.IsNullOrEmpty(NetworkSkin.Value.ToString());

            Logger.Log($"{LogPlayer} Subbed to NetworkSkin OnValueChanged");
            Logger.Log($"{LogPlayer} NetworkSkin IsNullOrEmpty: {networkSkinnNull}");

            if (networkSkinnNull == false)
            {
                Logger.Log($"{LogPlayer} Trying to get skin named {NetworkSkin.Value}");

                if (Skins.Instance.AllSkins.TryGetSkinByID(NetworkSkin.Value.ToString(), out SkinItem nSkin))
                {
                    Apply(nSkin, OnApplyError, OnApplySuccess);
                }
            }
        }
    }


    private void OnNetworkSkinChanged(FixedString32Bytes prevValue, FixedString32Bytes curValue)
    {
        Logger.Log($"{LogPlayer} OnNetworkSkinChanged, curValue: {curValue}");

        // The handler removes itself, so only the first change after subscription is applied.
        NetworkSkin.OnValueChanged -= OnNetworkSkinChanged;

        if (Skins.Instance.AllSkins.TryGetSkinByID(curValue.ToString(), out SkinItem skinItem))
        {
            Apply(skinItem, OnApplyError, OnApplySuccess);
        }
    }

    public async void Apply(SkinItem skin, Action<string> onError, Action<SkinItem, GameObject> onSuccess)
    {
        // Applying needs at least one renderer. An empty list or a null first entry disables the
        // component and returns without calling onError.
        if (_renderers.Count == 0)
        {
            Logger.Log($"{LogPlayer} {name} Renderers list is empty. Disabling!");
            enabled = false;
            return;
        }
        else if (_renderers[0] == null)
        {
            Logger.Log($"{LogPlayer} {name} First renderer is null. Disabling!");
            enabled = false;
            return;
        }

        if (_curSkin == skin)
        {
            return;
        }


        Logger.Log($"{LogPlayer} Applying skin {skin.AssetID} to {gameObject.name}");


        // Awaited load by AssetID. A null result is reported through onError and changes nothing.
        SkinInfo skinInfo = await PrepareToApply(skin);


        if (skinInfo == null)
        {
            onError?.Invoke($"Couldn't load SkinInfo from {skin.name} via Addressables!");
            return;
        }


        ProcessApply(skin, skinInfo, onError, onSuccess);
    }
    protected virtual async Task<SkinInfo> PrepareToApply(SkinItem skin)
    {
        return await AssetLoader.LoadWithType<SkinInfo>(skin.AssetID);
    }
    protected virtual void ProcessApply(SkinItem skin, SkinInfo skinInfo, Action<string> onError, Action<SkinItem, GameObject> onSuccess)
    {
        var rendererInfos = skinInfo.GetInfoForView(_view);


        // The counts must match exactly. For example, 3 renderers against 2 infos reports an error
        // and leaves every renderer as it was.
        if (rendererInfos.Count != _renderers.Count)
        {
            if (onError != null)
            {
                onError.Invoke($"Renderers counts are different! Count: {_renderers.Count}; infoRenderers count: {rendererInfos.Count}");
            }

            return;
        }

        for (int i = 0; i < rendererInfos.Count; i++)
        {
            if (_renderers[i] == null)
            {
                // A null slot keeps its index, so the pairing of later renderers with infos is
                // unchanged.
                continue;
            }
            else if (_renderers[i] is SkinnedMeshRenderer smr)
            {
                smr.sharedMesh = rendererInfos[i].Mesh;
                smr.materials = rendererInfos[i].Materials;
            }
            else if (_renderers[i] is MeshRenderer meshRenderer)
            {
                // A MeshRenderer takes its mesh from a MeshFilter on the same object. Renderers of
                // other types are left unchanged.
                meshRenderer.GetComponent<MeshFilter>().sharedMesh = rendererInfos[i].Mesh;
                meshRenderer.materials = rendererInfos[i].Materials;
            }
        }

        if (onSuccess != null)
        {
            // The loaded SkinInfo's GameObject is passed as the instance to keep, so its assets
            // stay loaded while in use.
            onSuccess.Invoke(skin, skinInfo.gameObject);
        }
    }
    private void OnApplyError(string msg)
    {
        Logger.LogError($"{LogPlayer} {msg}", this);
    }
    private void OnApplySuccess(SkinItem skin, GameObject instance)
    {
        // The previous loaded skin object is released only once the new one has been applied.
        if (_curSkinInstance != null)
        {
            AssetLoader.Unload(_curSkinInstance);
        }


        _curSkin = skin;
        _curSkinInstance = instance;

        Logger.Log($"{LogPlayer} Setting parent of {instance.name} to {name}!");

        _curSkinInstance.transform.SetParent(transform);
        // Kept as an inactive child until it is replaced or this object is destroyed.
        _curSkinInstance.SetActive(false);

        if (Utils.IsOffline)
        {
            Skins.Instance.SavePickedSkin(_curSkin);
        }

        Logger.Log($"{LogPlayer} Skin {_curSkin.name} was successfully applied!");
    }


    private void OnPickedSkinChanged(SkinItem skin)
    {
        if (skin.Category == _category)
        {
            Apply(skin, OnApplyError, OnApplySuccess);
        }
    }
}
