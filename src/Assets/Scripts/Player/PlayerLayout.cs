using UnityEngine;

// The field layout this player made, sent to a match that asks for it.
public class PlayerLayout : MonoBehaviour
{
    [SerializeField] private string _layoutTxt;

    public static PlayerLayout Instance { get; private set; }
    public static bool ExistsAndLoaded => Instance != null && !string.IsNullOrEmpty(Instance.LayoutTxt);

    public string LayoutTxt => _layoutTxt;

    private void Awake()
    {
        Instance = this;
    }
}
