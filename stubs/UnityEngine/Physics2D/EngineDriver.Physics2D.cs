// Driver part for the stand-in 2D physics: the project's layer collision matrix, which the engine
// loads with the project settings and the host or a test sets here.
namespace UnityEngine
{
    public static partial class EngineDriver
    {
        /// <summary>The layers that objects on the given layer collide with, both ways as in the
        /// engine's symmetric matrix (all layers, by default and after Reset).</summary>
        public static void SetLayerCollisionMask(int layer, int layerMask)
        {
            for (int other = 0; other < 32; other++)
            {
                int mask = Physics2D.GetLayerCollisionMask(other);
                bool collides = (layerMask & (1 << other)) != 0;
                Physics2D.SetLayerCollisionMask(other, collides ? mask | (1 << layer) : mask & ~(1 << layer));
            }
            Physics2D.SetLayerCollisionMask(layer, layerMask);
        }
    }
}
