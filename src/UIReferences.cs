/*
 * Gathers the prefab references that the HUD and VFX need, assigned in the inspector.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "UIRefrences", menuName = "BalancityData/UIReferences")]
    public class UIReferences : ScriptableObject
    {
        [Header("HUD / VFX Prefabs")]
        public GameObject m_alertNoPower;
        public GameObject m_alertNoWork;
        public GameObject m_alertNoElevator;
        public GameObject m_dooberCoin;
        public GameObject m_fireworksPrefab;
        public GameObject m_solarPlantHeatingFx;

        [Header("Pannels")]
        [SerializeField]
        private GameObject m_inGameImageMessagePanelPrefab;

        /// <summary>
        /// The panel prefab field is private but serialized, so it is set in the inspector, while
        /// this getter lets other code read it but not replace it.
        /// </summary>
        public GameObject InGameImageMessagePanelPrefab
        {
            get
            {
                return m_inGameImageMessagePanelPrefab;
            }
        }
    }
}
