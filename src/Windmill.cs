/*
 * Windmill energy block whose wheel turns and can break off. UpdateWindmillState is called from
 * outside each frame and runs a state machine. Idle lasts until the block's x scale reaches 1. In
 * Started the wheel spins, and a tilt beyond m_breakAngle breaks it. Broken detaches the wheel,
 * which keeps spinning while it falls. Vanished does nothing once the wheel is destroyed.
 */
using UnityEngine;

namespace Balancity
{
    public class Windmill : EnergyBlock
    {
        [Header("Windmill")]
        public float m_wheelRotationSpeed;
        public Transform m_wheelTransform;

        private enum State
        {
            Idle,
            Started,
            Broken,
            Vanished
        }
        private State m_state;
        private float m_currentWheelAngle;
        private Vector3 m_fallingVelocity;
        private Vector3 m_lastWheelPos;
        private float m_breakAngle = 30.0f;

        public override BlockType GetBlockType()
        {
            return BlockType.Windmill;
        }

        public void UpdateWindmillState()
        {
            switch (m_state)
            {
                case State.Idle:
                    {
                        CheckStartMotor();
                    }
                    break;
                case State.Started:
                    {
                        // The break check runs before the rotation, so m_lastWheelPos still holds
                        // last frame's wheel position when the break velocity is worked out.
                        CheckBroken();
                        UpdateRotation();
                    }
                    break;
                case State.Broken:
                    {
                        UpdateRotation();
                        UpdateFalling();
                    }
                    break;
            }
        }

        private void UpdateRotation()
        {
            m_currentWheelAngle += m_wheelRotationSpeed * Time.deltaTime;
            // Keeps the angle within -180 to 180: 170 plus a 20-degree step gives 190, stored as
            // -170.
            if (m_currentWheelAngle > 180.0f)
            {
                m_currentWheelAngle -= 360.0f;
            }
            m_wheelTransform.rotation = Quaternion.AngleAxis(m_currentWheelAngle, Vector3.back);

            m_lastWheelPos = m_wheelTransform.position;
        }

        private void UpdateFalling()
        {
            Vector2 gravity = (Physics2D.gravity * Time.deltaTime);
            // Gravity is added to the velocity each frame and the velocity to the position, so
            // with gravity -9.81 and a 0.02 s frame the wheel gains about 0.2 units/s downward per
            // frame.
            m_fallingVelocity += new Vector3(gravity.x, gravity.y, 0);
            m_wheelTransform.position += m_fallingVelocity * Time.deltaTime;

            // Below y = -100 the wheel is destroyed and further updates stop.
            if (m_wheelTransform.position.y < -100)
            {
                GameObject.Destroy(m_wheelTransform.gameObject);
                m_state = State.Vanished;
            }
        }

        private void CheckStartMotor()
        {
            if (transform.localScale.x >= 1.0f)
            {
                m_state = State.Started;
            }
        }

        private void CheckBroken()
        {
            if (IsMoreRotatedThan(m_breakAngle))
            {
                BreakWindmill();
            }
        }

        private void BreakWindmill()
        {
            m_state = State.Broken;

            //Setup wheel velocity
            m_fallingVelocity = (m_wheelTransform.position - m_lastWheelPos) / Time.deltaTime;
            if (m_fallingVelocity.magnitude > 6)
            {
                m_fallingVelocity = m_fallingVelocity.normalized * 6;
            }

            // Detached so the wheel moves on its own instead of with the block.
            m_wheelTransform.parent = null;

            DestroyPowerOutput();
        }
    };
}
