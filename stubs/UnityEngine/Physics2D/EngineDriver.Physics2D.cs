// Driver part for the stand-in engine's 2D physics (UnityEngine.EngineDriver): the project's layer
// collision matrix, which is project data the tests set.
namespace UnityEngine
{
    public static partial class EngineDriver
    {
        /// <summary>Sets the layers that layer collides with (a row of the matrix, mirrored in the other rows).</summary>
        public static void SetLayerCollisions(int layer, int layerMask)
        {
            for (int other = 0; other < 32; other++)
            {
                int mask = Physics2D.GetLayerCollisionMask(other);
                Physics2D.SetLayerCollisionMask(other, (layerMask & (1 << other)) != 0 ? mask | (1 << layer) : mask & ~(1 << layer));
            }
            Physics2D.SetLayerCollisionMask(layer, layerMask);
        }
    }
}
