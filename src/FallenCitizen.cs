/*
 * A citizen target the chopper rescues, living under a parent object that holds its Rigidbody2D. A
 * rescue counts toward the savior achievement. Removal for any reason unregisters the citizen from
 * FallenCitizenManager and destroys the parent, so the whole object goes. Save records position,
 * rotation and the parent's velocity so the manager can respawn it.
 */
using UnityEngine;

namespace Balancity
{
	public class FallenCitizen : ChopperTarget
	{
	
		/////////////////////////////////////////////////////////////////////////////////////////
		[System.Serializable]
		public class SavingData
		{
			public float m_posX;
			public float m_posY;
			public float m_rotZ;
			public float m_velX;
			public float m_velY;
		}
	
		/////////////////////////////////////////////////////////////////////////////////////////
		protected void Start()
		{
			// Sets the type the base class matches against ChopperAttack and callbacks.
			m_type = Type.FallenCitizen;
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		override protected void OnTargetDestroyed()
		{
			base.OnTargetDestroyed();
			// Only a completed rescue reaches here, so each saved citizen adds one to the
			// achievement.
			MonoSingleton<ProgressionManager>.Instance.IncreaseAchievement(MonoSingleton<FallenCitizenManager>.Instance.m_citizenSaviorAchievement, 1);
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		protected void OnDestroy()
		{
			if(MonoSingleton<FallenCitizenManager>.Instance != null)
			{
				MonoSingleton<FallenCitizenManager>.Instance.UnregisterFallenCitizen(this);
			}

			// The citizen sits under its physics parent, which would otherwise remain in the
			// scene.
			if(transform.parent)
			{
				Destroy(transform.parent.gameObject);
			}
		}

		/////////////////////////////////////////////////////////////////////////////////////////
		public void Save(SavingData fallenCitizenData)
		{
			Vector3 pos = transform.position;
			Quaternion rot = transform.rotation;
			// Velocity is read from the parent's Rigidbody2D, matching how SpawnCitizen sets it.
			Vector2 vel = transform.parent.GetComponent<Rigidbody2D>().velocity;
        
			fallenCitizenData.m_posX = pos.x;
			fallenCitizenData.m_posY = pos.y;
			fallenCitizenData.m_rotZ = rot.eulerAngles.z;
			fallenCitizenData.m_velX = vel.x;
			fallenCitizenData.m_velY = vel.y;
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////
		public void Load(SavingData fallenCitizenData)
		{
		
		}
	}
}
