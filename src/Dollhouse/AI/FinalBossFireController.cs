/*
 * Runs a ground flame hazard in two coroutine phases. RiseSmoke plays smoke and tracks whether the
 * local player lingers in the flame's map node, and it may escalate into PerformAttack, which
 * burns the player if they stand in that node. Both phases call FlamePauseCheck every frame to
 * freeze effects during a global pause. The last phase to run returns the flame through
 * RecoverUsedFlameNode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse.Mapgen;

namespace Dollhouse.AI
{
	public class FinalBossFireController : MonoBehaviour
	{
		[SerializeField] private ParticleSystem fireSystem;
		[SerializeField] private ParticleSystem smokeSystem;
		[SerializeField] private AudioSource flameSource;

		private DollhouseAPI _api;

		void Awake()
		{
			_api = Singleton<DollhouseAPI>.Instance;
		}

		public void RiseSmoke()
		{
			if (!smokeSystem)
			{
				return;
			}

			gameObject.name = "Ground Flame (Smoke)";
			StartCoroutine(SmokeDistortions());
		}

		private IEnumerator SmokeDistortions()
		{
			smokeSystem.gameObject.SetActive(true);
			smokeSystem.Play();

			var transformNode = _api.mapgen.GetMapNode(transform.position);
			var canDamage = false;
			var startTime = Time.time;
			var inNodeDuration = 0f;

			// Each paused frame adds its deltaTime to startTime, which pushes the 15 s deadline
			// back, so paused time is not counted.
			while (Time.time - startTime < 15f)
			{
				if (FlamePauseCheck())
				{
					startTime += Time.deltaTime;
					yield return new WaitForEndOfFrame();
					continue;
				}

				MapNode playerNode = _api.mapgen.GetMapNode(_api.localPlayerEntity.transform.position);
				// inNodeDuration is never reset, so more than 1 s spread over several visits also
				// counts. Adventure mode, or a player who can currently kill monsters, is never
				// targeted.
				if (playerNode == transformNode && !_api.progressData.isAdventure && !_api.swarmManager.CanPlayerKillMonster)
				{
					inNodeDuration += Time.deltaTime;
					if(inNodeDuration > 1f)
					{
						canDamage = true;
						break;
					}
				}

				yield return new WaitForEndOfFrame();
			}
			// Lingering only arms the attack, which then fires on 30% of cycles. If it fires,
			// _Attack returns the node itself, and canDamage stays true so the recovery below is
			// skipped.
			if (canDamage && Random.Range(0f, 1f) < 0.3f) //decreasing damage chance, adding some randomness
			{
				PerformAttack();
			}
			else
			{
				canDamage = false;
			}

			smokeSystem.Stop();
			yield return new WaitForSeconds(5);
			smokeSystem.gameObject.SetActive(false);

			if(!canDamage) // be safe
			{
				_api.swarmManager.RecoverUsedFlameNode(this);
			}

			yield break;
		}

		public void PerformAttack()
		{
			if (!fireSystem)
			{
				return;
			}

			gameObject.name = "Ground Flame (Attack)";
			StartCoroutine(_Attack());
		}

		private IEnumerator _Attack()
		{
			fireSystem.gameObject.SetActive(true);
			fireSystem.Play();

			if(flameSource && flameSource.clip)
			{
				flameSource.Play();
			}

			var transformNode = _api.mapgen.GetMapNode(transform.position);
			var canDamage = false;

			var startTime = Time.time;
			// Being in the node on any frame within 1.5 s of unpaused time gives one hit.
			while (Time.time - startTime < 1.5f)
			{
				if (FlamePauseCheck())
				{
					startTime += Time.deltaTime;
					yield return new WaitForEndOfFrame();
					continue;
				}

				MapNode playerNode = _api.mapgen.GetMapNode(_api.localPlayerEntity.transform.position);
				if (playerNode == transformNode && !_api.progressData.isAdventure)
				{
					canDamage = true;
					break;
				}

				yield return new WaitForEndOfFrame();
			}

			if (canDamage)
			{
				var playerController = _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>();
				playerController.StruckByFire();
			}

			startTime = Time.time;
			while (Time.time - startTime < 5f)
			{
				if (FlamePauseCheck())
				{
					startTime += Time.deltaTime;
				}

				yield return new WaitForEndOfFrame();
			}

			yield return new WaitForSeconds(0.5f);

			fireSystem.gameObject.SetActive(false);
			_api.swarmManager.RecoverUsedFlameNode(this);

			yield break;
		}

		/// <summary>
		/// Returns true only while global pausing is on and the local player is paused. Otherwise
		/// it resumes whatever was paused and returns false.
		/// </summary>
		private bool FlamePauseCheck()
		{
			if (_api.enableGlobalPausing)
			{
				if (_api.localPlayer.paused)
				{
					if (!fireSystem.isPaused)
					{
						fireSystem.Pause();
					}
					if(flameSource && flameSource.clip)
						flameSource.Pause();
					if (!smokeSystem.isPaused && smokeSystem.gameObject.activeSelf)
					{
						smokeSystem.Pause();
					}
					return true;
				}

				if (fireSystem.isPaused)
				{
					fireSystem.Play();
				}
				if (flameSource && flameSource.clip)
					flameSource.UnPause();
				if (smokeSystem.isPaused && smokeSystem.gameObject.activeSelf)
				{
					smokeSystem.Play();
				}
			}

			return false;
		}
	}
}
