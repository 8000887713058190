/*
 * When tree removal is enabled, two overlapping tree triggers make the newer tree give its parent
 * object to the tree manager, lose its rigidbody, collider and tree component, and then destroy
 * this trigger object.
 */
using UnityEngine;

namespace Balancity
{
	public class ParkTreeOverlap : MonoBehaviour
	{
		public float m_creationTime;

		void Start() 
		{
			m_creationTime = Time.time;
		}

		void OnTriggerEnter2D(Collider2D col)
		{
			if (!MonoSingleton<LevelConfig>.Instance.m_treeRemovalEnabled)
				return;

			ParkTreeOverlap o = col.GetComponent<ParkTreeOverlap>();
			if (o == null)
			{
				Debug.LogError("Missing component tree overlap!" + col.gameObject.name);
				return;
			}

			// Only the later-created tree of the pair is stripped; if both creation times are
			// equal, neither tree is changed.
			if (m_creationTime > o.m_creationTime)
			{
				GameObject weakTree = transform.parent.gameObject;

				MonoSingleton<ParkTreeManager>.Instance.AddOverlappingTree(weakTree, col.transform);
				Destroy(weakTree.GetComponent<Rigidbody2D>());
				Destroy(weakTree.GetComponent<Collider2D>());
				Destroy(weakTree.GetComponent<ParkTree>());
				Destroy(gameObject);
			}
		}
	}
}
