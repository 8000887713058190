/*
 * Tags an attack prefab with the target type it affects and the seconds the chopper keeps it
 * active.
 */
using UnityEngine;

namespace Balancity
{
	public class ChopperAttack : MonoBehaviour 
	{
		public ChopperTarget.Type				m_type;
		public float							m_attackDuration;
	}
}
