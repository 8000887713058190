/*
 * Plays a fireworks sound once, then spawns m_fireworksCount random firework prefabs at a fixed
 * interval, at random points in a rectangle centered on this object, and parents each one to it.
 * After the last spawn it waits m_fireworksWaitTime and destroys its own game object, which also
 * removes the spawned children.
 */
using UnityEngine;
using System.Collections;

namespace Balancity
{

    public class Fireworks : MonoBehaviour
    {
        public GameObject[] m_fireworkPrefabs;
        
        public AudioClip m_fireworksAudio;
        public int m_fireworksCount;
        public float m_fireworksSpeed;
        public Vector2 m_fireworksArea;
        public float m_fireworksWaitTime;

        // Use this for initialization
        void Start()
        {
            MonoSingleton<AudioManager>.Instance.PlayClip2d(m_fireworksAudio, false);
            StartCoroutine(SpawnFireworks());
        }

        IEnumerator SpawnFireworks()
        {
            // Interval between spawns: a speed of 4 gives 0.25 seconds. The first firework appears
            // at once because nextFireworksTime starts at 0.
            float speedDelta = 1.0f / m_fireworksSpeed;
            float nextFireworksTime = 0.0f;
            Vector3 pos = new Vector3();
            float pivotX = transform.position.x;
            float pivotY = transform.position.y;
            int prefabsCount = m_fireworkPrefabs.Length;

            for (int i = 0; i < m_fireworksCount; i++)
            {
                while (Time.time < nextFireworksTime)
                {
                    yield return null;
                }

                nextFireworksTime = Time.time + speedDelta;

                // Area (4, 2) gives x within pivot ±2 and y within pivot ±1.
                pos.Set(pivotX + m_fireworksArea.x * Random.Range(-0.5f, 0.5f)
                , pivotY + m_fireworksArea.y * Random.Range(-0.5f, 0.5f)
                , 0);

                // The int overload of Random.Range excludes its upper bound, so the index is
                // always inside the array.
                int prefabIdx = Random.Range(0, prefabsCount);
                GameObject go = Instantiate(m_fireworkPrefabs[prefabIdx], pos, Quaternion.identity);
                go.transform.parent = this.transform;
            }

            // Self destroy
            yield return new WaitForSeconds(m_fireworksWaitTime);
            Destroy(this.gameObject);
        }
    }

}
