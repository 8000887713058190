// Stand-in for the Standard Assets image effect base (UnityStandardAssets.ImageEffects.ImageEffectBase):
// a component with a material for its effect; nothing is drawn here.
using System;
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ImageEffectBase : MonoBehaviour
    {
        [NonSerialized]
        private Material m_material;

        /// <summary>The effect's material, made on first use.</summary>
        protected Material material
        {
            get
            {
                if (m_material == null)
                {
                    m_material = new Material();
                }
                return m_material;
            }
        }
    }
}
