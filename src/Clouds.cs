/*
 * Spawns a fixed number of cloud objects under this transform on Awake and scrolls them leftward
 * every frame, each at its own random speed. When a cloud's local x drops below the left limit, it
 * is recycled at the right limit with a new random size, speed and height, so the cloud count
 * never changes after startup.
 */
using UnityEngine;

namespace Balancity
{
    public class Clouds : MonoBehaviour
    {

        // Cloud count
        public int                  m_count;

        // Max height at which clouds are spawned
        public float                m_maxHeight;
        /// <summary>
        /// x is the left edge where clouds are recycled and y is the right edge where they
        /// reappear, both in local space.
        /// </summary>
        public Vector2              m_leftRightLimits;
        /// <summary>
        /// Min and max of the random speed and uniform scale picked on each reset.
        /// </summary>
        public Vector2              m_speedRange;
        public Vector2              m_sizeRange;
        public GameObject           m_cloudPrefab;

        /* ------------------------------------------------------------------------------------------ */

        // One per cloud
        CloudInfo[]                 m_clouds;

        /* ------------------------------------------------------------------------------------------ */

        void Awake()
        {
            InitClouds();
        }

        void InitClouds()
        {
            m_clouds = new CloudInfo[m_count];

            for( int i = 0; i < m_count ; ++i )
            {
                GameObject go = GameObject.Instantiate( m_cloudPrefab );

                if( go == null )
                {
                    Debug.LogError( "Failed to spawn cloud!" );
                    return;
                }

                // Update transform references
                go.transform.parent = transform;

                CloudInfo cloudInfo = new CloudInfo();
                cloudInfo.m_cloud = go;
                cloudInfo.m_speed = 0;
                
                m_clouds[ i ] = cloudInfo;

                // The first placement uses half the left limit as its lower bound: with limits
                // (-20, 20), the start x falls in [-10, 20].
                float xpos = Random.Range( m_leftRightLimits.x / 2, m_leftRightLimits.y );
                
                ResetCloud( i, xpos );
            }
        }

        void Update()
        {
            MoveClouds();
        }

        void MoveClouds()
        {
            for( int i = 0; i < m_count ; ++i )
            {
                CloudInfo cloudInfo = m_clouds[ i ];
                Transform cloud = cloudInfo.m_cloud.transform;

                // Move cloud
                cloud.Translate( -cloudInfo.m_speed * Time.deltaTime, 0, 0 );

                // Check if past limit
                if( cloud.localPosition.x < m_leftRightLimits.x )
                {
                    ResetCloud( i, m_leftRightLimits.y );
                }
            }
        }

        void ResetCloud( int idx, float xpos )
        {
            float scale = Random.Range( m_sizeRange.x, m_sizeRange.y );
            float speed = Random.Range( m_speedRange.x, m_speedRange.y );
            // Each index gets its own height band: with m_maxHeight 20 and m_count 4, clouds sit
            // near 5, 10, 15 and 20, each shifted by up to one unit.
            float ypos = m_maxHeight * ( idx + 1 ) / m_count + Random.Range( -1.0f, 1.0f );

            CloudInfo cloudInfo = m_clouds[ idx ];
            Transform cloud = cloudInfo.m_cloud.transform;

            cloud.localPosition = new Vector3( xpos, ypos, 0 );
            cloud.localScale = new Vector3( scale, scale, scale );
            // CloudInfo is a class, so writing the speed here updates the entry stored in
            // m_clouds.
            cloudInfo.m_speed = speed;
        }

        private class CloudInfo
        {
            public GameObject m_cloud;
            public float m_speed;
        }
    }
}
