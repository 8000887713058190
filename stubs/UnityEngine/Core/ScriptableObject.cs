// Stand-in for the engine's data asset base (UnityEngine.ScriptableObject); assets come from EngineDriver.CreateAsset.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject()
        {
        }
    }
}
