/*
 * Editor-created ScriptableObject asset describing a pack of skins. It holds an identifier, a
 * grade, a category and two flags, and skins are appended through Add. Unlocking runs the base
 * unlock and then logs a warning naming the pack.
 */
using GardaRel;
using NaughtyAttributes;
using System.Collections.Generic;
using Unity.XR.CoreUtils;
using UnityEngine;

[CreateAssetMenu(fileName = "NewPack", menuName = "SO/Skins/Pack", order = 51)]
public class Pack : UnlockableItem
{
    public string Sku;
    [PackGradeSelector] public string Grade;
    [Unity.XR.CoreUtils.ReadOnly, ShowIf(nameof(Show), false)] public List<SkinItem> Skins = new List<SkinItem>();
    [OnChangedCallback(nameof(OnFieldChanged))] public ItemCategory Category;
    public bool Moderator;
    public bool Show;


    /// <summary>
    /// Appends without checking for null or duplicates, so the same skin can be listed twice.
    /// </summary>
    public void Add(SkinItem item)
    {
        Skins.Add(item);
    }
    public override void Unlock()
    {
        base.Unlock();

        Logger.LogWarning($"[Pack] {Sku}:{this.name} Unlocked!");
    }
}
