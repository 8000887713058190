using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace Balancity
{
    [ExecuteInEditMode]
    public class GameOverGrayscale : ImageEffectBase
    {
        // Called by camera to apply image effect
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // Set property in the shader
            material.SetFloat("_Magnitude", m_magnitude);

            // Apply the first shader pass and output to destination
            Graphics.Blit(source, destination, material);
        }

        /// <summary>
        /// Pushed to the shader's _Magnitude on every rendered frame, so changes apply immediately.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float m_magnitude;
    }
}
