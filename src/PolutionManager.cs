/*
 * Models power-plant pollution as square grid cells ("foci") and turns it into a happiness factor
 * and drifting cloud sprites. RecalculatePolution zeroes every focus and lets each power plant
 * spread its pollution factor onto grid probes near it, which AddPolutionSink snaps to cell foci.
 * It then recomputes each focus's happiness factor and drops empty foci that have no clouds left.
 * While playing, Update lets each focus spawn, fade and drift clouds according to that factor, and
 * cloud objects are reused from a free pool. CalculateHappinessFactorAt also scores any position
 * on its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
	public class PolutionManager : MonoSingleton<PolutionManager>
	{
		/// <summary>
		/// Once this is set, live clouds fade out instead of in; nothing in this class clears it.
		/// </summary>
		private bool m_startedGameOver = false;
		public bool StartedGameOver { get { return m_startedGameOver; } }

		public void StartGameOver()
		{
			m_startedGameOver = true;
		}

		/// <summary>
		/// One shared instance is reused by every call; its amount and position are reset before
		/// each pass.
		/// </summary>
		private static CalculateNearbyPolution s_CNPCallback = new CalculateNearbyPolution();

		/// <summary>
		/// A negative pollutionAmount, the default, means it is measured here as the sum of
		/// m_polutionFactor over every power plant within PowerPlantNearbyDistance of pos.
		/// </summary>
		public static float CalculateHappinessFactorAt(Vector3 pos, float pollutionAmount = -1.0f)
		{
			GlobalConfig gc = ProgressionManager.Instance.GetGlobalConfig();

			if (pollutionAmount < 0.0f)
			{
				s_CNPCallback.m_amount = 0.0f;
				s_CNPCallback.m_pos = pos;
				MainLoop.Instance.ProcessBlocksByType(BlockType.PowerPlant, s_CNPCallback);
				pollutionAmount = s_CNPCallback.m_amount;
			}

			// polution scale apply
			float polutionScale = MainLoop.Instance.CurrentPerks.PolutionFactor;

			// polution penalty
			float polutionPenalty = pollutionAmount * gc.PowerPlantBasePenalty * polutionScale;
			polutionPenalty = Mathf.Min(gc.PowerPlantsMaxPenalty, polutionPenalty);

			// nearby trees
			int nearbyTrees = MainLoop.Instance.GetCountOfNearbyBlocksByType(BlockType.Tree, pos.x, pos.y, gc.TreeNearbyDistance, false);
			float treesBonus = nearbyTrees * gc.TreeBaseBonus;
			treesBonus = Mathf.Min(gc.TreesMaxBonus, treesBonus);

			// nearby train stations
			int nearbyTrains = MainLoop.Instance.GetCountOfNearbyBlocksByType(BlockType.TrainStation, pos.x, pos.y, gc.TrainNearbyDistance, false);
			float trainsBonus = nearbyTrains * gc.TrainBaseBonus;
			trainsBonus = Mathf.Min(gc.TrainsMaxBonus, trainsBonus);

			// nearby highway
			int nearbyHighways = MainLoop.Instance.GetCountOfNearbyBlocksByType(BlockType.Highway, pos.x, pos.y, gc.HighwayNearbyDistance, false);
			float highwaysBonus = nearbyHighways * gc.HighwayBaseBonus;
			highwaysBonus = Mathf.Min(gc.HighwaysMaxBonus, highwaysBonus);

			// nearby planeTunnel
			int nearbyPlaneTunnels = MainLoop.Instance.GetCountOfNearbyBlocksByType(BlockType.PlaneTunnel, pos.x, pos.y, gc.PlaneTunnelsNearbyDistance, false);
			float planeTunnelsBonus = nearbyPlaneTunnels * gc.PlaneTunnelBaseBonus;
			planeTunnelsBonus = Mathf.Min(gc.PlaneTunnelsMaxBonus, planeTunnelsBonus);

			// Pollution and trees combine additively and the transport bonuses multiply. Example:
			// penalty 0.4, trees 0.1, trains 0.2, no highway or tunnel gives (1 - 0.4 + 0.1) * 1.2
			// = 0.84 before the clamp.
			float happinessFactor = (1.0f - polutionPenalty + treesBonus) * (1.0f + trainsBonus) * (1.0f + highwaysBonus) * (1.0f + planeTunnelsBonus);
			happinessFactor = Mathf.Clamp(happinessFactor, gc.MinHappinessFactor, gc.MaxHappinessFactor);
			return happinessFactor;
		}

		protected override void SingletonAwake()
		{
		}

		private void Start()
		{
			m_cloudsPrefabs = ProgressionManager.Instance.GetGlobalConfig().PolutionPrefabs;
		}

		private void Update()
		{
			float dt = Time.deltaTime;

			// During game over FreeClouds runs every frame, yet the foci below still update so
			// that their clouds can fade.
			if (MainLoop.Instance.State == MainLoop.MainLoopState.GameOver)
			{
				FreeClouds();
			}
			else if (MainLoop.Instance.State != MainLoop.MainLoopState.Playing)
			{
				// Outside both play and game over the foci are dropped and no clouds are updated.
				m_polutionList.Clear();
				return;
			}

			foreach (var v in m_polutionList)
			{
				v.UpdateClouds(this, dt);
			}
		}

		/// <summary>
		/// Zeroes every focus amount and destroys the pooled inactive clouds; clouds still held by
		/// a focus stay in place.
		/// </summary>
		public void FreeClouds()
		{
			{
				foreach (var pf in m_polutionList)
				{
					pf.m_amount = 0.0f;
				}
			}
			foreach (var v in m_cloudsBufferFree)
			{
				UnityEngine.GameObject.Destroy(v);
			}
			m_cloudsBufferFree.Clear();
		}

		public void RecalculatePolution()
		{
			foreach (var pf in m_polutionList)
			{
				pf.m_amount = 0.0f;
			}

			// Amounts are rebuilt from scratch on every call. Foci that AddPolutionSink creates
			// during this pass join the list before the factor loop, so they get a factor too.
			ReviewPlants rp = new ReviewPlants();
			MainLoop.Instance.ProcessBlocksByType(BlockType.PowerPlant, rp);

			foreach (var pf in m_polutionList)
			{
				pf.CalculatePolutionFactor();
			}

			// check for destruction
			LinkedListNode<PolutionFocus> it = m_polutionList.First;
			while (it != null)
			{
				if (it.Value.ShouldDestroy())
				{
					var next = it.Next;
					m_polutionList.Remove(it);
					it = next;
				}
				else
				{
					it = it.Next;
				}
			}
		}

		private LinkedList<PolutionFocus> m_polutionList = new LinkedList<PolutionFocus>();

		/// <summary>
		/// A focus matches when the sink lies strictly within half a cell of its center on both x
		/// and y, and the first match takes the whole amount. Otherwise a new focus is centred on
		/// the cell that holds sinkPos.
		/// </summary>
		public void AddPolutionSink(Vector3 sinkPos, float polutionAmount)
		{
			float cellWidth = ProgressionManager.Instance.GetGlobalConfig().PolutionPlantCellWidth;
			float halfCellWidth = cellWidth * 0.5f;
			foreach (var pf in m_polutionList)
			{
				Vector3 diffVec = pf.m_pos - sinkPos;
				if (System.Math.Abs(diffVec.x) < halfCellWidth && System.Math.Abs(diffVec.y) < halfCellWidth)
				{
					pf.AddSinkToPolutionFocus(polutionAmount);
					return;
				}
			}

			// need to create a new category
			PolutionFocus polutFocus = new PolutionFocus();
			polutFocus.m_pos = GetPolutionCellCenter(sinkPos);
			polutFocus.AddSinkToPolutionFocus(polutionAmount);

			m_polutionList.AddLast(polutFocus);
		}

		private Vector3 GetPolutionCellCenter(Vector3 probe)
		{
			float cellWidth = ProgressionManager.Instance.GetGlobalConfig().PolutionPlantCellWidth;

			Vector3 result = Vector3.zero;
			// Cells are mirrored around zero instead of floored. Example with cellWidth 10: x = 23
			// gives 25, x = -23 gives -25, and x = 0 counts as negative and gives -5.
			float addFactor = probe.x > 0.0f ? 1.0f : -1.0f;
			int integralCoord = (int)(addFactor * probe.x / cellWidth);
			result.x = (integralCoord + 0.5f) * cellWidth * addFactor;

			addFactor = probe.y > 0.0f ? 1.0f : -1.0f;
			integralCoord = (int)(addFactor * probe.y / cellWidth);
			result.y = (integralCoord + 0.5f) * cellWidth * addFactor;

			return result;
		}

		public UnityEngine.GameObject[] m_cloudsPrefabs;
		private LinkedList<UnityEngine.GameObject> m_cloudsBufferFree = new LinkedList<UnityEngine.GameObject>();

		private GameObject GetNewCloud(Vector3 pos)
		{
			GameObject newCloud = null;
			// Pooled clouds are taken from the tail and keep the scale and shade they were given
			// when first created.
			if (m_cloudsBufferFree.Count > 0)
			{
				newCloud = m_cloudsBufferFree.Last.Value;
				m_cloudsBufferFree.RemoveLast();
			}
			else
			{
				int cloudIndex = UnityEngine.Random.Range(0, m_cloudsPrefabs.Length);
				newCloud = UnityEngine.GameObject.Instantiate(m_cloudsPrefabs[cloudIndex]);
				// Scale and shading are randomised once per instantiated cloud and multiply the
				// prefab's values.
				float randomScale = UnityEngine.Random.Range(0.6f, 1.4f);
				newCloud.transform.localScale = randomScale * newCloud.transform.localScale;

				SpriteRenderer spr = newCloud.GetComponent<SpriteRenderer>();
				if (spr != null)
				{
					Color color = spr.color;
					float randomShadow = UnityEngine.Random.Range(0.6f, 1.0f);
					color.r *= randomShadow;
					color.g *= randomShadow;
					color.b *= randomShadow;
					spr.color = color;
				}
			}

			newCloud.transform.rotation = Quaternion.identity;
			newCloud.transform.position = pos;
			newCloud.SetActive(true);

			SpriteRenderer spr2 = newCloud.GetComponent<SpriteRenderer>();
			if (spr2 != null)
			{
				Color color = spr2.color;
				// Alpha starts at zero so that UpdateClouds fades the cloud in.
				color.a = 0.0f;
				spr2.color = color;
			}

			return newCloud;
		}

		private void ReleaseCloud(GameObject cloud)
		{
			// Released clouds are deactivated and pooled for GetNewCloud instead of destroyed;
			// FreeClouds destroys the pool.
			cloud.SetActive(false);
			m_cloudsBufferFree.AddLast(cloud);
		}

		private class PolutionCloud
		{
			public GameObject m_cloud;
			public Vector2 m_speed = new Vector2(0.0f, 0.0f);
			public float m_targetAlpha = 1.0f;
		}

		private class PolutionFocus
		{
			public float m_amount = 0.0f;
			public float m_polutionFactor = 0.0f;
			public Vector3 m_pos = Vector3.zero;
			private LinkedList<PolutionCloud> m_clouds = new LinkedList<PolutionCloud>();
			private LinkedList<PolutionCloud> m_cloudsToKill = new LinkedList<PolutionCloud>();

			/// <summary>
			/// A focus may go only when its amount is under 0.1 and it has neither live nor dying
			/// clouds.
			/// </summary>
			public bool ShouldDestroy()
			{
				return (m_amount < 0.1f && m_clouds.Count == 0 && m_cloudsToKill.Count == 0);
			}

			public void CalculatePolutionFactor()
			{
				// The stored value is a happiness factor for this cell's own pollution, so a lower
				// value means more clouds.
				m_polutionFactor = PolutionManager.CalculateHappinessFactorAt(m_pos, m_amount);
				// happinessFactor
			}

			public void AddSinkToPolutionFocus(float polutionAmount)
			{
				m_amount += polutionAmount;
			}

			public void UpdateClouds(PolutionManager pm, float dt)
			{
				if (pm.m_cloudsPrefabs.Length < 1)
					return;

				// Target cloud count by factor: below 0.3 three, below 0.5 two, below 0.9 one,
				// otherwise none.
				int numCloudsDestPolFact = 0;
				if (m_polutionFactor < 0.3f)
					numCloudsDestPolFact = 3;
				else if (m_polutionFactor < 0.5f)
					numCloudsDestPolFact = 2;
				else if (m_polutionFactor < 0.9f)
					numCloudsDestPolFact = 1;

				float cellWidth = ProgressionManager.Instance.GetGlobalConfig().PolutionPlantCellWidth;
				float halfCellWidth = cellWidth * 0.5f;

				if (m_clouds.Count < numCloudsDestPolFact)
				{
					while (m_clouds.Count < numCloudsDestPolFact)
					{
						// New clouds appear on a circle of radius half a cell around the focus
						// center, in a random direction.
						Vector3 randomRot = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f), 0.0f);
						randomRot.Normalize();
						randomRot *= halfCellWidth;
						Vector3 newCloudPos = m_pos + randomRot;
						GameObject newCloud = pm.GetNewCloud(newCloudPos);
						PolutionCloud polutCloud = new PolutionCloud();
						polutCloud.m_cloud = newCloud;
						polutCloud.m_speed.x = UnityEngine.Random.Range(-0.1f, 0.1f);
						polutCloud.m_speed.y = UnityEngine.Random.Range(-0.01f, 0.01f);
						m_clouds.AddLast(polutCloud);
					}
				}
				else if (m_clouds.Count > numCloudsDestPolFact)
				{
					while (m_clouds.Count > numCloudsDestPolFact)
					{
						// Surplus clouds are taken from the tail and moved to the dying list so
						// they fade instead of vanishing.
						var it = m_clouds.Last;
						m_cloudsToKill.AddLast(it.Value);
						m_clouds.RemoveLast();
					}
				}

                // m_cloudsToKill
				{
					var it = m_cloudsToKill.First;
					while (it != null)
					{
						SpriteRenderer spr = it.Value.m_cloud.GetComponent<SpriteRenderer>();
						if (spr != null)
						{
							Color color = spr.color;
							// Alpha drops by dt, so an opaque cloud takes about one second to fade
							// before it returns to the pool; a cloud without a SpriteRenderer
							// stays on this list.
							color.a -= dt;
							if (color.a < 0.0f)
							{
								color.a = 0.0f;
								spr.color = color;
								pm.ReleaseCloud(it.Value.m_cloud);
								
								var next = it.Next;
								m_cloudsToKill.Remove(it);
								it = next;
								continue;
							}
							else
							{
								spr.color = color;
							}
						}

						// cloud speed
						Vector3 speed = new Vector3(0, 0, 0);
						speed.x = it.Value.m_speed.x * dt;
						speed.y = it.Value.m_speed.y * dt;
						Vector3 newpos = it.Value.m_cloud.transform.position;
						newpos.x += speed.x;
						newpos.y += speed.y;
						it.Value.m_cloud.transform.position = newpos;

						it = it.Next;
					}
				}

                // m_clouds
				{
					var it = m_clouds.First;
					while (it != null)
					{
						PolutionCloud cloud = it.Value;
						SpriteRenderer spr = cloud.m_cloud.GetComponent<SpriteRenderer>();
						if (spr != null)
						{
							if (pm.StartedGameOver)
							{
								Color color = spr.color;
								color.a -= dt;
								color.a = System.Math.Max(0, color.a);
								spr.color = color;
							}
							else
							{
								Color color = spr.color;
								color.a += dt;
								color.a = System.Math.Min(1.0f, color.a);
								spr.color = color;
							}
						}

						// cloud speed
						Vector3 speed = new Vector3(0, 0, 0);
						speed.x = cloud.m_speed.x * dt;
						speed.y = cloud.m_speed.y * dt;
						Vector3 newpos = cloud.m_cloud.transform.position;
						newpos.x += speed.x;
						newpos.y += speed.y;
						cloud.m_cloud.transform.position = newpos;

						// check distance
						if ((m_pos - newpos).sqrMagnitude > halfCellWidth * halfCellWidth * 1.2f)
						{
							var next = it.Next;
							m_cloudsToKill.AddLast(it.Value);
							m_clouds.Remove(it);
							it = next;
						}
						else
						{
							it = it.Next;
						}
					}
				}
			}
		}

		private class CalculateNearbyPolution : MainLoop.CustomBlockProcess
		{
			public float m_amount = 0.0f;
			public Vector3 m_pos = Vector3.zero;

			public override bool ProcessBlock(BaseBlock b)
			{
				float dist = ProgressionManager.Instance.GetGlobalConfig().PowerPlantNearbyDistance;
				float distance2 = dist * dist;
				Vector3 blockPos = b.transform.position;
				// The cast relies on this callback running only over PowerPlant blocks; it returns
				// true for every block.
				if (Math.GetIsInDistance2(blockPos.x, blockPos.y, m_pos.x, m_pos.y, distance2))
				{
					PowerPlant plant = (PowerPlant)b;
					m_amount += plant.m_polutionFactor;
				}

				return true;
			}
		}

		private class ReviewPlants : MainLoop.CustomBlockProcess
		{
			/// <summary>
			/// Samples a square grid of probes spaced cellWidth apart around the plant pivot and
			/// adds the plant's full pollution factor at every probe strictly within
			/// PowerPlantNearbyDistance. Example: dist 10 and cellWidth 10 give probe offsets -10,
			/// 0 and 10 on each axis, and only the center lies inside, so one sink is added.
			/// </summary>
			public override bool ProcessBlock(BaseBlock b)
			{
				PowerPlant plant = (PowerPlant)b;

				Vector3 pos = plant.GetWorldPivot();
				float cellWidth = ProgressionManager.Instance.GetGlobalConfig().PolutionPlantCellWidth;

				float dist = ProgressionManager.Instance.GetGlobalConfig().PowerPlantNearbyDistance;
				float distance2 = dist * dist;

				Vector3 probe = new Vector3(0, 0, pos.z);
				float polutFactor = plant.m_polutionFactor;
				probe.x = pos.x - dist;
				while (probe.x <= pos.x + dist)
				{
					probe.y = pos.y - dist;
					while (probe.y <= pos.y + dist)
					{
						Vector3 diffVec = pos - probe;
						float mag2 = diffVec.sqrMagnitude;
						if (mag2 < distance2)
						{
							MonoSingleton<PolutionManager>.Instance.AddPolutionSink(probe, polutFactor);
						}
						probe.y += cellWidth;
					}
					probe.x += cellWidth;
				}

				return true;
			}
		}
	}
}
