/*
 * Keeps, for each target type, the choppers able to handle it, and sends one to a given target.
 * Choppers register in Start and unregister in OnDestroy, once per TargetTypeDef entry.
 * DispatchChopper prefers the nearest chopper that is not busy. Failing that, it queues the target
 * on the nearest busy one, replacing that chopper's earlier queued target.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Balancity
{
	public class ChopperManager : MonoSingleton<ChopperManager>
	{
		/// <summary>
		/// One list per target type, indexed by ChopperTarget.Type.
		/// </summary>
		List<Chopper>[]				m_chopperList = new List<Chopper> [(int)ChopperTarget.Type.Max];
		
		protected override void SingletonAwake()
		{
			// The array initializer only creates null slots, so each list is built here before any
			// chopper registers.
			for(int i = 0; i < (int)ChopperTarget.Type.Max; ++i)
			{
				m_chopperList[i] = new List<Chopper>();
			}
		}
		
		public void RegisterChopper(Chopper ch)
		{
			foreach(Chopper.TargetTypeDef ttd in ch.m_targetTypeDefs)
			{
				// A chopper listing the same type twice is added to that list twice.
				m_chopperList[(int)ttd.m_targetType].Add(ch);
			}
		}
		
		public void UnregisterChopper(Chopper ch)
		{
			foreach(Chopper.TargetTypeDef ttd in ch.m_targetTypeDefs)
			{
				m_chopperList[(int)ttd.m_targetType].Remove(ch);
			}
		}
		
		public bool DispatchChopper(ChopperTarget target)
		{
			ChopperTarget.Type type = target.GetTargetType();
			List<Chopper> list = m_chopperList[(int)type];
			// False tells the caller that no chopper can handle this type.
			if( list.Count == 0)
			{
				return false;
			}
			
			
			Chopper optimalChopper = null;
			float optimalDist = 100000000.0f;
			
			Chopper secondaryChopper = null; //The one busy with lowest passible distance to the target
			float secondaryDist = 100000000.0f;
			
			foreach(Chopper chopper in list)
			{
				// Squared distance is enough for picking the nearest and avoids a square root.
				float d = (chopper.transform.position - target.transform.position).sqrMagnitude;
				if(chopper.IsBusy())
				{
					if(d < secondaryDist)
					{
						secondaryDist = d;
						secondaryChopper = chopper;
					}
				}
				else
				{
					if(d < optimalDist)
					{
						optimalDist = d;
						optimalChopper = chopper;
					}
				}
			}
			
			
			if(optimalChopper != null)
			{
				// SetNextTarget on an idle or wandering chopper sends it immediately.
				optimalChopper.SetNextTarget(target);
			}
			else
			{
				secondaryChopper.SetNextTarget(target);
			}
			return true;
		}
	}
}
