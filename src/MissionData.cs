/*
 * Holds a mission's file path and the localization keys for its name and description, as an
 * editor-created asset.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Balancity
{
    [CreateAssetMenu(fileName = "MissionData", menuName = "BalancityData/MissionData")]
    public class MissionData : ScriptableObject
    {
        public string m_filePath;
        public string m_nameLocalizationKey;
        public string m_descriptionLocalizationKey;
    }
}
