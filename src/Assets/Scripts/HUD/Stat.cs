/*
 * Holds a serialized value whose setter raises ValueChanged on every assignment, even an unchanged
 * one. At Start it passes itself, its range and its starting value to its Vignette.
 */
using UnityEngine;
using UnityEngine.Events;

public interface IStat
{
    event UnityAction<float> ValueChanged;
}

// A value within a range, shown by its Vignette.
public class Stat : MonoBehaviour, IStat
{
    [SerializeField] private Vignette _vignette;
    [SerializeField] private Vector2 _valueMinMax;
    [SerializeField] private float _value;

    public event UnityAction<float> ValueChanged;

    public float Value
    {
        get => _value;
        set
        {
            _value = value;
            ValueChanged?.Invoke(_value);
        }
    }

    private void Start()
    {
        _vignette.Init(this, _valueMinMax, _value);
    }
}
