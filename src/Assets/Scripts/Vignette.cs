/*
 * Scales a target object between a uniform minimum scale and this object's starting scale,
 * following a stat value normalized into a min–max range. Init checks the range, applies the
 * current value at once, then listens for changes until destroyed.
 */
using UnityEngine;

public class Vignette : MonoBehaviour
{
    [SerializeField]
    private GameObject _scaleObject;

    [SerializeField]
    private float _minScaleFactor;

    [SerializeField, Range(0.1f, 1)]
    private float _lerpSpeed;

    private IStat _changer;
    private Vector2 _valueMinMax;
	
	private Vector3 _minScale;
    private Vector3 _maxScale;

    private float _smoothFactor = 1f;

    private void Awake()
    {
		_maxScale = transform.localScale;
    }

    public void Init(IStat changer, Vector2 valueMinMax, float curValue)
    {
        if (valueMinMax.x >= valueMinMax.y)
        {
            throw new System.ArgumentException("Minimum cannot be greater than or equal to maximum.", nameof(valueMinMax));
        }

        _valueMinMax = valueMinMax;
        _changer = changer;
        OnValueChanged(curValue);

        // Removing the handler first keeps repeated Init calls from subscribing it twice.
        _changer.ValueChanged -= OnValueChanged;
        _changer.ValueChanged += OnValueChanged;
    }

    private void OnDestroy()
    {
        if(_changer != null)
        {
            _changer.ValueChanged -= OnValueChanged;
        }
    }

    private void OnValueChanged(float value)
    {
        CheckValueBounds(value);

        float factor = (value - _valueMinMax.x) / (_valueMinMax.y - _valueMinMax.x);
        // Eases rather than jumps: with range (0,100), value 50 gives factor 0.5, and with
        // smoothing 1 and speed 0.5 the result is 0.75.
        _smoothFactor = Mathf.Lerp(_smoothFactor, factor, _lerpSpeed);
        _minScale = Vector3.one * _minScaleFactor;

        // Vector3.Lerp clamps its factor, so values above the maximum stop at full scale.
        _scaleObject.transform.localScale = Vector3.Lerp(_minScale, _maxScale, _smoothFactor);
    }

    private void CheckValueBounds(float value)
    {
        if(value < _valueMinMax.x)
        {
            throw new System.ArgumentOutOfRangeException(nameof(value), "Value cannot be lower than minimum.");
        }
    }
}
