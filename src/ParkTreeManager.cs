/*
 * Fades out and then destroys trees that have been overlapped, optionally sliding each one toward
 * a target transform while it fades. AddOverlappingTree queues a tree, and each call to
 * RemoveOverlappingTrees advances every queued fade by Time.deltaTime. Finished entries go into a
 * second list and are removed after the loop, since removing from a list while enumerating it with
 * foreach throws.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balancity
{
	public class ParkTreeManager : MonoSingleton<ParkTreeManager>
	{
		private class ParkTreeOverlap
		{
			private const float fadeTime = 0.5f;
			private float m_time;
			private GameObject m_parkTree;


			private SpriteRenderer m_sprite;
			private Transform m_moveTarget;


			// cached
			private Transform m_transform;
			private Vector3 m_startPos;

			public ParkTreeOverlap(GameObject parkTree, Transform moveTarget)
			{
				m_parkTree = parkTree;
				m_moveTarget = moveTarget;

				m_sprite = parkTree.GetComponent<SpriteRenderer>();
				m_transform = parkTree.transform;
				m_startPos = m_transform.position;

				m_time = fadeTime;
			}

			/**
			 * return true if update isn't needed any more.
			 */
			public bool Update()
			{
				m_time -= Time.deltaTime;
				if (m_time <= 0)
				{
					GameObject.Destroy(m_parkTree);
					return true;
				}

				// don't update - nothing to do
				if (m_parkTree == null)
					return true;

				// a falls from 1 toward 0 over the half-second fade; with 0.2 s left, alpha is
				// 0.4.
				float a = m_time / fadeTime;
				m_sprite.material.color = new Color(1, 1, 1, a);

				if (m_moveTarget != null)
				{
					// At a = 1 the tree stays at its start position, and it reaches the target as
					// a nears 0.
					m_transform.position = Vector3.Lerp(m_moveTarget.position, m_startPos, a);
				}
				return false;
			}
		}

		List<ParkTreeOverlap> m_parkTreeOverlaps = new List<ParkTreeOverlap>();
		List<ParkTreeOverlap> m_parkTreeOverlapsToDelete = new List<ParkTreeOverlap>();

		public void AddOverlappingTree(GameObject parkTree, Transform moveTarget)
		{
			m_parkTreeOverlaps.Add(new ParkTreeOverlap(parkTree, moveTarget));
		}

		public void RemoveOverlappingTrees()
		{
			foreach (ParkTreeOverlap parkTreeOverlap in m_parkTreeOverlaps)
			{
				if (parkTreeOverlap.Update())
				{
					m_parkTreeOverlapsToDelete.Add(parkTreeOverlap);
				}
			}

			// remove unused parktrees
			foreach (ParkTreeOverlap p in m_parkTreeOverlapsToDelete)
			{
				m_parkTreeOverlaps.Remove(p);
			}
			m_parkTreeOverlapsToDelete.Clear();
		}
	}
}
