using UnityEngine;

/// <summary>
/// These constructors keep none of their arguments; each attribute only marks its field.
/// </summary>
public class SnapRangeAttribute : PropertyAttribute
{
    public SnapRangeAttribute(float min, float max, float step) { }
}

public class OnChangedCallbackAttribute : PropertyAttribute
{
    public OnChangedCallbackAttribute(string methodName) { }
}

// A string field that holds the name of a scene.
public class SceneAttribute : PropertyAttribute { }

namespace GardaRel
{
    // A string field that holds the name of a PackGrade.
    public class PackGradeSelectorAttribute : PropertyAttribute { }
}
