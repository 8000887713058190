/*
 * Holds per-level settings edited in the inspector and drives the level script. Start pushes
 * gravity, powerup visibility and any non-zero camera limit overrides into the scene.
 * RunLevelScript then runs every BaseStep found among the children, in order, as one coroutine,
 * and starts the goals attached to each step just before that step runs. Checkpoint steps are
 * counted as they pass, and Save and Load carry that count plus the toggles that steps may change,
 * so a loaded level resumes at its last checkpoint with the same settings.
 */
using System.Collections;
using Balancity.LevelScript;
using UnityEngine;

namespace Balancity
{
	/// <summary>
	/// Level configuration, to be attached somewhere in the level scene
	/// </summary>
	public class LevelConfig : MonoSingleton<LevelConfig>
	{
		#region Inspector Variables

		public string m_levelUID;
		public AudioClip m_music;

		[SerializeField]
		bool m_powerupsEnabled = true;

		public BlocksSetup m_blocksSetup = null;
		public MilestoneSetup m_milestoneSetup = null;

		public bool m_useMaxHeight = true;

		public bool m_limitCameraHorizontally = false;
		public bool m_limitCameraVertically = false;

		public bool m_autoSave = false;

		public bool m_isFreeBuildLevel = false;
		public bool m_hasLeaderboard = false;

		public Vector2 m_cameraStartPos = Vector2.zero;

		public Vector2 m_overrideCameraVerticalLimits = Vector2.zero;
		public Vector2 m_overrideCameraHorizontalLimits = Vector2.zero;
		public Vector2 m_overrideCameraZoomLimits = Vector2.zero;

		[Header("Height Stuff")]
		public bool m_useHeightBaseForCoins;
		public float m_heighBaseForCoins;

		[SerializeField]
		bool m_upsideDownGravity = false;

		[Header("Level goals")]
		[Tooltip("If a main goal is defined, the level will be completed when the main goal is done")]
		public GoalBase m_mainGoal;
		public GoalBase[] m_secondaryGoals;
		public bool m_useConcurrentGoalsLimit = false;

		public bool m_manualRewindCheckpoints = false;

		public bool m_showAdWhenFinished = false;

		[Header("Disaster factors")]
		public bool m_firesEnabled = true;
		public float m_firesFrequencyFactor = 1.0f;
		public bool m_riotsEnabled = true;
		public float m_riotsFrequencyFactor = 1.0f;
		public bool m_robberiesEnabled = true;
		public float m_robberiesFrequencyFactor = 1.0f;
		public bool m_earthquakesEnabled = true;
		public float m_earthquakesFrequencyFactor = 1.0f;
		public float m_earthquakesDurationFactor = 1.0f;
		public float m_earthquakesIntensityFactor = 1.0f;
        #endregion

		/// <summary>
		/// Number of CheckpointSteps passed so far, counting from 0 for the first; -1 means none.
		/// After Load it holds the checkpoint to resume from until RunSteps takes it.
		/// </summary>
		private int m_lastCheckpointIdx = -1;

        #region Getters

		public bool PowerupsEnabled 
		{
			get { return m_powerupsEnabled; }
			// Besides storing the flag, shows or hides the HUD powerup buttons; the explicit cast
			// throws if the active menu manager isn't a HudMenuManager.
			set 
			{ 
				m_powerupsEnabled = value;
				((HudMenuManager)MonoSingleton<BaseMenuManager>.Instance).m_powerupButtons.SetActive(value);
			}
		}

		public bool UpsideDownGravity 
		{
			get
			{
				return m_upsideDownGravity;
			}
			set
			{
				m_upsideDownGravity = value;
				SetGravity(m_upsideDownGravity);
			}
		}

		/// <summary>
		/// Sets global Physics2D gravity to 10 units up when upsideDown, else 10 down, which
		/// affects every 2D body in the scene.
		/// </summary>
		public static void SetGravity(bool upsideDown)
		{
			if (upsideDown)
				Physics2D.gravity = new Vector2(0, 10);
			else
				Physics2D.gravity = new Vector2(0, -10);
		}
		public BlocksSetup GetBlocksSetup()
		{
			return m_blocksSetup;
		}


		public string ScenarioName
		{
			get	{return gameObject.name;}
		}


		#endregion



		/// <summary>
		/// Runs the level script, with all the steps
		/// </summary>
		public void RunLevelScript()
		{
			StartCoroutine(RunSteps());
		}

		void Start()
		{
			// Assigning through the properties, rather than only keeping the serialized values,
			// applies their side effects: Physics2D gravity and the HUD powerup buttons.
			UpsideDownGravity = m_upsideDownGravity;
			PowerupsEnabled = m_powerupsEnabled;

			// A zero vector means no override; any non-zero component replaces the camera's
			// limits, so (0, 50) still counts as set.
			if( m_overrideCameraHorizontalLimits.sqrMagnitude > 0 )
			{
				MonoSingleton<CameraController>.Instance.m_horizontalLimits = m_overrideCameraHorizontalLimits;
			}

			if( m_overrideCameraVerticalLimits.sqrMagnitude > 0 )
			{
				MonoSingleton<CameraController>.Instance.m_verticalLimits = m_overrideCameraVerticalLimits;
			}
			if( m_overrideCameraZoomLimits.sqrMagnitude > 0 )
			{
				MonoSingleton<CameraController>.Instance.m_zoomLimits = m_overrideCameraZoomLimits;
			}
		}

