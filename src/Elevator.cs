/*
 * Spawns an elevator box when the block starts and hands its movement to the ground transportation
 * manager, then removes it when the block is destroyed; dummy blocks skip both steps.
 */
using UnityEngine;

namespace Balancity
{
    public class Elevator : BaseBlock
    {
        [Header("Elevator")]
        public GameObject m_elevatorBoxPrefab;

        public float m_elevatorBoxSpeed = 1f;

        public Vector2[] m_movementWaypoints;

        private GameObject m_elevatorBox;

        public override BlockType GetBlockType()
        {
            return BlockType.Elevator;
        }

        protected void Start()
        {
            if (m_isDummy)
            {
                return;
            }
            base.Start();
            m_elevatorBox = Object.Instantiate(m_elevatorBoxPrefab, base.transform.position, base.transform.rotation);
            // The manager receives the speed, the waypoints and this block's transform along with
            // the box.
            MonoSingleton<GroundTransportationManager>.Instance.RegisterVehicle(m_elevatorBox, m_elevatorBoxSpeed, m_movementWaypoints, base.transform, 0f, 45f);
        }

        protected void OnDestroy()
        {
            if (m_isDummy)
            {
                return;
            }
            // The manager may already be gone during teardown, so the box is unregistered and
            // destroyed only while both still exist.
            if (m_elevatorBox != null && MonoSingleton<GroundTransportationManager>.Instance != null)
            {
                MonoSingleton<GroundTransportationManager>.Instance.UnregisterVehicle(m_elevatorBox);
                Object.Destroy(m_elevatorBox);
            }
            base.OnDestroy();
        }
    }
}
