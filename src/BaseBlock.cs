/*
 * Defines the shared behaviour of every placed city block: physics and pivot queries, links to the
 * energy and office blocks that supply its power and work, fire and elevator coverage, spawn
 * scale-up animation, alert icons and destruction effects. Blocks are built either through
 * CreateBlock, which initialises and registers them with MainLoop straight away, or placed
 * directly, in which case Start assigns an ID and registers them. Start then links providers
 * through UpdateDependencies, and OnDestroy releases the consumption, smooth-update registrations
 * and MainLoop entries. Creation callbacks live in a static list shared by all blocks.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Balancity
{
	public class BaseBlock : MonoBehaviour
	{
		public Vector3 DesiredScale => m_desiredScale;
		public Vector3 ScaleGrowSpeed => m_scaleGrowSpeed;
		/// <summary>
		/// Shared by all blocks and kept across scenes; CreateBlock notifies each entry in
		/// insertion order, and a callback added twice is notified twice.
		/// </summary>
		private static LinkedList<ICreateBlockCallBack> s_createBlockCallback = new LinkedList<ICreateBlockCallBack>();

		public GameObject m_prefabReference;
		public AudioClip m_spawnAudioClip;
		public AudioClip m_destroyAudioClip;

		[Header("Requirements")]
		public int m_powerConsumption;

		public int m_workConsumption;

		public float m_ghostBlockAreaSize;

		public GameObject m_customExplodeVFX;
		/// <summary>
		/// Starting scale for the spawn growth; with the default grow speed of 4 per second it
		/// reaches a desired scale of 1 in about 0.25 s.
		/// </summary>
		public Vector3 m_spawnScale = new Vector3(0.01f, 0.01f, 0.01f);
		[HideInInspector]
		public Vector3 m_desiredScale = Vector3.one;
		private Vector3 m_scaleGrowSpeed = Vector3.one * 4;

		[HideInInspector]
		public Transform m_transform;

		/// <summary>
		/// Zero or negative means no elevator is needed, so UpdateDependencies keeps m_gotElevator
		/// true.
		/// </summary>
		public float m_needsElevatorDistance = -1;

		private bool m_gotElevator = true;

		[SerializeField]
		protected int m_blockLevel = 0;

		private int m_blockID;

		protected bool m_canMerge;

		private GameObject m_blockPrefab;

		private Collider2D m_collider;

		private Rigidbody2D m_rigidBody;

		private Vector3 m_localPivot;

		private bool m_localPivotDone;

		public float m_health = 1;

		[Header("Fire and Death")]
		public bool m_canCatchFire = true;

		public float m_fireBurnTime = 60;
		/// <summary>
		/// Stays true until UpdateDependencies finds a fire station within the safe radius.
		/// </summary>
		private bool m_fireHazard = true;
		public float m_objectRadius = 0.5f;
		public bool m_isErasable = true;

		private Sprite m_lastSprite;

		public SpriteRenderer m_spriteRenderer;

		protected EnergyBlock m_energyBlock;

		protected Office m_officeBlock;

		private Fire m_fire;

		/// <summary>
		/// Node handed in by MainLoop when the block is registered; cleared in OnDestroy after
		/// MainLoop removes the block.
		/// </summary>
		private LinkedListNode<BaseBlock> m_registerNode;

		private LinkedListNode<BaseBlock> m_blockTypeListNode;

		private AlertType m_alertType = AlertType.None;
		private GameObject m_alertObject;

		private bool m_spawnSmoothlyGrowing = true;

		protected enum AlertType
		{
			None,
			Energy,
			Work,
			Elevator
		}

		public bool m_isDummy;
		/// <summary>
		/// Reference count of smooth-update requests; MainLoop is only told on the 0 to 1 and 1 to
		/// 0 transitions.
		/// </summary>
		private int m_registerSmoothUpdate = 0;

		public interface ICreateBlockCallBack
		{
			void OnBlockCreated (BlockType type, int blockLevel,BaseBlock blockCreated);	
		}
		public int BlockLevel
		{
			get { return this.m_blockLevel; }
		}

		public int BlockID
		{
			get { return this.m_blockID; }
		}

		public bool CanMerge ()
		{
			return this.m_canMerge;
		}

		public GameObject BlockPrefab
		{
			get { return m_blockPrefab; }
		}

		public Collider2D GetCollider ()
		{
			if (!m_collider) {
				m_collider = GetComponent<Collider2D> ();
				if (!m_collider) {
					Debug.LogError ("Block is missing a collider!");
				}
			}

			return m_collider;
		}

		public Rigidbody2D GetRigidBody ()
		{
			if (!m_rigidBody) {
				m_rigidBody = GetComponent<Rigidbody2D> ();

				if (!m_rigidBody) {
					Debug.LogError ("Block is missing a rigid Body!");
				}
			}

			return m_rigidBody;
		}

		public bool IsMoving ()
		{
			// Squared speed threshold, so a block counts as moving above about 0.32 units per
			// second.
			return GetVelocity ().sqrMagnitude > 0.1f;
		}

		public Vector3 GetVelocity ()
		{
			return GetRigidBody ().velocity;
		}

		public float GetSpeed ()
		{
			return GetVelocity ().magnitude;
		}

		/// <summary>
		/// Unity reports z rotation in 0 to 360, so it is mapped to a signed angle first; 350
		/// becomes -10, which is not beyond a threshold of 15.
		/// </summary>
		public bool IsMoreRotatedThan (float thresholdAngle)
		{
			float currentAngle = m_transform.rotation.eulerAngles.z;

			if (currentAngle > 180f) {
				currentAngle -= 360f;
			} else if (currentAngle < -180f) {
				currentAngle += 360f;
			}

			if (currentAngle < -thresholdAngle || currentAngle > thresholdAngle) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Computed once on first call and cached in local space, so the world pivot follows the
		/// block as it moves and rotates; later collider changes are not picked up.
		/// </summary>
		public Vector3 GetLocalPivot ()
		{
			if (!m_localPivotDone) {
				m_localPivotDone = true;
				m_localPivot = m_transform.InverseTransformPoint (GetCollider ().bounds.center);
			}
			return m_localPivot;
		}

		public Vector3 GetWorldPivot ()
		{
			return m_transform.TransformPoint (GetLocalPivot ());
		}

		public float GetAngle ()
		{
			return m_transform.eulerAngles.z;
		}

		public Bounds GetBounds ()
		{
			return GetCollider ().bounds;
		}

		public void Init (int blockID, GameObject prefab, int blockLevel)
		{
			m_blockID = blockID;
			m_blockPrefab = prefab;
			m_blockLevel = blockLevel;
		}

		public bool IsInFireHazard ()
		{
			// A block is at risk only if it can burn, no fire station covers it and it is not
			// already burning.
			return m_canCatchFire && m_fireHazard && !IsInFire ();
		}

		public void SetInFire (Fire fire)
		{
			m_fire = fire;
		}

		public bool IsInFire ()
		{
			return m_fire != null;
		}

		protected void Awake ()
		{
			this.m_transform = transform;
			m_spriteRenderer = GetComponent<SpriteRenderer> ();
		}

		protected void Start ()
		{
			if (m_isDummy)
				return;
			// Growth is driven by MainLoop calling SmoothUpdate each frame until
			// UpdateGrowingScale reaches the desired scale and unregisters.
			if (m_spawnSmoothlyGrowing) {
				RegisterSmoothUpdate();
				m_transform.localScale = m_spawnScale;
			}
			MonoSingleton<AudioManager>.Instance.PlayClip2d (this.m_spawnAudioClip, false);
			// block was not created by the level loader
			if (BlockPrefab == null) {
				Init (MonoSingleton<MainLoop>.Instance.GetNewBlockID (), this.m_prefabReference, m_blockLevel);
				MonoSingleton<MainLoop>.Instance.RegisterBlock (this);
			}

			MonoSingleton<HudBuildButtons>.Instance.CheckButtonsToEnable ();
			UpdateDependencies ();
		}

		public int GetEnergyBlockID ()
		{
			return (m_energyBlock == null) ? -1 : m_energyBlock.BlockID;
		}

		public int GetOfficeBlockID ()
		{
			return (m_officeBlock == null) ? -1 : m_officeBlock.BlockID;
		}

		/// <summary>
		/// Moves this block's consumption from the old provider to the new one; assigning null just
		/// releases it.
		/// </summary>
		public EnergyBlock EnergyBlock
		{
			get { return m_energyBlock; }
			set
			{
				if (m_energyBlock != null)
					m_energyBlock.UnRegisterBlock (m_powerConsumption);
				m_energyBlock = value;
				if (m_energyBlock != null)
					m_energyBlock.RegisterBlock (m_powerConsumption);
			}
		}

		public Office OfficeBlock
		{
			get { return m_officeBlock; }
			set
			{
				if (m_officeBlock != null)
					m_officeBlock.UnRegisterBlock (m_workConsumption);
				m_officeBlock = value;
				if (m_officeBlock != null)
					m_officeBlock.RegisterBlock (m_workConsumption);
			}
		}

		public bool GotElevator
		{
			get { return m_gotElevator; }
		}

		protected void OnDestroy ()
		{
			// Dummy blocks never registered anything in Start, so there is nothing to release.
			if (m_isDummy)
				return;
			if (m_energyBlock) {
				m_energyBlock.UnRegisterBlock (m_powerConsumption);
				m_energyBlock = null;
			}
			if (m_officeBlock) {
				m_officeBlock.UnRegisterBlock (m_workConsumption);
				m_officeBlock = null;
			}
			if (m_fire != null) {
				Object.Destroy (m_fire);
				m_fire = null;
			}
			if (MonoSingleton<MainLoop>.Instance != null) {
				// Clears every outstanding smooth-update request so MainLoop stops calling
				// SmoothUpdate on a destroyed block.
				while (m_registerSmoothUpdate > 0) {
					UnregisterSmoothUpdate ();
				}
				MonoSingleton<MainLoop>.Instance.UnRegisterBlock (this);
				m_registerNode = null;
				m_blockTypeListNode = null;
			}

			if (MonoSingleton<HudBuildButtons>.Instance && MonoSingleton<MainLoop>.Instance)
				MonoSingleton<HudBuildButtons>.Instance.CheckButtonsToEnable ();
		}

		public void SetBasicBlockListNode (LinkedListNode<BaseBlock> node)
		{
			m_registerNode = node;
		}

		public void SetBlockTypeListNode (LinkedListNode<BaseBlock> node)
		{
			m_blockTypeListNode = node;
		}

		public LinkedListNode<BaseBlock> GetBasicBlockListNode ()
		{
			return m_registerNode;
		}

		public LinkedListNode<BaseBlock> GetBlockTypeListNode ()
		{
			return m_blockTypeListNode;
		}

		public virtual BlockType GetBlockType ()
		{
			return BlockType.Basic;
		}

		/// <summary>
		/// Drops providers that no longer reach the block's current position, releasing the
		/// consumption held on them; energy is only checked for blocks that consume power.
		/// </summary>
		public void ValidateDependencies ()
		{
			if (m_powerConsumption > 0) {
				if (m_energyBlock != null) {
					var position = m_transform.position;

					if (!m_energyBlock.CanApplyEnergyTo (position.x, position.y, m_objectRadius)) {
						m_energyBlock.UnRegisterBlock (m_powerConsumption);

						m_energyBlock = null;
					}
				}
			}

			if (m_officeBlock != null) {
				var position = m_transform.position;

				if (!m_officeBlock.CanApplyWorkTo (position.x, position.y, m_objectRadius)) {
					m_officeBlock.UnRegisterBlock (m_workConsumption);

					m_officeBlock = null;
				}
			}
		}

		/// <summary>
		/// Only looks up providers that are missing, so existing links are kept; fire and elevator
		/// coverage are recomputed on every call.
		/// </summary>
		public void UpdateDependencies ()
		{
			var position = m_transform.position;

			if (m_powerConsumption > 0) {
				if (m_energyBlock == null) {
					m_energyBlock = MonoSingleton<MainLoop>.Instance.FindAEnergyBlock (position.x,
						position.y, m_objectRadius, m_powerConsumption);
				}
			}

			if (m_workConsumption > 0) {
				if (m_officeBlock == null) {
					m_officeBlock = MonoSingleton<MainLoop>.Instance.FindAOffice (position.x,
						position.y, m_objectRadius, m_workConsumption);
				}
			}

			if (MonoSingleton<MainLoop>.Instance.FindFirstBlockByType
				(BlockType.FireStation, position.x, position.y,
					MonoSingleton<FireMgr>.Instance.m_fireStationSafeRadius, true) != null) {
				m_fireHazard = false;
			} else {
				m_fireHazard = true;
			}

			if (m_needsElevatorDistance > 0) {
				var elevator = MonoSingleton<MainLoop>.Instance.FindFirstBlockByType(BlockType.Elevator,
					position.x, position.y, m_needsElevatorDistance, true);
				m_gotElevator = elevator != null ? true : false;
			} else {
				m_gotElevator = true;
			}
		}

		private void UpdateGrowingScale ()
		{
			var delta = Time.deltaTime;

			// Under the slowdown power-up the spawn growth uses unscaled time so it keeps its
			// real-time pace; while paused the scaled delta is used.
			if (PwrpSlowdown.sUsingSlowDown && !MonoSingleton<MainLoop>.Instance.IsPaused())
			{
				delta = Time.unscaledDeltaTime;
			}

			// Only the x component is compared, so desiredScale.x decides when growth ends;
			// overshooting snaps to the exact desired scale.
			if (m_transform.localScale.x < m_desiredScale.x)
			{
				Vector3 newScale = m_transform.localScale + m_scaleGrowSpeed * delta;

				if (newScale.x > m_desiredScale.x)
				{
					m_transform.localScale = m_desiredScale;
					UnregisterSmoothUpdate();
				}
				else
				{
					m_transform.localScale = newScale;
				}
			}
		}

		/// <summary>
		/// Only sets the growth parameters; registration happens in Start, so this and
		/// DontSpawnSmoothlyGrowing take effect when called before Start runs.
		/// </summary>
		public void ResumeSmoothlyGrowing(Vector3 startScale, Vector3 desiredScale, Vector3 scaleVelocity)
		{
			m_spawnSmoothlyGrowing = true;
			m_spawnScale = startScale;
			m_desiredScale = desiredScale;
			m_scaleGrowSpeed = scaleVelocity;
		}

		public void DontSpawnSmoothlyGrowing ()
		{
			m_spawnSmoothlyGrowing = false;
		}

		public void SmoothUpdate ()
		{
			UpdateGrowingScale();
		}

		public void UpdateBlockSprite (Sprite newSprite)
		{
			// Skips the renderer assignment when the same sprite is passed again.
			if (m_lastSprite != newSprite) {
				m_spriteRenderer.sprite = newSprite;
				m_lastSprite = newSprite;
			}
		}

		/// <summary>
		/// The alert object is only replaced when the alert type changes; it is placed at the world
		/// pivot and parented to the block so it moves with it.
		/// </summary>
		protected void UpdateAlert ()
		{
			var validAlert = GetAlertType (m_energyBlock != null);

			if (validAlert != m_alertType) {
				if (m_alertObject != null) {
					Destroy (m_alertObject);
					m_alertObject = null;
				}

				var worldPivot = GetWorldPivot ();
				switch (validAlert) {
					case AlertType.None:
						break;
					case AlertType.Energy:
						m_alertObject = Instantiate (MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig ().GetUIReferences ().m_alertNoPower,
							worldPivot, m_transform.rotation);
						m_alertObject.transform.parent = m_transform;
						break;
					case AlertType.Work:
						m_alertObject = Instantiate (MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig ().GetUIReferences ().m_alertNoWork,
							worldPivot, m_transform.rotation);
						m_alertObject.transform.parent = m_transform;
						break;
					case AlertType.Elevator:
						m_alertObject = Instantiate (MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig ().GetUIReferences ().m_alertNoElevator,
							worldPivot, m_transform.rotation);
						m_alertObject.transform.parent = m_transform;
						break;
				}

				m_alertType = validAlert;
			}
		}

		/// <summary>
		/// Priority is energy, then work, then elevator; for example a block consuming power with
		/// no energy block shows Energy even if it also lacks an office.
		/// </summary>
		protected AlertType GetAlertType (bool withEnergy)
		{
			if (withEnergy || m_powerConsumption <= 0)
			{
				if (m_workConsumption > 0 && m_officeBlock == null)
				{
					return AlertType.Work;
				}

				if (!m_gotElevator)
				{
					return AlertType.Elevator;
				}
				return AlertType.None;
			}

			return AlertType.Energy;
		}

		/// <summary>
		/// Called with a provider that is going away; consumption is released only if this block is
		/// linked to that provider.
		/// </summary>
		public void RemoveFromToBeDestroyedEnergyBlock (EnergyBlock eb)
		{
			if (m_energyBlock == eb) {
				m_energyBlock.UnRegisterBlock (m_powerConsumption);
				m_energyBlock = null;
			}
		}

		public void RemoveFromToBeDestroyedOffice (Office eb)
		{
			if (m_officeBlock == eb) {
				m_officeBlock.UnRegisterBlock (m_workConsumption);
				m_officeBlock = null;
			}
		}

		public static void RegisterCreateBlockCallBack (ICreateBlockCallBack cbc)
		{
			s_createBlockCallback.AddLast(cbc);
		}
		public static void UnregisterCreateBlockCallBack (ICreateBlockCallBack cbc)
		{
			s_createBlockCallback.Remove(cbc);
		}

		public static string GetBlockName(BlockType blockType, int blockLevel, bool plural)
		{
			// The enum name forms the key, e.g. Basic at level 2 in plural gives block_Basic_2_p,
			// which is returned as-is when the lookup comes back empty.
			string id = "block_" + blockType + "_" + blockLevel;
			if (plural)
				id += "_p";
			string name = I2.Loc.ScriptLocalization.Get (id);
			return string.IsNullOrEmpty (name) ? id : name;
		}

		public static BaseBlock CreateBlock (BlockType blockType,
			Vector3 worldPosition, Quaternion rotation,
			int blockLevel, int blockID)
		{
			// A level-specific override prefab wins over the default prefab for the type and
			// level.
			var reference = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup ().GetOverridedBlock (blockType, blockLevel);

			if (reference == null) {
				reference = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup ().GetBlockPrefab (blockType, blockLevel);
			}

			if (reference == null) {
				Debug.LogError ("null prefab! " + blockType + " Level:" + blockLevel + " BlockID:" + blockID);
				return null;
			}
			var newBlockObject = Instantiate (reference, worldPosition, rotation);
			var newBlock = newBlockObject.GetComponent<BaseBlock> ();

			if (!newBlock) {
				Debug.LogError ("no block component in new block!" + newBlockObject.name);
				return null;
			}

			// Init runs before Start, so the block keeps this ID and Start does not register it a
			// second time.
			newBlock.Init (blockID, reference, blockLevel);

			MonoSingleton<MainLoop>.Instance.RegisterBlock (newBlock);

			newBlock.enabled = true;
			if (s_createBlockCallback.Count > 0)
			{
				foreach (var cb in s_createBlockCallback)
				{
					cb.OnBlockCreated(blockType, blockLevel, newBlock);
				}
			}
			return newBlock;
		}



		public void DestroyBlock ()
		{
			GameObject explodeVFX;
			if (m_customExplodeVFX)
			{
				explodeVFX = Instantiate(m_customExplodeVFX, GetWorldPivot(), Quaternion.identity);
			}
			else
			{
				explodeVFX = Instantiate(MonoSingleton<ScenarioBasics>.Instance.GetBlockExplosionFX(), GetWorldPivot(), Quaternion.identity);

				// The default explosion particles are textured with the block's own sprite.
				var r = explodeVFX.GetComponent<ParticleSystemRenderer>();

				Texture2D dynamicTexture = m_spriteRenderer.sprite.texture;

				// so we have to copy the size and position of the original sprite, to maintain the texture fidelity
				var textureRect = m_spriteRenderer.sprite.textureRect;

				r.material.mainTexture = dynamicTexture;

				// Offset and scale are the sprite's rectangle in UV units; a 32x32 sprite at
				// (64,0) in a 256x256 texture gives offset (0.25,0) and scale (0.125,0.125).
				r.material.mainTextureOffset = new Vector2(textureRect.min.x/dynamicTexture.width,textureRect.min.y/dynamicTexture.height);
				r.material.mainTextureScale = new Vector2(textureRect.width/dynamicTexture.width,textureRect.height/dynamicTexture.height);
				// Extents are half the collider size, so the effect is scaled to the block's
				// footprint with z kept at 1.
				var newScale = GetCollider().bounds.extents;
				newScale.z = 1;
				explodeVFX.transform.localScale = newScale;

			}

			Destroy (explodeVFX, 2f);
			MonoSingleton<AudioManager>.Instance.PlayClip2d (m_destroyAudioClip, false);
			MonoSingleton<CameraController>.Instance.DestroyBlockShake ();
			Destroy (gameObject);
		}

		protected void RegisterSmoothUpdate()
		{
			m_registerSmoothUpdate++;
			if (m_registerSmoothUpdate == 1)
				MonoSingleton<MainLoop>.Instance.RegisterBlockSmoothUpdate(this);
		}

		protected void UnregisterSmoothUpdate ()
		{
			m_registerSmoothUpdate--;
			if (m_registerSmoothUpdate == 0)
				MonoSingleton<MainLoop>.Instance.UnregisterBlockSmoothUpdate(this);
		}

		public bool IsRegisteredInSmoothUpdate
		{
			get { return m_registerSmoothUpdate > 0; }
		}

		public void RestoreColor ()
		{
			m_spriteRenderer.color = Color.white;
		}

		public void SetColor (Color color)
		{
			m_spriteRenderer.color = color;
		}

		public static BaseBlock GetBlockFromRigidBody2D (Rigidbody2D rb2d)
		{
			if (rb2d != null) {
				if (rb2d.gameObject != null) {
					return rb2d.gameObject.GetComponent<BaseBlock> ();
				}
			}
			return null;
		}

		public static BaseBlock GetBlockFromCollider2D (Collider2D c2d)
		{
			if (c2d != null) {
				if (c2d.gameObject != null) {
					return c2d.gameObject.GetComponent<BaseBlock> ();
				}
			}
			return null;
		}

		public bool IsInPerfectState ()
		{
			// Reflects the alert type from the last UpdateAlert call, not a fresh check.
			return m_alertType == AlertType.None;
		}
	}
}
