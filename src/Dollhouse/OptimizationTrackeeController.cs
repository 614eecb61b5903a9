/*
 * On start, registers this transform, flagged as monster or not, with the scene's
 * RenderingOptimizationController; without one it does nothing.
 */
using UnityEngine;

namespace Dollhouse
{

	public class OptimizationTrackeeController : MonoBehaviour
	{
		[SerializeField]
		private bool isMonster;

		private RenderingOptimizationController tracker;

		private void Start()
		{
			tracker = FindObjectOfType<RenderingOptimizationController>();
			if (tracker == null)
				return;

			tracker.Register(transform, isMonster);
		}
	}
}
