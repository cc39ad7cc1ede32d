/*
 * Client-side component that swaps an equipment object's visuals to the skin picked for its
 * category. Server instances remove this component in Awake. Offline, it subscribes to picked-skin
 * changes and applies the current pick at once; online, Start applies it only for the local
 * player. Apply either loads a VisualsInfo by AssetID, puts it in place of the current visuals and
 * hands it to the IVisualsUpdatable target, or, when the skin uses another source model, replaces
 * the whole object with a fresh instance of that model. OnApplySuccess then unloads the old
 * visuals, records the skin and saves it as picked when offline.
 */
using MyExtensions;
using System;
using System.Threading.Tasks;
using UnityEngine;

public class EquipmentSkinOffline : MonoBehaviour, ISkinnable
{
    [SerializeField] private PlayerData _data;
    [SerializeField] private ItemCategory _category;
    /// <summary>
    /// Inspector reference to the visuals target. OnValidate and Awake cast it into _target, and
    /// every later step uses _target.
    /// </summary>
    [SerializeField] private MonoBehaviour _skinTarget; // IVisualsUpdatable;
    [SerializeField] private IVisualsUpdatable _target;
    [SerializeField] private SkinItem _startSkin;
    [SerializeField] private SkinItem _testSkin;

    private const string _logStart = "[EquipmentSkinOffline]";
    private SkinItem _curSkin;

    // Properties
    private string LogPlayer => $"{_logStart} [Player {Utils.LocalClientId}]";
    public SkinItem StartSkin => _startSkin;


    /// <summary>
    /// Editor-time check: an assigned component that doesn't implement IVisualsUpdatable is cleared
    /// and logged, so _target is only filled from a matching component.
    /// </summary>
    private void OnValidate()
    {
        if (_skinTarget != null)
        {
            var visualsUpdatable = _skinTarget as IVisualsUpdatable;

            if (visualsUpdatable != null)
            {
                _target = visualsUpdatable;
            }
            else
            {
                _skinTarget = null;

                Logger.LogError($"{_logStart} _skinTarget must derive from IVisualsUpdatable!");
            }
        }
    }
    private void Awake()
    {
        if (Utils.IsServer)
        {
            // Destroy(this) removes only this component, not the GameObject. The return skips
            // subscription and the initial apply on servers.
            Destroy(this);
            return;
        }


        // Starting from _startSkin lets Apply return early when the picked skin is the one the
        // object already shows.
        _curSkin = _startSkin;
        _target = _skinTarget as IVisualsUpdatable;

        if (Utils.IsOffline)
        {
            Skins.Instance.PickedSkinChanged += OnPickedSkinChanged;
            // Offline there is no network player to wait for, so the picked skin is applied
            // straight from Awake.
            OnSpawn();
        }
    }

    private void Start()
    {
        // Online, only the local player's equipment applies the locally picked skin.
        if (_data.NetworkPlayer.IsLocalPlayer)
        {
            OnSpawn();
        }
    }

    private void OnDestroy()
    {
        // On a server the component removed itself in Awake before subscribing or loading
        // anything, so there is nothing to undo.
        if (Utils.IsServer)
        {
            return;
        }

        if (Skins.Instance != null)
        {
            Skins.Instance.PickedSkinChanged -= OnPickedSkinChanged;
        }

        if (_target != null)
        {
            // Releases whatever visuals the target currently holds, whether the start visuals or
            // the last applied ones.
            AssetLoader.Unload(_target.Visuals);
        }
    }

    private void OnSpawn()
    {
        if (Skins.Instance == null)
        {
            Logger.LogError($"{LogPlayer} Skins.Instance is null!", this);
            return;
        }

        Logger.Log($"{LogPlayer} OnSpawn");


        // When no skin is picked for this category, nothing is applied and the start visuals stay.
        if (Skins.Instance.TryGetPickedSkin(_category, out SkinItem pickedSkin))
        {
            Apply(pickedSkin, OnApplyError, OnApplySuccess);
        }
    }


