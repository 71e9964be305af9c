// Stand-in for UnityEngine's Transform (Unity is not here): the parent/child hierarchy with local
// and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public Transform parent => _parent;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public Vector3 localPosition
        {
            get => _localPosition;
            set => _localPosition = value;
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set => _localRotation = value;
        }

        public Vector3 localScale
        {
            get => _localScale;
            set => _localScale = value;
        }

        public Vector3 position
        {
            get => _parent is null ? _localPosition : _parent.ToWorld(_localPosition);
            set => _localPosition = _parent is null ? value : _parent.ToLocal(value);
        }

        public Quaternion rotation
        {
            get => _parent is null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        /// <summary>
        /// Private in this stub, while Unity's Transform exposes lossyScale as a public read-only
        /// property; here it is only read by SetParent, to keep the world scale.
        /// </summary>
        private Vector3 lossyScale => _parent is null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        /// <summary>
        /// Rotates by Euler angles about the world axes (Space.World, the only space here).
        /// </summary>
        public void Rotate(Vector3 eulers, Space relativeTo) =>
            rotation = Quaternion.Euler(eulers.x, eulers.y, eulers.z) * rotation;

        /// <summary>
        /// Rotates by angle degrees about an axis in local space.
        /// </summary>
        public void Rotate(Vector3 axis, float angle) => _localRotation *= Quaternion.AngleAxis(angle, axis);

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>
        /// With worldPositionStays the world position, rotation and (about) scale are kept;
        /// otherwise the local values are. The object takes its new parent's scene.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, _parent))
            {
                return;
            }

            Vector3 worldPosition = position, scale = lossyScale;
            Quaternion worldRotation = rotation;
            _parent?._children.Remove(this);
            _parent = parent;
            if (parent is not null)
            {
                parent._children.Add(this);
                Adopt(gameObject, parent.gameObject);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent is null ? Vector3.one : parent.lossyScale;
                _localScale = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
            }
            Player.Refresh(gameObject);
        }

        internal void CopyLocal(Transform source, Transform parent)
        {
            _localPosition = source._localPosition;
            _localRotation = source._localRotation;
            _localScale = source._localScale;
            if (parent is not null)
            {
                _parent = parent;
                parent._children.Add(this);
                Adopt(gameObject, parent.gameObject);
            }
        }

        private static void Adopt(GameObject child, GameObject parent)
        {
            child._scene = parent._scene;
            child._prefab = parent._prefab;
            foreach (var grandChild in child.transform._children)
            {
                Adopt(grandChild.gameObject, parent);
            }
        }

        private static float Divide(float a, float b) => b == 0 ? a : a / b;

        private Vector3 ToWorld(Vector3 local)
        {
            Vector3 p = _localRotation * Vector3.Scale(_localScale, local) + _localPosition;
            return _parent is null ? p : _parent.ToWorld(p);
        }

        private Vector3 ToLocal(Vector3 world)
        {
            Vector3 p = (_parent is null ? world : _parent.ToLocal(world)) - _localPosition;
            p = Quaternion.Inverse(_localRotation) * p;
            return new Vector3(Divide(p.x, _localScale.x), Divide(p.y, _localScale.y), Divide(p.z, _localScale.z));
        }
    }
}
