/*
 * Base for anything a chopper can attack. Each OnTriggerStay2D contact from a ChopperAttack of the
 * same type drains m_hitTime by one physics step. When that reaches zero, the target runs its
 * OnTargetDestroyed hook, destroys its GameObject and calls every registered static callback of
 * the same type. Subclasses set m_type in Start; before that it is Max. The callback list is
 * static, shared by all targets, so owners must unregister their callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Balancity
{
	public class ChopperTarget : MonoBehaviour
	{
		public enum Type{
							Robbery,
							Fire,
							Riot,
							FallenCitizen,
							Max
						}
		
		public interface IChopperTargetDestroyedCallBack
		{
			void OnTargetDestroyed();
			Type GetType();
		}
		
		/// <summary>
		/// Shared across every target; callbacks stay until UnregisterTargetDestroyedCallBack
		/// removes them.
		/// </summary>
		static private LinkedList<IChopperTargetDestroyedCallBack> s_targetDestroyCallbackLists = new LinkedList<IChopperTargetDestroyedCallBack>();
		
		[Tooltip("Amount of time that the target needs to be hit in order to be stopped")]
		public float m_hitTime;
		protected Type m_type = Type.Max;
		/// <summary>
		/// Set when the hit time runs out, so hits before the deferred destroy do not count again.
		/// </summary>
		private bool m_destroyed;
		
		/////////////////////////////////////////////////////////////////////////////////////////
		public Type GetTargetType()
		{
			return m_type;
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		void OnTriggerStay2D(Collider2D other)
		{
			// Any collider without ChopperAttack that stays in this trigger logs an error each
			// physics step.
			ChopperAttack ca = other.GetComponent<ChopperAttack>();
			if(ca == null)
			{
				Debug.LogError("No ChopperAttack script in collider triggering a chopper target: " + gameObject.name);
				return;
			}
			
			// Attacks of another type pass through without effect.
			if(ca.m_type != m_type)
			{
				return;
			}
			
			Hit();
		}

		/////////////////////////////////////////////////////////////////////////////////////////
		virtual protected void OnTargetDestroyed()
		{
		}
		/////////////////////////////////////////////////////////////////////////////////////////
		private void Hit()
		{
			// Each contact step subtracts one fixed step. For example, m_hitTime 2 at 0.02 steps
			// needs 100 steps, and two overlapping matching attacks drain it twice as fast.
			m_hitTime -= Time.fixedDeltaTime;
			if(m_hitTime <= 0 && !m_destroyed)
			{
				m_destroyed = true;
				OnTargetDestroyed();
				Destroy(gameObject);
				Debug.Log("Destroyed chopper target " + m_type);
				foreach(IChopperTargetDestroyedCallBack cbc in s_targetDestroyCallbackLists)
				{
					Debug.Log("+test callback " + cbc.GetType());
					// Matching is by type only, so every callback of this type fires for any
					// destroyed target of that type.
					if(cbc.GetType() == m_type)
					{
						cbc.OnTargetDestroyed();
					}
				}
				Debug.Log("+Done");
			}
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		static public void RegisterTargetDestroyedCallBack(IChopperTargetDestroyedCallBack cbc)
		{
			s_targetDestroyCallbackLists.AddLast(cbc);
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		static public void UnregisterTargetDestroyedCallBack(IChopperTargetDestroyedCallBack cbc)
		{
			s_targetDestroyCallbackLists.Remove(cbc);
		}
	
	}
}
