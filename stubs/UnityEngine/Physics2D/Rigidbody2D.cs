// Stand-in for the engine's 2D rigid body (UnityEngine.Rigidbody2D): keeps every value code sets and
// simulates nothing; position and rotation read and write the transform.
namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2,
    }

    public enum RigidbodySleepMode2D
    {
        StartAwake = 1,
        StartAsleep = 2,
    }

    public enum ForceMode2D
    {
        Impulse = 1,
    }

    public sealed class Rigidbody2D : Component
    {
        private float m_inertia;
        private bool m_inertiaSet;

        [System.NonSerialized]
        private bool m_sleeping;

        public Vector2 velocity { get; set; }

        /// <summary>Degrees per second, as in the engine.</summary>
        public float angularVelocity { get; set; }

        public float mass { get; set; } = 1f;

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public RigidbodyType2D bodyType { get; set; }

        public bool isKinematic
        {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public Vector2 centerOfMass { get; set; }

        public bool freezeRotation { get; set; }

        public bool useAutoMass { get; set; }

        public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;

        /// <summary>
        /// The value set, or else the moment of inertia of the body's first collider with its mass
        /// (box: m(w²+h²)/12, circle: m·r²/2, from the world bounds; 0 without one).
        /// </summary>
        public float inertia
        {
            get { return m_inertiaSet ? m_inertia : DefaultInertia(); }
            set { m_inertia = value; m_inertiaSet = true; }
        }

        public Vector2 position
        {
            get { Vector3 p = transform.position; return new Vector2(p.x, p.y); }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>The transform's angle about z, in degrees.</summary>
        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set { Vector3 e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); }
        }

        public void Sleep()
        {
            m_sleeping = true;
        }

        public void WakeUp()
        {
            m_sleeping = false;
        }

        public bool IsSleeping()
        {
            return m_sleeping;
        }

        /// <summary>An angular impulse: angularVelocity grows by torque / inertia (radians, kept in degrees).</summary>
        public void AddTorque(float torque, ForceMode2D mode)
        {
            float i = inertia;
            if (i > 0f)
                angularVelocity += torque / i * (180f / System.MathF.PI);
            m_sleeping = false;
        }

        private float DefaultInertia()
        {
            Collider2D collider = GetComponent<Collider2D>();
            if (collider == null)
                return 0f;
            Vector3 size = collider.bounds.size;
            if (collider is CircleCollider2D)
                return mass * size.x * size.x / 8f;
            return mass * (size.x * size.x + size.y * size.y) / 12f;
        }
    }
}
