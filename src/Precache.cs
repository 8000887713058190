/*
 * Detaches its object to the scene root and keeps it, with its prefab references, across scene
 * loads.
 */
using UnityEngine;
    
namespace Balancity
{
    public class Precache : MonoBehaviour
    {
        public GameObject[] m_precachePrefabs;                

        void Awake()
        {
            transform.parent = null;
            DontDestroyOnLoad(gameObject);
        }

    };
} // namespace Balancity