    public async void Apply(SkinItem skin, Action<string> onError, Action<SkinItem, GameObject> onSuccess)
    {
        // Same skin asset: nothing to do, and neither callback is invoked.
        if (_curSkin == skin)
        {
            return;
        }


        Logger.Log($"{LogPlayer} Applying skin {skin.AssetID} to {gameObject.name}");


        // Captured before any swap so OnApplySuccess can unload the visuals being replaced.
        var oldVisuals = _target.Visuals;


        if (_curSkin.SourceModel != skin.SourceModel) // source model should be destroyed and new model initialized
        {
            if (Utils.IsOffline)
            {
                Logger.Log($"{LogPlayer} {gameObject.name} Spawning new source model and destroying current one!");

                // The new model's prefab must carry this component. Its start skin must use that
                // same source model, so the new instance can reach the skin through the
                // VisualsInfo path instead of spawning yet another model.
                var skinItemHelper = skin.SourceModel.GetComponent<EquipmentSkinOffline>();

                if (skinItemHelper.StartSkin == null || skinItemHelper.StartSkin.SourceModel == null)
                {
                    onError?.Invoke("New model start skin or source is null!");

                    return;
                }
                else if (skinItemHelper.StartSkin.SourceModel != skin.SourceModel)
                {
                    onError?.Invoke("New model start skin source and applied skin source are different!");

                    return;
                }


                AssetLoader.Unload(oldVisuals);
                // Saved before Instantiate because the new instance's Awake runs OnSpawn offline
                // and reads the picked skin, applying this one on its own.
                SaveAppliedSkin(skin);
                // The replacement takes this object's place: same parent, position and rotation.
                Instantiate(skin.SourceModel, transform.position, transform.rotation, transform.parent);
                // This object is destroyed and onSuccess is not called on this path. The new
                // instance takes over.
                Destroy(gameObject);
            }
            else
            {
                onError?.Invoke($"{gameObject.name} Tried to apply skin with different source model while being Online!");
            }

            // Both branches end here. A different source model never reaches the VisualsInfo path.
            return;
        }


        VisualsInfo visualsInfo = await PrepareToApply(skin);


        // A null from PrepareToApply is treated as a load failure; the current visuals are left
        // untouched.
        if (visualsInfo == null)
        {
            onError?.Invoke($"Couldn't load VisualsInfo from {skin.name} via Addressables!");
            return;
        }


        // ProcessApply reads the transform of the current _target.Visuals, so it runs before the
        // target is handed the new info.
        ProcessApply(visualsInfo);
        _target.UpdateVisualsInfo(visualsInfo);


        onSuccess?.Invoke(skin, oldVisuals);
    }
    /// <summary>
    /// Virtual load hook. Subclasses may supply the VisualsInfo another way; Apply only checks the
    /// result for null.
    /// </summary>
    protected virtual async Task<VisualsInfo> PrepareToApply(SkinItem skin)
    {
        return await AssetLoader.LoadWithType<VisualsInfo>(skin.AssetID);
    }
    private void ProcessApply(VisualsInfo visualsInfo)
    {
        // The new visuals take the old ones' parent and copy their local position, rotation and
        // scale.
        visualsInfo.transform.SetParent(_target.Visuals.transform.parent);
        visualsInfo.transform.localPosition = _target.Visuals.transform.localPosition;
        visualsInfo.transform.localRotation = _target.Visuals.transform.localRotation;
        visualsInfo.transform.localScale = _target.Visuals.transform.localScale;


        if (visualsInfo is SkinInfo skinInfo && skinInfo.TPVRoot != null)
        {
            // When the loaded info is a SkinInfo with a TPVRoot, that sub-object is destroyed and
            // the rest is kept.
            Destroy(skinInfo.TPVRoot.gameObject);
        }
    }
    private void OnApplyError(string msg)
    {
        Logger.LogError($"{LogPlayer} {msg}", this);
    }
    /// <summary>
    /// Runs only after a successful swap: releases the replaced visuals, then records and saves the
    /// new skin.
    /// </summary>
    private void OnApplySuccess(SkinItem skin, GameObject oldVisuals)
    {
        AssetLoader.Unload(oldVisuals);

        _curSkin = skin;
        SaveAppliedSkin(_curSkin);

        Logger.Log($"{LogPlayer} Skin {_curSkin.name} was successfully applied!", this);
    }
    private void SaveAppliedSkin(SkinItem skin)
    {
        // Picks are persisted only offline.
        if (Utils.IsOffline)
        {
            Skins.Instance.SavePickedSkin(skin);
        }
    }


    private void OnPickedSkinChanged(SkinItem skin)
    {
        // Picked-skin events arrive for every category; only matching ones are applied.
        if (skin.Category == _category)
        {
            Apply(skin, OnApplyError, OnApplySuccess);
        }
    }
}
