/*
 * Refreshes each block in the given list either for merge eligibility or for visuals; every entry
 * must be an Office, because the cast throws for any other block.
 */
using System.Collections.Generic;

namespace Balancity
{
	public class OfficeManager : MonoSingleton<OfficeManager>
	{
		public void UpdateOfficeState(LinkedList<BaseBlock> blockList)
		{
			foreach (BaseBlock block in blockList)
			{
				Office office = (Office)block;
				office.UpdateCanMerge();
			}
		}
		public void UpdateVisualState(LinkedList<BaseBlock> blockList)
		{
			foreach (BaseBlock block in blockList)
			{
				Office office = (Office)block;
				office.UpdateVisualState();
			}
		}
	}
}
