// Stand-in for the engine's Instantiate: clones a GameObject hierarchy (components, children, serialized fields),
// remapping references that point inside it; Awake/OnEnable run inside, Start is deferred.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Cloning
    {
        /// <param name="position">World position (with rotation); null keeps the original's placement.</param>
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                Serialization.CopyFields(so, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [so] = copy });
                Serialization.Fill(copy);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? (original as Component)?.GameObjectRaw;
            if (source is null)
            {
                Object copy = original.ShallowClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            GameObject root = Shell(source, null, map, pairs);
            root.IsPrefab = true; // no messages while it is being put together
            root.name = source.name + "(Clone)";
            foreach ((Component from, Component to) in pairs)
            {
                if (from is Behaviour b) ((Behaviour)to).SetEnabledRaw(b.enabled);
                Serialization.CopyFields(from, to, map);
                Serialization.Fill(to);
            }

            Transform t = root.transform, st = source.transform;
            if (parent == null) parent = null; // a destroyed parent counts as none
            if (position.HasValue)
            {
                t.AttachRaw(parent);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent is null || worldPositionStays)
            {
                Vector3 pos = st.position;
                Quaternion rot = st.rotation;
                Vector3 scale = st.LossyScale;
                t.AttachRaw(parent);
                t.position = pos;
                t.rotation = rot;
                Vector3 ps = parent is null ? Vector3.one : parent.LossyScale;
                t.localScale = new Vector3(Divide(scale.x, ps.x), Divide(scale.y, ps.y), Divide(scale.z, ps.z));
            }
            else
            {
                t.AttachRaw(parent);
            }
            root.IsPrefab = false;
            CoreLoop.ActivateTree(root);
            return original is GameObject ? root : map[original];
        }

        private static float Divide(float a, float b) => b == 0f ? a : a / b;

        /// <summary>Creates the clone's objects and components (constructors only) with the local TRS, recording pairs.</summary>
        private static GameObject Shell(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { layer = src.layer, Tag = src.Tag };
            go.SetActiveRaw(src.activeSelf);
            go.transform.AttachRaw(parent);
            map[src] = go;
            foreach (Component c in src.Components)
            {
                if (c.IsDestroyed) continue;
                Component copy = go.AddComponentRaw(c.GetType());
                map[c] = copy;
                if (c is Transform st)
                {
                    var t = (Transform)copy;
                    t.localPosition = st.localPosition;
                    t.LocalRotation = st.LocalRotation;
                    t.localScale = st.localScale;
                }
                pairs.Add((c, copy));
            }
            foreach (Transform child in src.transform.Children)
                if (!child.GameObjectRaw.IsDestroyed) Shell(child.GameObjectRaw, go.transform, map, pairs);
            return go;
        }
    }
}
