/*
 * Acts as a trigger volume: a collider tagged "Platform" that enters it makes the camera zoom onto
 * that platform and instantiates the game-over sequence prefab, while any other entering object is
 * destroyed.
 */
using UnityEngine;
using UnityEngine.UI; 

namespace Balancity
{
    public class GameOverTrigger : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_gameOverSequencePrefab;

        [SerializeField]
        private float m_gameOverCameraZoom = 15f;

        [SerializeField]
        private float m_gameOverCameraZoomSpeed = 3f;

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Every platform entry instantiates another sequence.
            if (other.tag == "Platform")
            {
                MonoSingleton<CameraController>.Instance.LookAt(other.transform.position, m_gameOverCameraZoom, m_gameOverCameraZoomSpeed);
                Instantiate(m_gameOverSequencePrefab);
            }
            else
            {
                GameObject.Destroy(other.gameObject);                
            }
        }
    }
}
