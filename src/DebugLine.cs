/*
 * Debug marker spawned from the CheatsManager prefab at a block's world pivot and parented under
 * CheatsManager; each UpdateInfo call snaps it back onto the block's current pivot, so it follows
 * the block.
 */
using UnityEngine;

namespace Balancity
{
	public class DebugLine : DebugInfo
	{
		BaseBlock m_parent;

		public DebugLine()
		{

		}

		public static DebugLine CreateInfo(BaseBlock parent, Color color)
		{
			GameObject go = GameObject.Instantiate(MonoSingleton<CheatsManager>.Instance.m_debugLinePrefab, parent.GetWorldPivot(), Quaternion.identity);
			go.transform.SetParent(MonoSingleton<CheatsManager>.Instance.transform);
			DebugLine debugLine = go.GetComponent<DebugLine>();

			debugLine.m_parent = parent;
			return debugLine;
		}

		public void UpdateInfo(Vector3 targetPos)
		{
			transform.position = m_parent.GetWorldPivot();
		}
	}
}
