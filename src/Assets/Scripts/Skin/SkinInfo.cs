/*
 * Holds per-view rendering data for a skin: mesh-and-material lists and root transforms for
 * first-person and third-person views. GetInfoForView picks the list that matches a view.
 */
using UnityEngine;
using System.Collections.Generic;
using MyExtensions;

public class SkinInfo : VisualsInfo
{
    [SerializeField] private bool _fill;

    [Space]
    [SerializeField] private List<RendererInfo> _fpvInfo = new List<RendererInfo>();
    [SerializeField] private List<RendererInfo> _tpvInfo = new List<RendererInfo>();

    [Space]
    [SerializeField] private Transform _fpvRoot;
    [SerializeField] private Transform _tpvRoot;

    private const string _logStart = "[SkinInfo]";

    public Transform TPVRoot => _tpvRoot;
    public List<RendererInfo> FPVInfo => _fpvInfo;
    public List<RendererInfo> TPVInfo => _tpvInfo;

    /// <summary>
    /// Any view other than FirstPerson gets the third-person list. The stored list itself is
    /// returned, so a caller's edits change this component's data.
    /// </summary>
    public List<RendererInfo> GetInfoForView(PersonViews view)
    {
        if (view == PersonViews.FirstPerson)
        {
            return _fpvInfo;
        }
        else
        {
            return _tpvInfo;
        }
    }
}
/// <summary>
/// Pairs one mesh with the materials to draw it with; being serializable lets lists of it appear in
/// the inspector.
/// </summary>
[System.Serializable]
public class RendererInfo
{
    public Mesh Mesh;
    public Material[] Materials;
}
