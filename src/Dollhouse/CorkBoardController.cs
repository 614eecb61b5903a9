/*
 * At scene start, reads the vanquished characters from the shared DollhouseAPI progress data and
 * swaps the matching portrait renderers on the board to the scratched material. The work happens
 * once, in Start, so later changes to the progress data are not reflected until the scene loads
 * again.
 */
using System;
using Dollhouse;
using Dollhouse.AI;
using UnityEngine;
namespace Dollhouse
{
	public class CorkboardController : MonoBehaviour
	{
		[SerializeField]
		private Renderer aliceRenderer;

		[SerializeField]
		private Renderer dahliaRenderer;

		[SerializeField]
		private Renderer evelynRenderer;

		[SerializeField]
		private Renderer ivyRenderer;

		[SerializeField]
		private Renderer katherineRenderer;

		[SerializeField]
		private Renderer marieRenderer;

		[SerializeField]
		private Renderer roseRenderer;

		[SerializeField]
		private Renderer emilyRenderer;

		[SerializeField]
		private Renderer vesperRenderer;

		[SerializeField]
		private Material cleanBoardMat;

		[SerializeField]
		private Material scratchedBoardMat;


		DollhouseAPI _api;

		void Start()

		{
			_api = Singleton<DollhouseAPI> .Instance;

			var vanquishedChars = _api.progressData.vanquishedCharacters;
			// Walks every value of KillableCharType and tests membership in the progress list.
			// Each value costs one Contains call.
			foreach(KillableCharType charType in Enum.GetValues(typeof(KillableCharType)))
			{
				if(vanquishedChars.Contains(charType))
				{
					// Enum values with no case here fall through to default and keep whatever
					// material the renderer already has.
					switch(charType)
					{
					case KillableCharType.Alice:
						aliceRenderer.material = scratchedBoardMat;
						break;

					case KillableCharType.Dahlia:
						dahliaRenderer.material = scratchedBoardMat;
						break;

					case KillableCharType.Evelyn:
						evelynRenderer.material = scratchedBoardMat;
						break;

					case KillableCharType.Ivy:
							ivyRenderer.material = scratchedBoardMat;
							break;

					case KillableCharType.Katherine:
						katherineRenderer.material = scratchedBoardMat;
						break;

					case KillableCharType.Vesper:
							vesperRenderer.material = scratchedBoardMat;
							break;

					case KillableCharType.Rose:
							roseRenderer.material = scratchedBoardMat;
							break;

					default:
						break;
					}
				}
			}

		}
	}
}
