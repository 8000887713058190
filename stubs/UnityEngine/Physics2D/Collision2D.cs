// Stand-in for the engine's 2D contact report (UnityEngine.Collision2D); never produced, since
// nothing here simulates contacts.
namespace UnityEngine
{
    public class Collision2D
    {
        internal Collision2D()
        {
        }

        public Rigidbody2D rigidbody { get; }

        public Vector2 relativeVelocity { get; }
    }
}
