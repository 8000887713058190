/*
 * Base for level script steps; LevelConfig runs each step's Run coroutine in sequence.
 */
using UnityEngine;
using System.Collections;

namespace Balancity.LevelScript
{
	public abstract class BaseStep : MonoBehaviour
	{
		public abstract IEnumerator Run();
	}
}
