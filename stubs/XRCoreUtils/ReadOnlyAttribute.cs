// Stand-in for Unity XR Core Utils: the inspector attribute this game uses.
using UnityEngine;

namespace Unity.XR.CoreUtils
{
    public class ReadOnlyAttribute : PropertyAttribute { }
}
