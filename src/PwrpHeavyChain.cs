/*
 * Chain references that PwrpHeavy uses when removing a chain.
 */
using UnityEngine;
using Balancity;

namespace Balancity
{
	public class PwrpHeavyChain : MonoBehaviour
	{
		public GameObject m_vfxObject;
		public GameObject m_chainSprite;
	}
}
