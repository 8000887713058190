/*
 * Station block that spawns a train running along the top of the platform beneath it. Start checks
 * that this platform can carry a train and destroys the station if it can't. It then registers a
 * randomly chosen train prefab with GroundTransportationManager, and OnDestroy unregisters and
 * destroys that train. Dummy instances do neither.
 */
using UnityEngine;

namespace Balancity
{
    public class TrainStation : BaseBlock
    {
        public GameObject[] m_trainPrefabs;
        public float m_trainSpeed = 4.0f;
        public float m_trainSizeX = 2.0f;
        private GameObject m_train;

        public override BlockType GetBlockType()
        {
            return BlockType.TrainStation;
        }

        protected void Start()
        {
            if (m_isDummy)
            {
                return;
            }

            base.Start();

            //create train
            Platform basePlatform = MonoSingleton<MainLoop>.Instance.GetPlatformUnderPos(transform.position);
            if (basePlatform == null || basePlatform.CanHaveTrain() == false)
            {
                Debug.LogError("Spawned over platform that can't have a train! (it is no flat!)");
                GameObject.Destroy(gameObject);
                return;
            }
            BoxCollider2D platformCollider = basePlatform.GetComponent<BoxCollider2D>();
            if (platformCollider == null)
            {
                Debug.LogError("No Box collider in platform!");
                return;
            }

            // Travel range for the train's centre along the top of the collider, in the collider's
            // local space: a width of 10 with a train 2 wide and offset 0 gives x from -4 to 4, so
            // the train stays fully on the platform.
            float halfWalkSize = (platformCollider.size.x - m_trainSizeX) * 0.5f;
            float halfHeight = platformCollider.size.y * 0.5f;
            Vector2[] maxExtents = new Vector2[2];
            maxExtents[0].Set(platformCollider.offset.x - halfWalkSize, platformCollider.offset.y + halfHeight);
            maxExtents[1].Set(platformCollider.offset.x + halfWalkSize, platformCollider.offset.y + halfHeight);

            // The integer Random.Range excludes its maximum, so every prefab index can be picked.
            GameObject trainPrefab = m_trainPrefabs[Random.Range(0, m_trainPrefabs.Length)];
            m_train = GameObject.Instantiate(trainPrefab, transform.position, Quaternion.identity);

            MonoSingleton<GroundTransportationManager>.Instance.RegisterVehicle(m_train, m_trainSpeed, maxExtents, basePlatform.transform, 0.5f, 45.0f);
        }

        protected void OnDestroy()
        {
            if (m_isDummy)
            {
                return;
            }

            // The train is unregistered and destroyed only while both the train and the manager
            // still exist.
            if (m_train && MonoSingleton<GroundTransportationManager>.Instance != null)
            {
                MonoSingleton<GroundTransportationManager>.Instance.UnregisterVehicle(m_train);
                GameObject.Destroy(m_train);
            }
            base.OnDestroy();
        }
    };
}
