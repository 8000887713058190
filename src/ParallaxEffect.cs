/*
 * Moves an object by a fraction of the camera's movement. Start stores the object's position as
 * its pivot and registers it with CameraController, which calls UpdateParallax with the camera's
 * offset from its parallax pivot. With factor 0.5 and an offset of 4, the object sits 2 units from
 * its pivot, always at z 0.
 */
using UnityEngine;
using System;

namespace Balancity
{
    public class ParallaxEffect : MonoBehaviour
    {
        [Range(-1.0f, 1.0f)]
        public float m_parallaxFactorX;
        [Range(-1.0f, 1.0f)]
        public float m_parallaxFactorY;

        private Vector3 myPivot;

        void Start()
        {
            myPivot = transform.position;
            MonoSingleton<CameraController>.Instance.RegisterParallaxObject(this);
        }

        void OnDestroy()
        {
            if(MonoSingleton<CameraController>.Instance != null)
            {
                MonoSingleton<CameraController>.Instance.UnregisterParallaxObject(this);
            }
        }

        public void UpdateParallax(float camDeltaX, float camDeltaY)
        {
            float x = myPivot.x + camDeltaX * m_parallaxFactorX;
            float y = myPivot.y + camDeltaY * m_parallaxFactorY;
            transform.position = new Vector3(x, y, 0);
        }
    };
}
