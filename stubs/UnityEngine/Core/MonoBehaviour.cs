// Stand-in for the engine's script base (UnityEngine.MonoBehaviour): coroutines.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour()
        {
        }

        /// <summary>Runs the routine at once up to its first yield, then each frame as its yields allow.
        /// On an inactive object it logs an error and returns null, like the engine.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (GameObjectRaw is null || !GameObjectRaw.IsLive || !GameObjectRaw.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return CoreLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine is not null && routine.Owner == this) routine.Done = true;
        }

        public void StopAllCoroutines() => CoreLoop.StopCoroutines(this);
    }
}
