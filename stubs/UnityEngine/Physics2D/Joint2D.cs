// Stand-ins for the engine's 2D joint and point effector behaviours (UnityEngine.Joint2D,
// UnityEngine.PointEffector2D); they hold their settings and act on nothing.
namespace UnityEngine
{
    public class Joint2D : Behaviour
    {
    }

    public class PointEffector2D : Behaviour
    {
        public float forceMagnitude { get; set; }
    }
}
