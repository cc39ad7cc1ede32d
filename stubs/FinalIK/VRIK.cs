// Stand-in for Final IK's VRIK solver component (an animation package): an empty component.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class VRIK : MonoBehaviour { }
}
