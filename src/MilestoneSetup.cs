/*
 * Scene component holding serialized milestone entries, each pairing height and population values
 * with an achievement and locked and unlocked icons.
 */
using UnityEngine;

namespace Balancity
{
	public class MilestoneSetup : MonoBehaviour
	{
		[System.Serializable]
		public class MilestoneConfig
		{
			public int m_maxHeight;

			public int m_maxPopulation;

			public Achievement m_achievement;

			public Sprite m_lockedMilestoneIcon;

			public Sprite m_unlockedMilestoneIcon;
		}

		public MilestoneConfig[] m_milestones;
	}
}
