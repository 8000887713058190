/*
 * CheatsManager removes its own GameObject in Start, so its fields matter only until then;
 * DebugInfo lets a debug object destroy itself on request.
 */
using UnityEngine;

namespace Balancity
{
    public class CheatsManager : MonoSingleton<CheatsManager> 
    {
        public bool DebugInfoEnabled = false;
        public GameObject m_debugTextPrefab;
        public GameObject m_debugLinePrefab;

        public GameObject m_godModeBucket;

        void Start() 
        {
            Destroy(gameObject);
        }
    };

    public class DebugInfo : MonoBehaviour
    {
        public void DestroyInfo()
        {
            if(gameObject != null)
            {
                Destroy(gameObject);
            }
        }
    };
}
