// Stand-in for UnityEngine.Transform: local position, rotation and scale composed along the parent chain.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        /// <summary>
        /// Multiplies scales component by component and ignores the parents' rotations, so under a
        /// rotated parent with non-uniform scale it can differ from Unity, whose lossy scale comes
        /// from the world matrix.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition);
            set => localPosition = _parent == null ? value
                : Vector3.Scale(Quaternion.Inverse(_parent.rotation) * (value - _parent.position), Vector3.Inverse(_parent.lossyScale));
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var (pos, rot, scale) = (position, rotation, lossyScale);
            _parent?.children.Remove(this);
            _parent = parent;
            _parent?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            localScale = _parent == null ? scale : Vector3.Scale(scale, Vector3.Inverse(_parent.lossyScale));
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            var turn = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) localRotation *= turn;
            else rotation = turn * rotation;
        }
    }
}
