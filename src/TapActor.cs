/*
 * Keeps a static registry of tappable actors. Given a world-space tap point, it finds the 2D
 * colliders under that point on the configured layer mask and calls OnTap on the TapActor
 * component of each one. Subclasses implement OnTap. Actors register in Start and unregister in
 * OnDestroy, and CheckTap uses the registry only to exit early when it is empty. Every frame, each
 * actor is also clamped into the central part of the main camera's viewport.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Balancity
{
    public abstract class TapActor : MonoBehaviour
    {
        private static LinkedList<TapActor> s_tapActorList = new LinkedList<TapActor>();

        private bool registered = false;

        /// <summary>
        /// Shared buffer for OverlapPointNonAlloc, so at most five colliders are reported per tap
        /// and any others are ignored.
        /// </summary>
        private static Collider2D[] results = new Collider2D[5];

        public abstract void OnTap();

        public static void RegisterTapActor(TapActor cbc)
        {
            s_tapActorList.AddLast(cbc);
        }

        public static void UnregisterTapActor(TapActor cbc)
        {
            s_tapActorList.Remove(cbc);
        }

        public static bool CheckTap(float worldPosX, float worldPosY)
        {
            if (s_tapActorList.Count < 1)
            {
                return false;
            }

            int tNumCollisions = Physics2D.OverlapPointNonAlloc(new Vector2(worldPosX, worldPosY), results, MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().m_tapActorsMask);

            if (tNumCollisions == 0)
            {
                return false;
            }

            Debug.Log("Founded Tap!");

            //Percorremos os objetos que acharam uma colisão com o nosso ponto.
            for (int i = 0; i < tNumCollisions; i++)
            {
                Collider2D collider = results[i];
                if (collider == null)
                    continue;

                GameObject gameObject = collider.gameObject;

                TapActor tapActor = gameObject.GetComponent<TapActor>();
                if (tapActor != null)
                {
                    tapActor.OnTap();
                }
            }

            // True means some collider was hit, even if none of them carried a TapActor.
            return true;
        }

        private void Start()
        {
            // The flag prevents a duplicate entry in the registry.
            if (!this.registered)
            {
                RegisterTapActor(this);
                this.registered = true;
            }
        }

        private void OnDestroy()
        {
            UnregisterTapActor(this);
            this.registered = false;
        }

        private void Update()
        {
            Camera cam = Camera.main;
            Vector3 pos = this.transform.position;
            // position in [0, 1]
            Vector3 screenPoint = cam.WorldToViewportPoint(pos);

            // Se o balão estiver próximo de sair da area visivel ele é puxado pra dentro
            if (screenPoint.x < 0.1 || screenPoint.x > 0.9 || screenPoint.y < 0.1 || screenPoint.y > 0.9)
            {
                // Clamps to a 0.1 to 0.9 margin: a point at viewport x 1.2 moves to 0.9, and depth
                // z stays unchanged.
                screenPoint.x = System.Math.Min(0.9f, screenPoint.x);
                screenPoint.x = System.Math.Max(0.1f, screenPoint.x);
                screenPoint.y = System.Math.Min(0.9f, screenPoint.y);
                screenPoint.y = System.Math.Max(0.1f, screenPoint.y);

                pos = cam.ViewportToWorldPoint(screenPoint);
                this.transform.position = pos;
            }
        }
    }

}
