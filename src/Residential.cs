/*
 * Works out a residential block's population and state from two things: whether it has energy, an
 * office and an elevator, and the pollution-based happiness at its position. It then picks a
 * sprite that matches. CalculatePopulation stores the population and state and refreshes merge
 * eligibility. UpdateVisualState only reads the stored state, so it shows current values only
 * after a population calculation. Merging needs at least the default population and an upgrade
 * that the level setup allows for this type and level.
 */
using System;
using UnityEngine;

namespace Balancity
{
	/**
	 * residential need power to be active.
	 */
	public class Residential : BaseBlock
	{
		[SerializeField] private Sprite m_spriteNormal;
		[SerializeField] private Sprite m_spritePolluted;
		[SerializeField] private Sprite m_spriteHappy;
		[SerializeField] private Sprite m_spriteAbandoned;
		[SerializeField] private Sprite m_spriteNoEnergy;

		[Header("Residential")]
		[SerializeField] private int m_defaultPopulation = 10;
		[SerializeField] private int m_happyPopulation = 12;

		private int m_population;
		private float m_happinessFactor = 1f;

		public enum PopulationState
		{
			Abandoned,
			Polluted,
			Normal,
			Happy,
		}

		/// <summary>
		/// Starts as Abandoned, the first enum member, until CalculatePopulation runs.
		/// </summary>
		private PopulationState m_populationState;

		public int GetDefaultPopulation()
		{
			return m_defaultPopulation;
		}

		bool m_canUpgrade;

		public override BlockType GetBlockType()
		{
			return BlockType.Residential;
		}

		public int GetPopulation()
		{
			return m_population;
		}

		public float GetHappinessFactor()
		{
			return m_happinessFactor;
		}

		public bool Abandoned()
		{
			return m_officeBlock == null || !GotElevator;
		}

		protected void Start()
		{
			if (m_isDummy)
				return;

			base.Start();
			UpdateVisualState();

			SpriteRenderer sr = base.GetComponent<SpriteRenderer>();
			if (UnityEngine.Random.value > 0.5f)
				sr.flipX = true;

			// Until this runs, m_canUpgrade is false, so UpdateCanMerge never allows merging.
			m_canUpgrade = MonoSingleton<LevelConfig>.Instance.GetBlocksSetup().CanUpgrade(GetBlockType(), m_blockLevel);
		}

		public void UpdateCanMerge()
		{
			m_canMerge = m_population >= m_defaultPopulation && m_canUpgrade;
		}

		public int CalculatePopulation()
		{
			if (m_energyBlock == null || m_officeBlock == null || !GotElevator)
			{
				m_population = 0;
				m_populationState = PopulationState.Abandoned;
			}
			else
			{
				Vector3 pos = this.transform.position;
				m_happinessFactor = PolutionManager.CalculateHappinessFactorAt(pos);
				// With the default of 10, a factor of 1.25 gives floor(12.5) = 12, which meets the
				// happy threshold of 12. A factor of 0.95 gives 9, which is Polluted.
				m_population = (int) System.Math.Floor(m_defaultPopulation * m_happinessFactor);

				if (m_population < m_defaultPopulation)
					m_populationState = PopulationState.Polluted;
				else if (m_population >= m_happyPopulation)
					m_populationState = PopulationState.Happy;
				else
					m_populationState = PopulationState.Normal;
			}

			UpdateCanMerge();

			return m_population;
		}

		public void UpdateVisualState()
		{
			UpdateAlert();
			UpdateBlockSprite(GetSpriteForResidentialState());
		}

		private Sprite GetSpriteForResidentialState()
		{
			Sprite s;
			// A missing energy link or elevator shows the no-energy sprite whatever the state is.
			// A missing office alone falls through to the abandoned sprite.
			if (m_energyBlock == null || !GotElevator)
				s = m_spriteNoEnergy;
			else if (m_populationState == PopulationState.Abandoned)
				s = m_spriteAbandoned;
			else if (m_populationState == PopulationState.Polluted)
				s = m_spritePolluted;
			else if (m_populationState == PopulationState.Happy)
				s = m_spriteHappy;
			else
				s = m_spriteNormal;

			return s;
		}
	}
}
