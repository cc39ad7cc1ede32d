/*
 * Holds skin data and the player's choice per category. The AllSkins asset lists every SkinItem,
 * and the extension finds one by AssetID. Skins, one instance kept across scene loads, returns the
 * saved pick for a category or else that category's default. Picking a skin and saving it are
 * separate steps.
 */
using System.Collections.Generic;
using MyExtensions;
using UnityEngine;
using UnityEngine.Events;

public enum ItemCategory
{
    Body,
    Marker,
    Pod,
    Watch
}

public enum PersonViews
{
    FirstPerson,
    ThirdPerson
}

public interface ISkinnable
{
    void Apply(SkinItem skin, System.Action<string> onError, System.Action<SkinItem, GameObject> onSuccess);
}

public interface IVisualsUpdatable
{
    GameObject Visuals { get; }
    void UpdateVisualsInfo(VisualsInfo info);
}

// The visuals of a skin as its prefab holds them.
public class VisualsInfo : MonoBehaviour { }

public class WatchSkinInfo : SkinInfo
{
    [SerializeField] private TMPro.TMP_Text _time;
    [SerializeField] private List<GameObject> _hitIndicators = new List<GameObject>();

    public TMPro.TMP_Text Time => _time;
    public List<GameObject> HitIndicators => _hitIndicators;
}

public class UnlockableItem : ScriptableObject
{
    public bool Unlocked { get; private set; }

    public virtual void Unlock()
    {
        Unlocked = true;
    }

    public virtual void OnFieldChanged() { }
}

[CreateAssetMenu(fileName = "AllSkins", menuName = "SO/Skins/AllSkins", order = 51)]
public class AllSkins : ScriptableObject
{
    public List<SkinItem> Skins = new List<SkinItem>();
}

namespace MyExtensions
{
    public static class AllSkinsExtensions
    {
        public static bool TryGetSkinByID(this AllSkins allSkins, string id, out SkinItem skin)
        {
            // Find returns the first match, so with duplicate AssetIDs the earlier entry wins; no
            // match gives null and false.
            skin = allSkins.Skins.Find(item => item.AssetID == id);
            return skin != null;
        }
    }
}

// The skin the player picked in each category.
public class Skins : MonoBehaviour
{
    [SerializeField] private AllSkins _allSkins;

    private readonly Dictionary<ItemCategory, SkinItem> _picked = new Dictionary<ItemCategory, SkinItem>();

    public static Skins Instance { get; private set; }

    public event UnityAction<SkinItem> PickedSkinChanged;

    public AllSkins AllSkins => _allSkins;

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public bool TryGetPickedSkin(ItemCategory category, out SkinItem skin)
    {
        if (!_picked.TryGetValue(category, out skin))
        {
            // With nothing saved for the category, this falls back to the first skin of that
            // category marked Default, e.g. the earlier of two default watches. The fallback is
            // not stored in _picked.
            skin = _allSkins.Skins.Find(item => item.Category == category && item.Default);
        }

        return skin != null;
    }

    public void PickSkin(SkinItem skin)
    {
        // Raising the event leaves _picked untouched, so TryGetPickedSkin keeps returning the old
        // choice until SavePickedSkin runs.
        PickedSkinChanged?.Invoke(skin);
    }

    public void SavePickedSkin(SkinItem skin)
    {
        // This overwrites any earlier pick in the same category.
        _picked[skin.Category] = skin;
    }
}
