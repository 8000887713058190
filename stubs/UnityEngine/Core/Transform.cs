// Stand-in for the engine's hierarchy node (UnityEngine.Transform): parent, children, local TRS and world maths.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each object's parent, ordered children and local position, rotation and scale, and
    /// derives world values by multiplying matrices and rotations up the parent chain. Unlike
    /// Unity, the two-argument SetParent is internal, and SetSiblingIndex does nothing on a root
    /// transform instead of reordering the scene's roots. When re-parenting keeps world scale, this
    /// stub divides each axis of the product of local scales, ignoring rotation, and leaves an axis
    /// unchanged where the parent's scale is zero. An out-of-range GetChild throws the list's
    /// ArgumentOutOfRangeException rather than Unity's exception.
    /// </summary>
    public class Transform : Component
    {
        private readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;
        private Vector3 m_localPosition;
        private Quaternion m_localRotation = Quaternion.identity;
        private Vector3 m_localScale = Vector3.one;

        internal Transform()
        {
        }

        internal Transform ParentRaw => m_parent;

        internal List<Transform> Children => m_children;

        internal Quaternion LocalRotation
        {
            get => m_localRotation;
            set => m_localRotation = value;
        }

        /// <summary>The world matrix: the parents' matrices times this local TRS.</summary>
        internal Matrix4x4 LocalToWorld
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent is null ? local : m_parent.LocalToWorld * local;
            }
        }

        /// <summary>The product of the local scales up the chain.</summary>
        internal Vector3 LossyScale => m_parent is null ? m_localScale : Vector3.Scale(m_parent.LossyScale, m_localScale);

        public Vector3 localPosition
        {
            get => m_localPosition;
            set => m_localPosition = value;
        }

        public Vector3 localScale
        {
            get => m_localScale;
            set => m_localScale = value;
        }

        public Vector3 position
        {
            get => m_parent is null ? m_localPosition : m_parent.LocalToWorld.MultiplyPoint3x4(m_localPosition);
            set => m_localPosition = m_parent is null ? value : m_parent.LocalToWorld.inverse.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => m_parent is null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>Setting keeps the world position, rotation and scale.</summary>
        public Transform parent
        {
            get => m_parent;
            set => SetParent(value, true);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Re-parents (a destroyed or null parent makes a root); activation changes send their messages.</summary>
        internal void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == null) parent = null; // the engine's null rule: a destroyed parent counts as none
            if (ReferenceEquals(parent, m_parent)) return;
            for (Transform a = parent; a is not null; a = a.m_parent)
                if (ReferenceEquals(a, this)) return;
            GameObject go = GameObjectRaw;
            bool was = go.IsLive && go.activeInHierarchy;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = LossyScale;
            AttachRaw(parent);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parent is null ? Vector3.one : parent.LossyScale;
                m_localScale = new Vector3(Divide(scale.x, ps.x), Divide(scale.y, ps.y), Divide(scale.z, ps.z));
            }
            bool now = go.IsLive && go.activeInHierarchy;
            if (was && !now) CoreLoop.DeactivateTree(go);
            else if (!was && now) CoreLoop.ActivateTree(go);
        }

        private static float Divide(float a, float b) => b == 0f ? a : a / b;

        /// <summary>Moves under parent (last sibling) keeping local values, without messages.</summary>
        internal void AttachRaw(Transform parent)
        {
            if (m_parent is not null) CoreLoop.RemoveRef(m_parent.m_children, this);
            m_parent = parent;
            parent?.m_children.Add(this);
        }

        /// <summary>Hands parent, children, sibling place and local TRS to a replacement (RectTransform).</summary>
        internal void ReplaceWith(Transform t)
        {
            t.m_localPosition = m_localPosition;
            t.m_localRotation = m_localRotation;
            t.m_localScale = m_localScale;
            t.m_parent = m_parent;
            if (m_parent is not null) m_parent.m_children[CoreLoop.IndexOfRef(m_parent.m_children, this)] = t;
            m_parent = null;
            foreach (Transform child in m_children)
            {
                child.m_parent = t;
                t.m_children.Add(child);
            }
            m_children.Clear();
        }

        public int childCount => m_children.Count;

        public Transform GetChild(int index) => m_children[index];

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetSiblingIndex(int index)
        {
            if (m_parent is null) return;
            List<Transform> siblings = m_parent.m_children;
            CoreLoop.RemoveRef(siblings, this);
            siblings.Insert(System.Math.Clamp(index, 0, siblings.Count), this);
        }

        public Vector3 TransformPoint(Vector3 position) => LocalToWorld.MultiplyPoint3x4(position);

        public Vector3 InverseTransformPoint(Vector3 position) => LocalToWorld.inverse.MultiplyPoint3x4(position);

        /// <summary>Rotates a direction into world space (scale does not apply).</summary>
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        /// <summary>Moves along the object's own axes.</summary>
        public void Translate(float x, float y, float z) => position += TransformDirection(new Vector3(x, y, z));

        /// <summary>Rotates around the object's own axes.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) =>
            m_localRotation = m_localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
    }
}
