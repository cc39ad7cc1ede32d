// Stand-in for the XR Interaction Toolkit (hand controllers are a device): interactables whose selecting
// interactor a stand-in call sets and clears.
using UnityEngine;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class XRBaseInteractor : MonoBehaviour { }

    public class XRBaseInteractable : MonoBehaviour
    {
        public XRBaseInteractor selectingInteractor { get; private set; }
        public bool isSelected => selectingInteractor != null;

        /// <summary>Stand-in call: this interactor grabs the interactable (null lets it go).</summary>
        public void Select(XRBaseInteractor interactor) => selectingInteractor = interactor;
    }

    public class XRGrabInteractable : XRBaseInteractable
    {
        public bool trackRotation { get; set; } = true;
    }
}