		/// <summary>
		/// Runs the steps.
		/// </summary>
		IEnumerator RunSteps()
		{
			BaseStep[] steps = GetComponentsInChildren<BaseStep>();
			// -1 means run every step; otherwise steps before the saved checkpoint are skipped.
			// The saved index is taken out and the counter reset, so counting starts fresh.
			int skipUntilCheckpointIdx = -1;

			if( m_lastCheckpointIdx >= 0 )
			{
				skipUntilCheckpointIdx = m_lastCheckpointIdx;
				m_lastCheckpointIdx = -1;
			}

			foreach (BaseStep step in steps)
			{
				// Exact type match, so subclasses of CheckpointStep are not counted. Trace with
				// saved index 1: steps before the second checkpoint leave the counter at -1 or 0
				// and are skipped; the second checkpoint raises it to 1, and it and every later
				// step run.
				if( step.GetType() == typeof( CheckpointStep ) )
				{
					m_lastCheckpointIdx++;
				}

				if( m_lastCheckpointIdx < skipUntilCheckpointIdx )
				{
					continue;
				}

				Debug.Log("Run step " + step.ToString());

				// Goals attached to a step start before the step runs, one after another, each
				// waiting its own delay first; skipped steps never start theirs.
				UnlockGoal[] uga = step.gameObject.GetComponents<UnlockGoal>();
				foreach (UnlockGoal ug in uga)
				{
					if (ug != null) 
					{
						if (ug.m_delay > 0.0f)
							yield return new WaitForSeconds(ug.m_delay);

						Debug.Log("Unlocking goal:" + ug);
						ug.StartGoal();
					}
				}

				// Yielding the step's enumerator makes this coroutine wait until the step's Run
				// finishes.
				yield return step.Run();
			}

			Debug.Log("Finished Level Script!");
		}

        #region Saving

		[System.Serializable]
		public class SavingData
		{
			public bool m_playedScript = true;
			public int m_lastCheckpointIdx = -1;

			public bool m_treeRemovalEnabled;
			public bool m_cameraMovementEnabled;
			public bool m_cameraHorizontalLock;
			public bool m_cameraVerticalLock;
			public bool m_autoSave;
			public bool m_powerupButtons;
			public bool m_fires;
			public bool m_riots;
			public bool m_robberies;
			public bool m_upsideDownGravity;
		}

		public SavingData Save()
		{
			// m_playedScript false marks this as a mid-script save, so Load restores the
			// checkpoint and toggles; a SavingData left at its default of true makes Load skip
			// them.
			return new SavingData()
			{
				m_playedScript = false,
				m_lastCheckpointIdx = m_lastCheckpointIdx,

				m_treeRemovalEnabled = m_treeRemovalEnabled,
				m_cameraMovementEnabled = m_cameraMovementEnabled,
				m_cameraHorizontalLock = m_limitCameraHorizontally,
				m_cameraVerticalLock = m_limitCameraVertically,
				m_autoSave = m_autoSave,
				m_powerupButtons = m_powerupsEnabled,
				m_fires = m_firesEnabled,
				m_riots = m_riotsEnabled,
				m_robberies = m_robberiesEnabled,
				m_upsideDownGravity = m_upsideDownGravity
			};
		}

		public void Load(SavingData fsd)
		{
			if( fsd.m_playedScript )
			{
				// A checkpoint index far past any the script reaches, so RunSteps skips every step
				// of a script with fewer checkpoints, and the toggles stay as configured.
				m_lastCheckpointIdx = 10000;
			}
			else
			{
				m_lastCheckpointIdx = fsd.m_lastCheckpointIdx;

				m_treeRemovalEnabled = fsd.m_treeRemovalEnabled;
				m_cameraMovementEnabled = fsd.m_cameraMovementEnabled;
				m_limitCameraHorizontally = fsd.m_cameraHorizontalLock;
				m_limitCameraVertically = fsd.m_cameraVerticalLock;
				m_autoSave = fsd.m_autoSave;
				// Uses the properties, so the HUD buttons and Physics2D gravity follow the loaded
				// values.
				PowerupsEnabled = fsd.m_powerupButtons;
				m_firesEnabled = fsd.m_fires;
				m_riotsEnabled = fsd.m_riots;
				m_robberiesEnabled = fsd.m_robberies;
				UpsideDownGravity = fsd.m_upsideDownGravity;
			}
		}

		public bool m_treeRemovalEnabled = true;
		public bool m_cameraMovementEnabled = true;

		public float m_cameraStartZoom = 7.0f;
#endregion
    }
}
